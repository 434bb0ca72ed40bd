/*
 * Describes one WMTS layer: its Id, title, WGS84 bound, style, and lists of formats, tile matrix
 * limits, dimensions and resource URL templates, with Id serving as its key.
 */
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers {
    public class WmtsLayerInfo : IKey {
        /// <summary>
        /// Every list is created here and has a private setter, so callers add items instead of
        /// replacing lists, and none is null after construction.
        /// </summary>
        public WmtsLayerInfo() {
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
        /// Returns Id unchanged, so layers with equal or null Ids give equal keys.
        /// </summary>
        public string GetKey() {
            return Id;
        }
    }

    public class WmtsResourceUrlInfo {
        public string Format { get; set; }
        public string ResourceType { get; set; }
        public string Template { get; set; }
    }
}
