using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Pairs a screen position with an intensity value for heat-map drawing.
    /// </summary>
    public class HeatPoint
    {
        /// <summary>
        /// May be null, as the parameterless constructor leaves it.
        /// </summary>
        private ScreenCoordinateF screenCoordinate;
        private double intensity;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeatPoint"/> class.
        /// </summary>
        public HeatPoint() : this(null, 0d)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HeatPoint"/> class.
        /// </summary>
        /// <param name="screenCoordinate">The screen coordinate.</param>
        /// <param name="intensity">The intensity.</param>
        public HeatPoint(ScreenCoordinateF screenCoordinate, double intensity)
        {
            this.screenCoordinate = screenCoordinate;
            // Intensity is kept as given. No range is enforced.
            this.intensity = intensity;
        }

        /// <summary>
        /// Gets or sets the screen coordinate.
        /// </summary>
        /// <value>The screen coordinate.</value>
        public ScreenCoordinateF ScreenCoordinate
        {
            get { return screenCoordinate; }
            set { screenCoordinate = value; }
        }

        /// <summary>
        /// Gets or sets the intensity.
        /// </summary>
        /// <value>The intensity.</value>
        public double Intensity
        {
            get { return intensity; }
            set { intensity = value; }
        }
    }
}
