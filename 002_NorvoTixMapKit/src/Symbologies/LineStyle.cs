using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies {
    /// <summary>
    /// A style that represents a line geometry.
    /// </summary>
    public partial class LineStyle : Style {
        /// <summary>
        /// A null pen makes the style empty; otherwise emptiness follows the pen.
        /// </summary>
        private GeoPen m_outlinePen;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineStyle"/> class.
        /// </summary>
        /// <param name="pen">The outline pen.</param>
        public LineStyle(GeoPen pen) {
            m_outlinePen = pen;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public override bool IsEmpty { get { return m_outlinePen == null ? true : m_outlinePen.IsEmpty; } }

        /// <summary>
        /// Gets the outline pen.
        /// </summary>
        /// <value>The outline pen.</value>
        public GeoPen Pen {
            get { return m_outlinePen; }
            set { m_outlinePen = value; }
        }

        /// <summary>
        /// Gets the dimension type this style is for.
        /// </summary>
        /// <value><see cref="DimensionType.Linear"/>.</value>
        public override DimensionType DimensionType { get { return DimensionType.Linear; } }

        /// <summary>
        /// Gets a random <see cref="LineStyle"/>.
        /// </summary>
        public static LineStyle GetRandom() {
            return GetRandom(255);
        }

        /// <summary>
        /// Gets a random <see cref="LineStyle"/> using the specified alpha value.
        /// </summary>
        /// <param name="alpha">The alpha.</param>
        public static LineStyle GetRandom(byte alpha) {
            LineStyle style = new LineStyle(GeoColor.GetRandom(alpha));
            style.Name = "LineStyle-Random";
            return style;
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="size">The size.</param>
        public override GeoImage GetThumbnail(GeoSize size) {
            float margin = 5f;
            float midY = (float)(size.Height / 2.0);
            GeoImage image = new GeoImage((int)size.Width, (int)size.Height);
            Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;
            // The line runs at half height from min(width / 4, margin) to max(width * 3 / 4, width
            // - margin). For width 100 that is 5 to 95; for width 16 it is 4 to 12, so narrow
            // previews keep the quarter points instead of the margin. Offsets are passed as 0, so
            // the preview ignores OffsetX and OffsetY.
            renderer.DrawLine(new[] { new ScreenCoordinateF(Math.Min((float)size.Width / 4, margin), midY), new ScreenCoordinateF(Math.Max((float)size.Width / 4 * 3, (float)size.Width - margin), midY) }, m_outlinePen, 0, 0);
            renderer.Close();
            return image;
        }

        /// <summary>
        /// Draws the specified features.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer) {
            foreach (Feature feature in features) {
                // Only linear geometries are drawn; other features are skipped without error.
                if (feature.Geometry is GeoLinearBase) renderer.DrawLine(feature.Geometry, m_outlinePen, OffsetX, OffsetY, Level);
            }
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="state">The <see cref="System.Xml.Linq.XElement"/> instance containing the state of this object</param>
        public override void LoadFromXml(XElement state) {
            base.LoadFromXml(state);
            // The "Pen" key must match the one written by SaveAsXml.
            m_outlinePen = StorageHelper.LoadObject<GeoPen>(state, "Pen");
        }

        /// <summary>
        /// Saves current object state as XML.
        /// </summary>
        public override XElement SaveAsXml() {
            XElement state = base.SaveAsXml();
            // Keep this key in step with LoadFromXml.
            StorageHelper.SaveObject(state, "Pen", m_outlinePen);
            return state;
        }
    }
}
