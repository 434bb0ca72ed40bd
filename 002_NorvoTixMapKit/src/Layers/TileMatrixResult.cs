namespace NorvoTix.MapKit.Layers
{
    using System.Collections.ObjectModel;

    using Geometries;

    /// <summary>
    /// The tile matrix data.
    /// </summary>
    public class TileMatrixResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrixResult"/> class.
        /// </summary>
        public TileMatrixResult()
        {
            // Starts empty; Query fills it in centre-first order, and a request with no tiles
            // leaves it empty.
            this.Tiles = new Collection<Tile>();
        }

        /// <summary>
        /// Gets a list of Tile.
        /// </summary>
        public Collection<Tile> Tiles { get; private set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets the snapped scale.
        /// </summary>
        public double SnappedScale { get; set; }

        /// <summary>
        /// Gets or sets the snapped scale index.
        /// </summary>
        public int SnappedScaleIndex { get; set; }

        /// <summary>
        /// Gets or sets the tiles' width.
        /// </summary>
        public int TilesWidth { get; set; }

        /// <summary>
        /// Gets or sets the tiles' height.
        /// </summary>
        public int TilesHeight { get; set; }

        /// <summary>
        /// Gets or sets the geo-bound for <see cref="Tiles"/>.
        /// </summary>
        public GeoBound TilesBound { get; set; }
    }
}
