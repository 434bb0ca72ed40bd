using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Specialized layer class for grid data source.
    /// </summary>
    public class GridLayer : FeatureLayer
    {
        #region Private Fields

        private GridSource gridSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridLayer"/> class.
        /// </summary>
        /// <param name="gridSource">An underlying source for the layer.</param>
        public GridLayer(GridSource gridSource)
        {
            // The same object is kept both as the layer's Source and in the typed field.
            Source = this.gridSource = gridSource;
            // Grid cells are drawn as areas.
            DimensionType = DimensionType.Area;
        }

        #endregion
    }
}
