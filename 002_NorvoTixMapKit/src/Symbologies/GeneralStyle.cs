/*
 * Turns one flat set of map symbol settings into drawable sub-styles and draws features with them.
 * The settings cover fill, stroke, marker symbol, marker image and label text. On the first draw,
 * DrawCore asks each private builder for a style, keeps the non-null ones in a cached StyleGroup,
 * draws that group and then every entry in CustomStyles. A builder returns null when its settings
 * are missing or zero, so only the configured parts take part. The cache is kept through property
 * changes until Invalidate clears it, and the next draw then rebuilds it from the current values.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using Geometries;
    using NorvoTix.MapKit.Shared;

    public class GeneralStyle : Style, IKey, IColumnRequirable
    {
        /// <summary>
        /// Cached group built by DrawCore; null means it will be rebuilt on the next draw.
        /// </summary>
        private StyleGroup groupStyle;
        private List<Style> customStyles;
        private GeoBrush fillForegroundBrush;
        private GeoBrush fillBackgroundBrush;
        private int strokeThickness;
        private SymbolType? markerType;
        private int markerSize;
        private GeoBrush fontBrush;
        private int fontSize;
        private GeoBrush textStroke;
        private int textStrokeThickness;
        private string dataColumn;
        private bool fontBoldWeight;
        private string markerFilePath;
        private int markerWidth;
        private int upperLevel;
        private int lowerLevel;
        private GeoAlignment? textAlignment;
        private int textOffsetX;
        private int textOffsetY;
        private int iconOffsetX;
        private int iconOffsetY;

        /// <summary>
        /// Level bounds start at -1 and the custom list starts empty. Every other setting keeps its
        /// type default, which the builders read as not configured, except FontSize, where zero
        /// falls back to 12.
        /// </summary>
        public GeneralStyle(string name)
        {
            Name = name;
            UpperLevel = -1;
            LowerLevel = -1;
            customStyles = new List<Style>();
        }

        public GeoBrush FillBrush { get { return fillForegroundBrush; } set { fillForegroundBrush = value; } }

        public GeoBrush StrokeBrush { get { return fillBackgroundBrush; } set { fillBackgroundBrush = value; } }

        public int StrokeThickness { get { return strokeThickness; } set { strokeThickness = value; } }

        public SymbolType? SymbolType { get { return markerType; } set { markerType = value; } }

        public int SymbolSize { get { return markerSize; } set { markerSize = value; } }

        public GeoBrush FontBrush { get { return fontBrush; } set { fontBrush = value; } }

        public int FontSize { get { return fontSize; } set { fontSize = value; } }

        public GeoBrush TextStroke { get { return textStroke; } set { textStroke = value; } }

        public int TextStrokeThickness { get { return textStrokeThickness; } set { textStrokeThickness = value; } }

        public string DataColumn { get { return dataColumn; } set { dataColumn = value; } }

        public bool FontBoldWeight { get { return fontBoldWeight; } set { fontBoldWeight = value; } }

        public string MarkerFilePath { get { return markerFilePath; } set { markerFilePath = value; } }

        public int MarkerWidth { get { return markerWidth; } set { markerWidth = value; } }

        public int UpperLevel { get { return upperLevel; } set { upperLevel = value; } }

        public int LowerLevel { get { return lowerLevel; } set { lowerLevel = value; } }

        /// <summary>
        /// Always reports Hybrid, matching that one instance can hold polygon, line, symbol, icon
        /// and label sub-styles at once.
        /// </summary>
        public override Geometries.DimensionType DimensionType
        {
            get
            {
                return NorvoTix.MapKit.Geometries.DimensionType.Hybrid;
            }
        }

        /// <summary>
        /// Exposes the live list, so callers add or remove entries directly; these run after the
        /// built group on every draw and are untouched by Invalidate.
        /// </summary>
        public List<Style> CustomStyles
        {
            get
            {
                return customStyles;
            }
        }

        public GeoAlignment? TextAlignment
        {
            get { return textAlignment; }
            set
            {
                textAlignment = value;
            }
        }

        public int TextOffsetX
        {
            get { return textOffsetX; }
            set
            {
                textOffsetX = value;
            }
        }

        public int TextOffsetY
        {
            get { return textOffsetY; }
            set
            {
                textOffsetY = value;
            }
        }

        public int MarkerOffsetX
        {
            get { return iconOffsetX; }
            set
            {
                iconOffsetX = value;
            }
        }

        public int MarkerOffsetY
        {
            get { return iconOffsetY; }
            set
            {
                iconOffsetY = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Lazy build: once the group exists, later property changes are ignored until Invalidate
        /// sets it back to null.
        /// </summary>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            if (groupStyle == null)
            {
                groupStyle = new StyleGroup();
                // Sub-styles are added in this order: fill, line, symbol, icon, label; builders
                // that return null are skipped.
                AddStyle(GetPolygonStyle);
                AddStyle(GetLineStyle);
                AddStyle(GetPointStyle);
                AddStyle(GetIconStyle);
                AddStyle(GetLabelStyle);
            }

            groupStyle.Draw(features, renderer);

            // Custom styles run after the built group with the same features and renderer.
            customStyles.ForEach(customStyle => customStyle.Draw(features, renderer));
        }

        /// <summary>
        /// Call after changing any property so the next DrawCore rebuilds the group from current
        /// values.
        /// </summary>
        public void Invalidate()
        {
            this.groupStyle = null;
        }

        /// <summary>
        /// Builds a label style only to ask it which columns it reads; with no DataColumn the
        /// builder returns null and the result is an empty collection.
        /// </summary>
        public Collection<string> GetRequiredColumns()
        {
            Collection<string> columns = new Collection<string>();
            LabelStyle style = GetLabelStyle();
            if (style == null) return columns;

            foreach (string column in style.GetRequiredColumns())
            {
                columns.Add(column);
            }
            return columns;
        }

        private LabelStyle GetLabelStyle()
        {
            // No data column means no label at all, whatever font settings are present.
            if (string.IsNullOrEmpty(DataColumn)) return null;

            // A zero font size falls back to 12: FontSize 0 gives a 12-point ARIAL font, while
            // FontSize 9 stays 9.
            int actualSize = FontSize == 0 ? 12 : FontSize;
            GeoBrush brush = FontBrush == null ? new GeoSolidBrush(GeoColor.FromHtml("#111111")) : FontBrush;
            // A halo pen is created only when TextStroke is set; its thickness is taken as is,
            // even zero.
            GeoPen textHaloPen = null;
            if (TextStroke != null)
            {
                textHaloPen = new GeoPen(TextStroke, TextStrokeThickness);
            }

            GeoFont font = new GeoFont("ARIAL", actualSize);
            if (FontBoldWeight) font.FontStyles = GeoFontStyles.Bold;
            LabelStyle textStyle = new LabelStyle(DataColumn, font, brush, textHaloPen);
            // Alignment is set only when given, otherwise the LabelStyle keeps its own default;
            // offsets are always copied, zero included.
            if (TextAlignment.HasValue) textStyle.Alignment = TextAlignment.Value;
            textStyle.OffsetX = TextOffsetX;
            textStyle.OffsetY = TextOffsetY;
            return textStyle;
        }

        private LineStyle GetLineStyle()
        {
            // A line needs both a brush and a nonzero thickness.
            if (StrokeBrush == null || StrokeThickness == 0) return null;
            LineStyle lineStyle = new LineStyle(StrokeBrush, StrokeThickness);

            return lineStyle;
        }
        private SymbolStyle GetPointStyle()
        {
            // A symbol needs a type and a nonzero size; FillBrush may still be null, and the
            // outline pen is null unless the stroke is configured.
            if (!SymbolType.HasValue || SymbolSize == 0) return null;

            SymbolStyle pointStyle = new SymbolStyle(SymbolType.Value, FillBrush, GetActualPen(), SymbolSize);
            return pointStyle;
        }
        private IconStyle GetIconStyle()
        {
            // A missing path or a file not found on disk yields no icon rather than an error.
            if (string.IsNullOrEmpty(MarkerFilePath) || !File.Exists(MarkerFilePath)) return null;

            GeoImage image = new GeoImage(MarkerFilePath);
            IconStyle iconStyle = new IconStyle(image);
            iconStyle.OffsetX = MarkerOffsetX;
            iconStyle.OffsetY = MarkerOffsetY;
            // Only a positive MarkerWidth scales the icon, using its ratio to the image's own
            // width as AspectRatio; otherwise no aspect ratio is set here.
            if (MarkerWidth > 0)
            {
                GeoSize actualSize = image.GetSize();
                double ratio = MarkerWidth / actualSize.Width;
                iconStyle.AspectRatio = ratio;
            }
            return iconStyle;
        }
        private FillStyle GetPolygonStyle()
        {
            // A fill style is made when there is a fill brush or a usable stroke, so either
            // FillBrush or the pen may be null inside it.
            if (FillBrush == null && (StrokeBrush == null || StrokeThickness == 0)) return null;
            FillStyle polygonStyle = new FillStyle(FillBrush, GetActualPen());
            return polygonStyle;
        }

        /// <summary>
        /// Shared by the symbol and fill builders so both apply the same stroke rule as
        /// GetLineStyle.
        /// </summary>
        private GeoPen GetActualPen()
        {
            if (StrokeBrush == null || StrokeThickness == 0)
                return null;
            else
                return new GeoPen(StrokeBrush, StrokeThickness);
        }

        private void AddStyle(Func<Style> getStyle)
        {
            // The null-conditional call lets a null delegate be skipped just like a builder that
            // returns null.
            var style = getStyle?.Invoke();
            if (style != null)
            {
                groupStyle.Styles.Add(style);
            }
        }
    }
}
