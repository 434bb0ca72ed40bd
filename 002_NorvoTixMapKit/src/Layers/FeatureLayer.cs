/*
 * Draws features fetched from a FeatureSource using a list of styles. It hands projection, bounds,
 * opening, closing, validation and open state straight to that source, so Source must be set
 * before any of them is used. A draw picks the styles whose scale range holds the render scale and
 * gathers the columns those styles need. It then widens the render bound by the largest style
 * margin, asks the source for features in that area and lets each style draw them. XML saving and
 * loading store the source and styles alongside the base layer state.
 */
namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Projections;
    using NorvoTix.MapKit.Shared;
    using NorvoTix.MapKit.Symbologies;
    using NorvoTix.MapKit.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Xml.Linq;

    public abstract class FeatureLayer : Layer
    {
        private System.Collections.ObjectModel.Collection<Style> _styles;
        private FeatureSource _source;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DimensionType _dimensionType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected FeatureLayer() =>
            this._styles = new System.Collections.ObjectModel.Collection<Style>();

        /// <summary>
        /// This has only a getter: the collection is created once in the constructor and changed in
        /// place, never replaced.
        /// </summary>
        public Collection<Style> Styles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get =>
                this._styles;
        }

        public override Projection Projection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._source.Projection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._source.Projection = value;
        }

        public virtual FeatureSource Source
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._source;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._source = value;
        }

        public virtual DimensionType DimensionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._dimensionType;
            // Only subclasses can set this; UseRandomStyle passes it to Styles.GetRandom.
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => 
                this._dimensionType = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoBound GetBound() => 
            this._source.GetBound();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UseRandomStyle()
        {
            // Passes 255, the largest byte value, as alpha.
            this.UseRandomStyle(0xff);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UseRandomStyle(byte alpha)
        {
            // Clearing first means the random style replaces every existing style instead of being
            // added to them.
            this._styles.Clear();
            this._styles.Add(NorvoTix.MapKit.Symbologies.Styles.GetRandom(this.DimensionType, alpha));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OpenCore()
        {
            this._source.Open();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CloseCore()
        {
            this._source.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource)
        {
            IEnumerable<Style> drawingStyles = this.GetStylesToDraw(renderer.RenderScale);
            // With no style in range, nothing is fetched from the source. This check also keeps
            // Max below from running on an empty sequence, which would throw.
            if (drawingStyles.Any<Style>())
            {
                IEnumerable<string> columns = this.GetRequiredFeatureColumns(drawingStyles);
                int largestMargin = (from s in drawingStyles select s.GetMarginForDrawing()).Max();
                GeoBound extendedBound = GetExtendedGeoBound(renderer.RenderBound, renderer.RenderScale, renderer.RenderUnit, largestMargin);
                // The requested pixel size is widened by the largest margin as well.
                Collection<Feature> drawingFeatures = this._source.GetFeaturesToDraw(extendedBound, columns, renderer.Width + largestMargin, renderer.Height + largestMargin, cancellationTokenSource);
                this.DrawFeatures(renderer, drawingFeatures, drawingStyles);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate() => 
            this._source.Validate();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoBound GetExtendedGeoBound(GeoBound bound, double scale, GeoUnit unit, int marginDrawingPixels)
        {
            // A zero margin returns the same bound object unchanged and skips the resolution
            // lookup.
            if (marginDrawingPixels == 0)
            {
                return bound;
            }
            double resolution = GeoConversion.ConvertToResolution(scale, unit);
            // Margin pixels times map units per pixel gives the padding added to every side. For
            // example, 10 pixels at 2 units per pixel pads a bound of 0,0–100,100 to
            // −20,−20–120,120.
            double width = ((double) marginDrawingPixels) * resolution;
            return new GeoBound(bound.MinX - width, bound.MinY - width, bound.MaxX + width, bound.MaxY + width);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetRequiredFeatureColumns(IEnumerable<Style> styles) => 
            (from s in styles.OfType<IColumnRequirable>() select s.GetRequiredColumns()).SelectMany<IEnumerable<string>, string>(requiredColumns => requiredColumns).Distinct<string>().ToList<string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Collection<Style> GetStylesToDraw(double drawingScale)
        {
            Collection<Style> stylesToDraw = new Collection<Style>();
            foreach (Style style in this._styles)
            {
                // MinScale is exclusive and MaxScale is inclusive: a style with range 1000–5000
                // draws at 5000 but not at 1000.
                if ((style.MinScale < drawingScale) && (drawingScale <= style.MaxScale))
                {
                    stylesToDraw.Add(style);
                }
            }
            return stylesToDraw;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void DrawFeatures(Renderer renderer, IEnumerable<Feature> drawingFeatures, IEnumerable<Style> drawingStyles)
        {
            // Each style draws the full feature collection, in the order the styles appear in
            // Styles.
            foreach (Style dStyle in drawingStyles)
            {
                dStyle.Draw(drawingFeatures, renderer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            // Reads the Source and Styles children that SaveAsXml writes. The existing Styles
            // collection is passed in to be filled.
            this.Source = state.GetChildElement<FeatureSource>("Source", null);
            state.GetChildElements<Style>("Styles", this.Styles, new Func<XElement, Style>(StorageHelper.DeserializeObject<Style>));
            base.LoadFromXml(state);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            // The base element comes first and Source and Styles are appended to it, so one
            // element holds the whole layer state.
            XElement parentElement = base.SaveAsXml();
            parentElement.SetChildElement("Source", this._source);
            parentElement.SetChildElements<Style>("Styles", this.Styles, new Func<Style, XElement>(StorageHelper.SerializeObject));
            return parentElement;
        }

        public override bool IsOpened
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._source.IsOpened;
        }
    }
}
