using System;
using System.IO;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a cascading stylesheet which is actually a style class collection.
    /// </summary>
    public class CssDocument
    {
        #region Private Fields

        /// <summary>
        /// Styles are keyed by selector name. They are filled only through GetStyle, which creates
        /// a style on first use.
        /// </summary>
        private KeyedCollection<GeneralStyle> styles;

        #endregion

        #region Event

        /// <summary>
        /// Occurs when resolving the unknown style declaration.
        /// </summary>
        public static event EventHandler<ResolvingUnknownStyleDeclarationEventArgs> ResolvingUnknownStyleDeclaration;

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents the CssDocument class from being directly instantiated.
        /// </summary>
        /// <param name="css">The Cascading Stylesheet.</param>
        protected CssDocument(string css)
        {
            Css = css;
            this.styles = new KeyedCollection<GeneralStyle>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the instance of the Cascading Stylesheet.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Is not considered URI here")]
        public string Css { get; set; }

        /// <summary>
        /// Gets the instance of the <see cref="GeneralStyle"/> collection.
        /// </summary>
        public KeyedCollection<GeneralStyle> Styles
        {
            get
            {
                return this.styles;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Parses the specified Cascading Stylesheet.
        /// </summary>
        /// <param name="css">The Cascading Stylesheet that is going to be parsed.</param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Parse(string css)
        {
            return Parse(css, null);
        }

        /// <summary>
        /// Parses the specified Cascading Stylesheet. This method will resolve the scale level to calculate the max
        /// scale and min scale.
        /// </summary>
        /// <param name="css">The Cascading Stylesheet that is going to be parsed.</param>
        /// <param name="scaleLevels">
        /// <see cref="ScaleLevels"/> which is used to resolve the scale level to calculate the max scale and min 
        /// scale. When the value of this parameter is null, default value will be used.
        /// </param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Parse(string css, ScaleLevels scaleLevels)
        {
            CssDocument document = new CssDocument(css);
            document.Parse();
            // A null scaleLevels falls back to a default ScaleLevels instance, so callers may pass
            // null freely.
            scaleLevels = scaleLevels ?? new ScaleLevels();

            // Levels are turned into scales only after every rule is parsed. A style declared in
            // several rules therefore uses its last upper-level and lower-level values.
            document.Styles.ForEach(s =>
            {
                // -1 means the level was never set, and the scale is then left as it is. Any other
                // value indexes scaleLevels directly, so a level outside its range fails here
                // rather than during parsing.
                if (s.UpperLevel != -1) s.MaxScale = scaleLevels[s.UpperLevel].Scale;
                if (s.LowerLevel != -1) s.MinScale = scaleLevels[s.LowerLevel].Scale;
            });

            return document;
        }

        /// <summary>
        /// Loads an instance of the <see cref="CssDocument"/> class from the specified file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Load(string filePath)
        {
            return Load(filePath, null);
        }

        /// <summary>
        /// Loads an instance of the <see cref="CssDocument"/> class from the specified file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="scaleLevels">
        /// <see cref="ScaleLevels"/> which is used to resolve the scale level to calculate the max scale and min 
        /// scale. When the value of this parameter is null, default value will be used.
        /// </param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Load(string filePath, ScaleLevels scaleLevels)
        {
            using (Stream s = File.OpenRead(filePath))
            {
                return Load(s, scaleLevels);
            }
        }

        /// <summary>
        /// Loads an instance of the <see cref="CssDocument"/> class from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Load(Stream stream)
        {
            return Load(stream, null);
        }

        /// <summary>
        /// Loads an instance of the <see cref="CssDocument"/> class from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="scaleLevels">
        /// <see cref="ScaleLevels"/> which is used to resolve the scale level to calculate the max scale and min 
        /// scale. When the value of this parameter is null, default value will be used.
        /// </param>
        /// <returns>An instance of the <see cref="CssDocument"/> class.</returns>
        public static CssDocument Load(Stream stream, ScaleLevels scaleLevels)
        {
            // Disposing the reader also closes the caller's stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                return Parse(reader.ReadToEnd(), scaleLevels);
            }
        }

        #endregion

        #region Private Methods

        private void Parse()
        {
            // An empty or null sheet yields a document with no styles instead of an error.
            if (string.IsNullOrEmpty(Css))
                return;

            CssParser parser = new CssParser();
            CssStyleSheet stylesheet = parser.Parse(Css);

            // For now, we only take care of the CssStyleRule
            var styleRules = stylesheet.Rules.OfType<CssStyleRule>();

            foreach (CssStyleRule rule in styleRules)
            {
                var selector = rule.Selector;
                if (selector is CssSimpleSelector)
                {
                    CssSimpleSelector sSelector = (CssSimpleSelector)selector;
                    ProcessSimpleSelector(rule, sSelector, this.styles);
                    continue;
                }

                if (selector is CssAggregateSelectorList)
                {
                    CssAggregateSelectorList aSelector = (CssAggregateSelectorList)selector;
                    // Each simple selector in a comma list gets its own copy of the declarations.
                    foreach (CssSimpleSelector sSelector in aSelector.OfType<CssSimpleSelector>())
                    {
                        ProcessSimpleSelector(rule, sSelector, this.styles);
                    }

                    continue;
                }

                if (selector is CssComplexSelector)
                {
                    CssComplexSelector zSelector = (CssComplexSelector)selector;
                    // For a complex selector, each simple selector joined by a combinator gets the
                    // whole rule as its own style. The combinator relationship itself is dropped.
                    var list = zSelector.OfType<CssCombinatorSelector>().Select(c => c.Selector);

                    foreach (CssSimpleSelector sSelector in list.OfType<CssSimpleSelector>())
                    {
                        ProcessSimpleSelector(rule, sSelector, this.styles);
                    }
                }
            }
        }

        private static void ProcessSimpleSelector(CssStyleRule rule, CssSimpleSelector sSelector, KeyedCollection<GeneralStyle> styles)
        {
            // The style name is the selector text without '#' and spaces, so "#roads" and "roads"
            // both map to the style "roads".
            var name = sSelector.ToString().Trim(new char[] { '#', ' ' });
            var s = GetStyle(name, styles);

            foreach (var property in rule.Declarations)
            {
                // A declaration without a value is skipped and does not reach the
                // unknown-declaration event.
                if (property.Term == null) continue;

                // Lower-casing makes property names case-insensitive, so "Fill-Color" matches
                // "fill-color".
                var p = property.Name.ToLowerInvariant();
                var parsedValue = property.Term.ToString();

                switch (p)
                {
                    case "fill-color":
                        s.FillBrush = new GeoSolidBrush(GetColor(parsedValue));
                        break;
                    case "stroke-color":
                        s.StrokeBrush = new GeoSolidBrush(GetColor(parsedValue));
                        break;
                    case "stroke-thickness":
                        s.StrokeThickness = ToPixel(parsedValue);
                        break;
                    case "symbol":
                        // Symbol names match SymbolType members without regard to case. An unknown
                        // name throws ArgumentException.
                        s.SymbolType = (SymbolType)Enum.Parse(typeof(SymbolType), parsedValue, true);
                        break;
                    case "symbol-size":
                        s.SymbolSize = ToPixel(parsedValue);
                        break;
                    case "upper-level":
                        // Levels must be plain integers. Text such as "5.5" throws
                        // FormatException.
                        s.UpperLevel = int.Parse(parsedValue, NumberFormatInfo.InvariantInfo);
                        break;
                    case "lower-level":
                        s.LowerLevel = int.Parse(parsedValue, NumberFormatInfo.InvariantInfo);
                        break;
                    case "font-size":
                        s.FontSize = ToPixel(parsedValue);
                        break;
                    case "font-color":
                        s.FontBrush = new GeoSolidBrush(GetColor(parsedValue));
                        break;
                    case "font-weight":
                        // Only "bold" changes the weight. Any other value, such as "normal",
                        // leaves FontBoldWeight as it was.
                        if ("bold".Equals(parsedValue, StringComparison.OrdinalIgnoreCase)) { s.FontBoldWeight = true; }
                        break;
                    case "text-stroke":
                        s.TextStroke = new GeoSolidBrush(GetColor(parsedValue));
                        break;
                    case "text-stroke-thickness":
                        s.TextStrokeThickness = ToPixel(parsedValue);
                        break;
                    case "text-column":
                        s.DataColumn = parsedValue;
                        break;
                    case "text-align":
                        s.TextAlignment = GetGeoAlignment(parsedValue);
                        break;
                    case "text-offset-x":
                        s.TextOffsetX = ToPixel(parsedValue);
                        break;
                    case "text-offset-y":
                        s.TextOffsetY = ToPixel(parsedValue);
                        break;
                    case "margin":
                        s.Margin = ToPixel(parsedValue);
                        break;
                    case "marker-file":
                        s.MarkerFilePath = GetMarkerPath(parsedValue);
                        break;
                    case "marker-width":
                        s.MarkerWidth = ToPixel(parsedValue);
                        break;
                    case "marker-offset-x":
                        s.MarkerOffsetX = ToPixel(parsedValue);
                        break;
                    case "marker-offset-y":
                        s.MarkerOffsetY = ToPixel(parsedValue);
                        break;
                    default:
                        #region Resolve unknown declaration
                        // p is already lower-cased, so handlers see "my-prop" even if the sheet
                        // wrote "My-Prop".
                        var args = new ResolvingUnknownStyleDeclarationEventArgs(p, parsedValue, s);
                        // The event is static with a null sender, so one handler sees unknown
                        // declarations from every document parsed in the process. With no handler,
                        // the declaration is ignored.
                        ResolvingUnknownStyleDeclaration?.Invoke(null, args);
                        #endregion
                        break;
                }
            }
        }

        private static GeoAlignment GetGeoAlignment(string alignment)
        {
            // Hyphens are removed before a case-insensitive enum match, so "top-left" matches a
            // member named TopLeft.
            alignment = alignment.Replace("-", string.Empty);
            return (GeoAlignment)Enum.Parse(typeof(GeoAlignment), alignment, true);
        }

        private static string GetMarkerPath(string value)
        {
            value = value.Trim();
            // url('icons/a.png') and url("icons/a.png") both become icons/a.png. A bare path is
            // returned as it is, only trimmed.
            if (value.StartsWith("url(") && value.EndsWith(")"))
            {
                // Skipping 4 characters drops "url(", and the length minus 5 also drops the
                // closing ")".
                value = value.Substring(4, value.Length - 5).Trim(new char[] { '\'', '"' });
            }

            return value;
        }

        private static GeneralStyle GetStyle(string name, KeyedCollection<GeneralStyle> styles)
        {
            // Rules that share a selector name merge into one GeneralStyle. A property set again
            // in a later rule overwrites the earlier value.
            if (!styles.Contains(name)) styles.Add(new GeneralStyle(name));
            return styles[name];
        }

        private static int ToPixel(string value)
        {
            // The suffix is optional, so "12px" and "12" both give 12. Only whole numbers parse,
            // and "1.5px" throws FormatException.
            if (value.EndsWith("px")) value = value.Replace("px", string.Empty);
            return int.Parse(value, NumberFormatInfo.InvariantInfo);
        }

        private static GeoColor GetColor(string value)
        {
            value = value.Trim();
            // The "#" form is handed to GeoColor.FromHtml unchanged.
            if (value.StartsWith("#"))
            {
                return GeoColor.FromHtml(value);
            }
            else if (value.StartsWith("rgba(") && value.EndsWith(")"))
            {
                float a = 1f;
                byte r = 0, g = 0, b = 0;

                // Drops "rgba(" and ")": "rgba(255,0,0,0.5)" becomes "255,0,0,0.5".
                value = value.Substring(5, value.Length - 6);
                // Missing components keep their defaults: red, green and blue default to 0 and
                // alpha to 1. Components past the fourth are ignored.
                string[] s = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // byte.Parse accepts surrounding spaces, so "255, 0, 0" works. A value above 255
                // throws OverflowException.
                if (s.Length > 0) r = byte.Parse(s[0], NumberFormatInfo.InvariantInfo);
                if (s.Length > 1) g = byte.Parse(s[1], NumberFormatInfo.InvariantInfo);
                if (s.Length > 2) b = byte.Parse(s[2], NumberFormatInfo.InvariantInfo);
                if (s.Length > 3) a = float.Parse(s[3], NumberFormatInfo.InvariantInfo);
                // Alpha is a fraction from 0 to 1 scaled to a byte, and the cast truncates: 0.5 *
                // 255 = 127.5 gives 127.
                return GeoColor.FromRgba(r, g, b, (byte)(a * 0xff));
            }
            else if (value.StartsWith("rgb(") && value.EndsWith(")"))
            {
                byte r = 0, g = 0, b = 0;

                // Drops "rgb(" and ")". The color is built without an alpha argument.
                value = value.Substring(4, value.Length - 5);
                string[] s = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length > 0) r = byte.Parse(s[0], NumberFormatInfo.InvariantInfo);
                if (s.Length > 1) g = byte.Parse(s[1], NumberFormatInfo.InvariantInfo);
                if (s.Length > 2) b = byte.Parse(s[2], NumberFormatInfo.InvariantInfo);
                return GeoColor.FromRgba(r, g, b);
            }
            else
            {
                // Named colors such as "red", and any other form, are rejected here and abort the
                // whole parse.
                throw new NotSupportedException(string.Format("{0} is not a support color now.", value));
            }
        }

        #endregion
    }
}
