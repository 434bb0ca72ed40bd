using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents the WMTS tile matrix set limits info.
    /// </summary>
    public class WmtsTileMatrixLimitsInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WmtsTileMatrixLimitsInfo"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="minTileRow">The minimum tile row.</param>
        /// <param name="maxTileRow">The maximum tile row.</param>
        /// <param name="minTileCol">The minimum tile col.</param>
        /// <param name="maxTileCol">The maximum tile col.</param>
        public WmtsTileMatrixLimitsInfo(string id, int minTileRow, int maxTileRow, int minTileCol, int maxTileCol)
        {
            // The constructor stores the row and column limits as given; it does not check that
            // each minimum is at or below its maximum.
            Id = id;
            MinTileRow = minTileRow;
            MaxTileRow = maxTileRow;
            MinTileCol = minTileCol;
            MaxTileCol = maxTileCol;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the tile matrix set whose link these limits come from.
        /// </summary>
        /// <value>The tile matrix set identifier.</value>
        public string TileMatrixSet { get; set; }

        /// <summary>
        /// Gets or sets the minimum tile row.
        /// </summary>
        /// <value>The minimum tile row.</value>
        public int MinTileRow { get; set; }

        /// <summary>
        /// Gets or sets the maximum tile row.
        /// </summary>
        /// <value>The maximum tile row.</value>
        public int MaxTileRow { get; set; }

        /// <summary>
        /// Gets or sets the minimum tile col.
        /// </summary>
        /// <value>The minimum tile col.</value>
        public int MinTileCol { get; set; }

        /// <summary>
        /// Gets or sets the maximum tile col.
        /// </summary>
        /// <value>The maximum tile col.</value>
        public int MaxTileCol { get; set; }

        #endregion
    }
}
