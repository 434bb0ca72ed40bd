using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// GridPoint.
    /// </summary>
    public class GridPoint : GeoPoint
    {
        #region Private Fields

        /// <summary>
        /// The sampled measurement at this point, which the interpolation uses to fill the grid
        /// cells.
        /// </summary>
        private double value;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GridPoint class.
        /// </summary>
        /// <param name="x">An x coordinate.</param>
        /// <param name="y">A y coordinate.</param>
        /// <param name="value">A value.</param>
        public GridPoint(double x, double y, double value)
            : base(x, y)
        {
            Value = value;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value.
        /// </summary>
        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        #endregion
    }
}
