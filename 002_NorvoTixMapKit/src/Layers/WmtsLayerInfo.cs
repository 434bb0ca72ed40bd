/*
 * Holds the description of one tiled map layer: identifier, title, WGS84 bound, style and several
 * lists. Each list starts empty and has a private setter, so callers add to it in place. GetKey
 * exposes Id as the layer's key.
 */
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    public class WmtsLayerInfo : IKey
    {
        public WmtsLayerInfo()
        {
            TileMatrixLimits = new List<WmtsTileMatrixLimitsInfo>();
            Formats = new List<string>();
            InfoFormats = new List<string>();
            Dimensions = new List<WmtsDimensionInfo>();
            ResourceUrls = new List<WmtsResourceUrlInfo>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public GeoBound BoundInWgs84 { get; set; }
        public string Style { get; set; }
        public List<string> Formats { get; private set; }
        public List<string> InfoFormats { get; private set; }
        public List<WmtsTileMatrixLimitsInfo> TileMatrixLimits { get; private set; }
        public List<WmtsDimensionInfo> Dimensions { get; private set; }
        public List<WmtsResourceUrlInfo> ResourceUrls { get; private set; }

        /// <summary>
        /// The key is Id unchanged, so a null or duplicate Id gives a null or duplicate key.
        /// </summary>
        public string GetKey()
        {
            return Id;
        }
    }
}
