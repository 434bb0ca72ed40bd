/*
 * Gathers fill, stroke, symbol, marker and label settings under one name and turns them into
 * concrete styles when drawing. On the first DrawCore, the private builders each return a style or
 * null, and AddStyle puts the non-null ones into a cached StyleGroup. Later draws reuse that group
 * until Invalidate clears it. Custom styles are kept apart and drawn after the group on every
 * call. GetRequiredColumns reports only the columns the label style needs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Symbologies
{
    public class GeneralStyle : Style, IKey, IColumnRequirable
    {
        /// <summary>
        /// Built lazily by DrawCore from the current property values; null means it is rebuilt on
        /// the next draw.
        /// </summary>
        private StyleGroup innerStyles;
        private List<Style> customStyles;

        public GeneralStyle(string name)
        {
            Name = name;
            UpperLevel = -1;
            LowerLevel = -1;
            customStyles = new List<Style>();
        }

        #region Public Properties

        public GeoBrush FillBrush { get; set; }
        public GeoBrush StrokeBrush { get; set; }
        public int StrokeThickness { get; set; }
        public SymbolType? SymbolType { get; set; }
        public int SymbolSize { get; set; }
        public GeoBrush FontBrush { get; set; }
        public int FontSize { get; set; }
        public GeoBrush TextStroke { get; set; }
        public int TextStrokeThickness { get; set; }
        public string DataColumn { get; set; }
        public bool FontBoldWeight { get; set; }
        public string MarkerFilePath { get; set; }
        public int MarkerWidth { get; set; }
        public int UpperLevel { get; set; }
        public int LowerLevel { get; set; }

        public override DimensionType DimensionType { get { return DimensionType.Hybrid; } }
        /// <summary>
        /// Returns the live list, so callers add or remove custom styles on it directly.
        /// </summary>
        public List<Style> CustomStyles { get { return customStyles; } }

        public GeoAlignment? TextAlignment { get; set; }
        public int TextOffsetX { get; set; }
        public int TextOffsetY { get; set; }
        public int MarkerOffsetX { get; set; }
        public int MarkerOffsetY { get; set; }
        #endregion

        #region Public Method
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region DrawCore
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            // Property changes made after the first draw have no effect until Invalidate resets
            // this cache.
            if (innerStyles == null)
            {
                innerStyles = new StyleGroup();
                // A builder that returns null adds nothing, for example the line builder when
                // StrokeThickness is zero. The group receives styles in this order: fill, line,
                // symbol, icon, label.
                AddStyle(GetFillStyle);
                AddStyle(GetLineStyle);
                AddStyle(GetSymbolStyle);
                AddStyle(GetIconStyle);
                AddStyle(GetLabelStyle);
            }
            innerStyles.Draw(features, renderer);

            // Custom styles are not cached; they get the same features and renderer after the
            // built-in group.
            customStyles.ForEach(customStyle => customStyle.Draw(features, renderer));
        }
        /// <summary>
        /// Call this after changing any property so that the next DrawCore rebuilds the inner
        /// styles.
        /// </summary>
        public void Invalidate()
        {
            innerStyles = null;
        }


        #endregion

        public Collection<string> GetRequiredColumns()
        {
            Collection<string> columns = new Collection<string>();
            // Builds a fresh label style only to ask for its columns; with no DataColumn it is
            // null and the result is empty.
            LabelStyle labelStyle = GetLabelStyle();
            if (labelStyle == null)
                return columns;

            foreach (var item in labelStyle.GetRequiredColumns())
            {
                columns.Add(item);
            }
            return columns;
        }

        #region Private Method
        private LabelStyle GetLabelStyle()
        {
            // Without a DataColumn there is no label, whatever the font settings are.
            if (string.IsNullOrEmpty(DataColumn)) return null;

            // A zero font size falls back to 12 and a missing brush falls back to a dark solid
            // fill. A halo pen is made whenever TextStroke is set, even at thickness zero.
            int fontSize = FontSize == 0 ? 12 : FontSize;
            GeoBrush fontBrush = FontBrush == null ? new GeoSolidBrush(GeoColor.FromHtml("#111111")) : FontBrush;
            GeoPen textStroke = null;
            if (TextStroke != null)
                textStroke = new GeoPen(TextStroke, TextStrokeThickness);

            // The font face is fixed; only the size and bold weight come from properties.
            GeoFont geoFount = new GeoFont("ARIAL", fontSize);
            if (FontBoldWeight)
                geoFount.FontStyles = GeoFontStyles.Bold;
            LabelStyle ls = new LabelStyle(DataColumn, geoFount, fontBrush, textStroke);
            if (TextAlignment.HasValue)
                ls.Alignment = TextAlignment.Value;

            ls.OffsetX = TextOffsetX;
            ls.OffsetY = TextOffsetY;
            return ls;
        }

        private LineStyle GetLineStyle()
        {
            if (StrokeBrush == null || StrokeThickness == 0)
                return null;

            return new LineStyle(StrokeBrush, StrokeThickness);
        }

        private SymbolStyle GetSymbolStyle()
        {
            // Needs both a symbol type and a non-zero size; the fill brush and the pen may still
            // be null.
            if (!this.SymbolType.HasValue || this.SymbolSize == 0)
                return null;
            return new SymbolStyle(this.SymbolType.Value, this.FillBrush, this.GetStrokePen(), this.SymbolSize);
        }

        private IconStyle GetIconStyle()
        {
            // Skips the icon when the path is empty or no file exists there.
            if (string.IsNullOrEmpty(MarkerFilePath) || !File.Exists(MarkerFilePath))
                return null;

            GeoImage geoImage = new GeoImage(MarkerFilePath);
            IconStyle imageStyle = new IconStyle(geoImage);
            imageStyle.OffsetX = MarkerOffsetX;
            imageStyle.OffsetY = MarkerOffsetY;
            // With a positive MarkerWidth, the requested width divided by the image's own width is
            // set as AspectRatio; otherwise AspectRatio is left untouched.
            if (MarkerWidth > 0)
            {
                GeoSize geoSize = geoImage.GetSize();
                double ratio = MarkerWidth / geoSize.Width;
                imageStyle.AspectRatio = ratio;
            }

            return imageStyle;
        }

        private FillStyle GetFillStyle()
        {
            // Built when there is a fill brush or a usable stroke, so an outline-only shape passes
            // a null FillBrush here.
            if (FillBrush == null && (StrokeBrush == null || StrokeThickness == 0))
                return null;
            return new FillStyle(FillBrush, GetStrokePen());
        }

        private GeoPen GetStrokePen()
        {
            // Shared by the symbol and fill builders, so both follow the same rule as the line
            // style for when a stroke exists.
            if (StrokeBrush == null || StrokeThickness == 0)
                return null;
            return new GeoPen(StrokeBrush, StrokeThickness);
        }

        private void AddStyle(Func<Style> getStyle)
        {
            // A null getter and a builder that returns null both leave the group unchanged.
            Style style = getStyle != null ? getStyle() : null;
            if (style != null)
                innerStyles.Styles.Add(style);
        }
        #endregion
    }

}
