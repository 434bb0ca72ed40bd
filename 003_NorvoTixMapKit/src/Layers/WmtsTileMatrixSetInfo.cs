using System.Collections.ObjectModel;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents the WMTS tile matrix set info.
    /// </summary>
    public class WmtsTileMatrixSetInfo : IKey
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WmtsTileMatrixSetInfo"/> class.
        /// </summary>
        /// <param name="id">The tile matrix set id.</param>
        /// <param name="srid">The SRID.</param>
        /// <param name="unit">The geographic unit.</param>
        public WmtsTileMatrixSetInfo(string id, int srid, GeoUnit unit)
        {
            // The id is also the key returned by GetKey, so two sets with the same id share a key.
            Id = id;
            Srid = srid;
            Unit = unit;
            // The collection starts empty and only its contents can change from outside, because
            // the property has a private setter.
            TileMatrixes = new Collection<TileMatrix>();
        }

        #region Properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the SRID.
        /// </summary>
        /// <value>The SRID.</value>
        public int Srid { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public GeoUnit Unit { get; set; }

        /// <summary>
        /// Gets the tile matrixes.
        /// </summary>
        /// <value>The tile matrixes.</value>
        public Collection<TileMatrix> TileMatrixes { get; private set; }

        #endregion

        #region IKey Interface

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <returns></returns>
        public string GetKey()
        {
            // The key is the id itself, so it is null when the set was built with a null id.
            return Id;
        }

        #endregion
    }
}
