/*
 * A layer whose features come from a FeatureSource and are drawn by a list of styles. Opening,
 * closing, bound, projection, validation and IsOpened all forward to the source, so Source must be
 * set before any of them is used. Drawing picks the styles whose scale range holds the render
 * scale and gathers the columns they need. It then widens the render bound by the largest style
 * margin, asks the source for features in that bound, and lets each style draw them in list order.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    public abstract class FeatureLayer : Layer
    {
        private Collection<Style> styles;
        private FeatureSource source;
        private DimensionType dimensionType;

        protected FeatureLayer()
        {
            this.styles = new Collection<Style>();
        }

        public Collection<Style> Styles { get { return styles; } }

        public override bool IsOpened
        {
            get { return source.IsOpened; }
        }

        public virtual FeatureSource Source
        {
            get { return source; }
            set { source = value; }
        }

        public virtual DimensionType DimensionType
        {
            get { return dimensionType; }
            protected set { dimensionType = value; }
        }

        public override Projection Projection
        {
            get { return source.Projection; }
            set { source.Projection = value; }
        }

        public override GeoBound GetBound()
        {
            return source.GetBound();
        }

        public void UseRandomStyle()
        {
            UseRandomStyle(255);
        }

        public void UseRandomStyle(byte alpha)
        {
            styles.Clear();
            // Replaces every existing style with one random style that suits the layer's dimension
            // type.
            styles.Add(Symbologies.Styles.GetRandom(DimensionType, alpha));
        }

        protected override void OpenCore()
        {
            source.Open();
        }

        protected override void CloseCore()
        {
            source.Close();
        }

        protected override void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource)
        {
            IEnumerable<Style> drawingStyles = GetStylesToDraw(renderer.RenderScale);
            // With no style in range nothing is fetched; returning here also keeps Max below from
            // running on an empty sequence, which would throw.
            if (!drawingStyles.Any()) { return; }

            IEnumerable<string> columns = GetRequiredColumns(drawingStyles);
            // The widest margin any chosen style needs, so features just outside the view whose
            // drawing still reaches into it are fetched.
            int marginInPixel = drawingStyles.Select(s => s.GetMarginForDrawing()).Max();

            GeoBound drawingBound = EnlargeBound(renderer.RenderBound, renderer.RenderScale, renderer.RenderUnit, marginInPixel);

            Collection<Feature> drawingFeatures = source.GetFeaturesToDraw(drawingBound, columns, renderer.Width + marginInPixel, renderer.Height + marginInPixel, cancellationTokenSource);
            DrawFeatures(renderer, drawingFeatures, drawingStyles);
        }

        public override ValidationResult Validate()
        {
            return source.Validate();
        }

        private static GeoBound EnlargeBound(GeoBound worldBound, double worldScale, GeoUnit renderUnit, int marginInPixel)
        {
            if (marginInPixel == 0)
            {
                return worldBound;
            }

            // Resolution is map units per pixel at this scale; for example, a margin of 10 pixels
            // at 2.5 units per pixel moves each edge out by 25 units.
            double resolution = GeoConversion.ConvertToResolution(worldScale, renderUnit);
            double pixelsToUnits = marginInPixel * resolution;
            return new GeoBound(
                worldBound.MinX - pixelsToUnits,
                worldBound.MinY - pixelsToUnits,
                worldBound.MaxX + pixelsToUnits,
                worldBound.MaxY + pixelsToUnits);
        }

        private List<string> GetRequiredColumns(IEnumerable<Style> styles)
        {
            // Only styles implementing IColumnRequirable add column names, and Distinct drops a
            // column that more than one style names.
            return styles.OfType<IColumnRequirable>().SelectMany(s => s.GetRequiredColumns()).Distinct().ToList();
        }

        protected Collection<Style> GetStylesToDraw(double drawingScale)
        {
            Collection<Style> drawables = new Collection<Style>();
            foreach (Style drawingStyle in styles)
            {
                // MinScale is exclusive and MaxScale inclusive, so a style with range 1000 to 5000
                // draws at 5000 but not at 1000.
                if (drawingStyle.MinScale < drawingScale && drawingScale <= drawingStyle.MaxScale)
                {
                    drawables.Add(drawingStyle);
                }
            }
            return drawables;
        }

        protected virtual void DrawFeatures(Renderer renderer, IEnumerable<Feature> drawingFeatures, IEnumerable<Style> drawingStyles)
        {
            foreach (Style drawingStyle in drawingStyles)
            {
                // Each style draws the full set of fetched features in turn, following the order
                // of the Styles collection.
                drawingStyle.Draw(drawingFeatures, renderer);
            }
        }

        public override void LoadFromXml(XElement state)
        {
            // Source and styles are loaded before the base layer state.
            Source = StorageHelper.ReadStorable<FeatureSource>(state, "Source", null);
            StorageHelper.ReadCollection(state, "Styles", Styles, StorageHelper.LoadStorable<Style>);
            base.LoadFromXml(state);
        }

        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            StorageHelper.AppendStorable(state, "Source", source);
            StorageHelper.AppendEnumerable(state, "Styles", Styles, StorageHelper.SaveStorable);
            return state;
        }
    }
}
