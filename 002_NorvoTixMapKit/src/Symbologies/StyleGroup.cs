using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies {
    /// <summary>
    /// A style that holds styles in a stack.
    /// </summary>
    public class StyleGroup : Style, IColumnRequirable {
        /// <summary>
        /// Order in this collection is the drawing order for both features and thumbnails, so later
        /// styles paint over earlier ones.
        /// </summary>
        private Collection<Style> m_styles;

        /// <summary>
        /// Initializes a new instance of the <see cref="StyleGroup"/> class.
        /// </summary>
        public StyleGroup() {
            m_styles = new Collection<Style>();
        }

        /// <summary>
        /// Gets the styles.
        /// </summary>
        /// <value>The styles.</value>
        public Collection<Style> Styles { get { return m_styles; } }

        /// <summary>
        /// Gets the dimension type this style is for.
        /// </summary>
        /// <value><see cref="DimensionType.Hybrid"/>.</value>
        public override DimensionType DimensionType { get { return DimensionType.Hybrid; } }

        /// <summary>
        /// Gets a random <see cref="StyleGroup"/>.
        /// </summary>
        public static StyleGroup GetRandom(byte alpha) {
            StyleGroup styleGroup = new StyleGroup();
            styleGroup.Name = "StyleGroup-Random";
            // Fill, line, then symbol: this order keeps the point symbol on top.
            styleGroup.Styles.Add(FillStyle.GetRandom(alpha));
            styleGroup.Styles.Add(LineStyle.GetRandom(alpha));
            styleGroup.Styles.Add(SymbolStyle.GetRandom(SymbolType.Circle, alpha));
            return styleGroup;
        }

        /// <summary>
        /// Gets the margin for drawing.
        /// </summary>
        public override int GetMarginForDrawing() {
            // DefaultIfEmpty makes an empty group report 0 instead of throwing from Max. Child
            // margins 2, 5 and 3 give 5.
            return this.m_styles.Select((s) => s.Margin).DefaultIfEmpty().Max();
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="size">The size.</param>
        public override GeoImage GetThumbnail(GeoSize size) {
            GeoImage image = new GeoImage((int)size.Width, (int)size.Height);
            Renderer r = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            r.DrawingQuality = DrawingQuality.HighQuality;
            // Each child renders its own full-size thumbnail, and these are stacked at the origin
            // in collection order. An empty group gives a blank image.
            foreach (Style style in m_styles) r.DrawImage(style.GetThumbnail(size), new ScreenCoordinateF(0, 0));
            r.Close();
            return image;
        }

        /// <summary>
        /// Draws the specified features.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer) {
            // Loop through all styles and draw with it
            foreach (Style style in m_styles) {
                // Every child receives the whole feature set and the group's Level; a child such
                // as LineStyle picks the geometries it draws.
                RenderingHelper.EnforceWellKnownText(style, this.Level, () => { style.Draw(features, renderer); });
            }
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="state">The <see cref="System.Xml.Linq.XElement"/> instance containing the state of this object</param>
        public override void LoadFromXml(XElement state) {
            base.LoadFromXml(state);
            // "Styles" must match the key used by SaveAsXml.
            StorageHelper.LoadObjects<Style>(state, "Styles", this.Styles, (e) => StorageHelper.LoadObject<Style>(e));
        }

        /// <summary>
        /// Saves current object state as XML.
        /// </summary>
        public override XElement SaveAsXml() {
            XElement state = base.SaveAsXml();
            StorageHelper.SaveObjects(state, "Styles", this.Styles, StorageHelper.SaveObject);
            return state;
        }

        #region IColumnRequirable Members

        /// <summary>
        /// Gets the required columns.
        /// </summary>
        public Collection<string> GetRequiredColumns() {
            // Children that do not implement IColumnRequirable add nothing, and a column name
            // requested by several children appears more than once.
            return new Collection<string>(m_styles.OfType<IColumnRequirable>().SelectMany((columnRequirable) => columnRequirable.GetRequiredColumns()).ToList());
        }

        #endregion
    }
}
