/*
 * Groups child styles and applies them as one. DrawCore hands the full feature list to each child
 * in collection order, so later styles paint over earlier ones, and the thumbnail stacks the
 * children's thumbnails in the same order. The margin is the largest child margin, and the
 * required columns are the children's columns combined. The XML methods save and load the children
 * as a nested collection under the name Styles.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Utilities;

    public class StyleGroup : Style, IColumnRequirable
    {
        private Collection<Style> styles;

        public StyleGroup()
        {
            this.styles = new Collection<Style>();
        }

        public override DimensionType DimensionType
        {
            get { return DimensionType.Hybrid; }
        }

        public Collection<Style> Styles
        {
            get { return this.styles; }
        }

        public static StyleGroup GetRandom(byte alpha)
        {
            // Styles has no setter, so this initializer adds the three random children to the
            // collection the constructor created.
            return new StyleGroup
                       {
                           Name = "StyleGroup-Random",
                           Styles =
                               {
                                   FillStyle.GetRandom(alpha), LineStyle.GetRandom(alpha),
                                   SymbolStyle.GetRandom(SymbolType.Circle, alpha)
                               }
                       };
        }

        public override int GetMarginForDrawing()
        {
            // DefaultIfEmpty makes an empty group return 0 instead of throwing from Max; margins
            // of 2, 5 and 3 give 5.
            return this.styles.Select(s => s.Margin).DefaultIfEmpty().Max();
        }

        public override GeoImage GetThumbnail(GeoSize size)
        {
            GeoImage image = new GeoImage(size.Width, size.Height);
            Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;
            foreach (Style style in this.styles)
            {
                // Every child thumbnail is drawn at the origin at full size, so each one covers
                // the one drawn before it wherever it is opaque.
                renderer.DrawImage(style.GetThumbnail(size), new ScreenCoordinateF(0, 0));
            }

            renderer.Close();

            return image;
        }

        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            foreach (Style style in this.styles)
            {
                // Each child's Draw runs inside UseDynamicRenderingLevel with the group's Level,
                // rather than being called directly.
                RenderingHelper.UseDynamicRenderingLevel(style, this.Level, () => style.Draw(features, renderer));
            }
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            StorageHelper.ReadCollection(state, "Styles", this.Styles, e => StorageHelper.LoadStorable<Style>(e));
        }

        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();
            StorageHelper.AppendEnumerable(element, "Styles", this.Styles, StorageHelper.SaveStorable);
            return element;
        }

        public Collection<string> GetRequiredColumns()
        {
            // Only children that implement IColumnRequirable contribute. Names are concatenated
            // without removing duplicates, so two children needing the same column list it twice.
            return new Collection<string>(
                styles.OfType<IColumnRequirable>().SelectMany(columnRequirable => columnRequirable.GetRequiredColumns()).ToList());
        }
    }
}
