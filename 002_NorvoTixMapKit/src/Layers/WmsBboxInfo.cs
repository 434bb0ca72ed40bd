using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers {

    /// <summary>
    /// Represents an information about layer bounding box.
    /// </summary>
    internal class WmsBboxInfo {
        /// <summary>
        /// Gets the CRS (Coordinate Reference System).
        /// </summary>
        /// <value>The CRS.</value>
        public string Crs { get; private set; }

        /// <summary>
        /// Gets the minimum X coordinate.
        /// </summary>
        /// <value>The minimum  X.</value>
        public double MinX { get; private set; }

        /// <summary>
        /// Gets the maximum X coordinate.
        /// </summary>
        /// <value>The maximum X coordinate.</value>
        public double MaxX { get; private set; }

        /// <summary>
        /// Gets the minimum Y coordinate.
        /// </summary>
        /// <value>The minimum Y coordinate.</value>
        public double MinY { get; private set; }

        /// <summary>
        /// Gets the maximum Y coordinate.
        /// </summary>
        /// <value>The maximum Y coordinate.</value>
        public double MaxY { get; private set; }

        #region "Methods"

        /// <summary>
        /// The namespace map is accepted for symmetry with the other Init methods. Bounding box
        /// values come only from unqualified attributes.
        /// </summary>
        internal void Init(XElement wms, IDictionary<string, XNamespace> namespaces) {
            // The "CRS" attribute is read first, then the older "SRS" attribute; a box that names
            // its system under neither ends up with a null Crs.
            this.Crs = wms.Attribute("CRS")?.Value ?? wms.Attribute("SRS")?.Value;
            // Parsing uses the invariant culture so "12.5" reads the same on every machine locale.
            // A missing attribute passes null, which double.Parse rejects, so each box needs all
            // four coordinates.
            this.MinX = double.Parse(wms.Attribute("minx")?.Value, NumberFormatInfo.InvariantInfo);
            this.MinY = double.Parse(wms.Attribute("miny")?.Value, NumberFormatInfo.InvariantInfo);
            this.MaxX = double.Parse(wms.Attribute("maxx")?.Value, NumberFormatInfo.InvariantInfo);
            this.MaxY = double.Parse(wms.Attribute("maxy")?.Value, NumberFormatInfo.InvariantInfo);
        }

        #endregion
    }
}
