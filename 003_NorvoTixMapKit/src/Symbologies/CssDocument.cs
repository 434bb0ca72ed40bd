/*
 * Turns a stylesheet of map declarations into a keyed collection of GeneralStyle objects. Parse
 * builds a document and calls Open, which runs the ExCSS parser over the text. For each simple
 * selector, whether alone, in a list or inside a complex selector, FillStyleItem gets or creates
 * the style named by that selector and sets one property per declaration. Load reads a file or
 * stream to text and then goes through Parse. Parse finally turns upper and lower level numbers
 * into MaxScale and MinScale through ScaleLevels.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

using ExCSS;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
	public class CssDocument
	{
		/// <summary>
		/// Static, so a handler sees unknown declarations from every document parsed while it is
		/// subscribed.
		/// </summary>
		public static event EventHandler<ResolvingUnknownStyleDeclarationEventArgs> ResolvingUnknownStyleDeclaration;
		KeyedCollection<GeneralStyle> styles;
		string css;


		/// <summary>
		/// Instances come only from Parse or Load; styles starts empty and is filled by Open.
		/// </summary>
		protected CssDocument (string css)
		{
			this.Css = css;
			this.styles = new KeyedCollection<GeneralStyle> ();
		}


		public string Css {
			set { this.css = value; }
			get { return this.css; }
		}


		public KeyedCollection<GeneralStyle> Styles {
			get { return this.styles; }
		}


		public static CssDocument Parse (string css)
		{
			return CssDocument.Parse (css, null);
		}

		/// <summary>
		/// Level -1 means unset; any other level is an index into scaleLevels, so upper-level: 3
		/// sets MaxScale to scaleLevels[3].Scale. A null scaleLevels becomes a new ScaleLevels.
		/// </summary>
		public static CssDocument Parse (string css, ScaleLevels scaleLevels)
		{
			CssDocument doc = new CssDocument (css);
			doc.Open ();

			scaleLevels = scaleLevels ?? new ScaleLevels ();
			doc.Styles.ForEach (s => {
				if (s.UpperLevel != -1) {
					s.MaxScale = scaleLevels [s.UpperLevel].Scale;
				}
				if (s.LowerLevel != -1) {
					s.MinScale = scaleLevels [s.LowerLevel].Scale;
				}
			});

			return doc;
		}

		public static CssDocument Load (string filePath)
		{
			return CssDocument.Load (filePath, null);
		}

		public static CssDocument Load (string filePath, ScaleLevels scaleLevels)
		{
			// The file stream is closed when Load returns, after parsing has finished.
			using (Stream stream = File.OpenRead (filePath)) {
				return Load (stream, scaleLevels);
			}
		}

		public static CssDocument Load (Stream stream)
		{
			return Load (stream, null);
		}

		public static CssDocument Load (Stream stream, ScaleLevels scaleLevels)
		{
			// Disposing the StreamReader also closes the caller's stream.
			using (var reader = new StreamReader (stream)) {
				return CssDocument.Parse (reader.ReadToEnd (), scaleLevels);
			}
		}


		private void Open ()
		{
			// Null or empty text leaves Styles empty and skips the parser.
			if (string.IsNullOrEmpty (this.Css)) {
				return;
			}

			// The map declarations are no web CSS: the parser keeps unknown names (fill-color) and
			// values a web property refuses (text-align: top-left) as they are written.
			var parser = new StylesheetParser (includeUnknownDeclarations: true, tolerateInvalidValues: true);

			var cssStyleRules = parser.Parse (this.Css).StyleRules;
			foreach (var rule in cssStyleRules) {
				var selector = rule.Selector;
				// Selectors of any other kind are skipped.
				if (selector is SelectorBase) {
					var simpleSelector = (SelectorBase)selector;
					FillStyleItem (rule, simpleSelector, this.styles);
				} else if (selector is ListSelector) {
					foreach (var simp in ((ListSelector)selector).OfType<SelectorBase> ()) {
						FillStyleItem (rule, simp, this.styles);
					}
				} else if (selector is ComplexSelector) {
					// Every simple part of a complex selector gets the same declarations, so
					// "#roads #labels" fills both roads and labels.
					var css = (ComplexSelector)selector;
					var simples = css.Select (c => c.Selector).OfType<SelectorBase> ();
					foreach (var simp in simples) {
						FillStyleItem (rule, simp, this.styles);
					}
				}
			}
		}

		private static void FillStyleItem (IStyleRule rule, SelectorBase simpleSelector, KeyedCollection<GeneralStyle> styles)
		{
			// The style key is the selector text with '#' and spaces trimmed from both ends, so
			// "#roads" becomes "roads". Rules that name the same id merge into one style, and
			// later values overwrite earlier ones.
			var currentStyle = GetStyle (simpleSelector.Text.Trim (new char[]{ '#', ' ' }), styles);

			foreach (var declaration in rule.Style) {
				// Declarations with no value are ignored.
				if (string.IsNullOrEmpty (declaration.Value)) {
					continue;
				}

				// Only the name is lowercased; the value keeps its case.
				var propertyName = declaration.Name.ToLowerInvariant ();
				var declareTerm = declaration.Value;

				switch (propertyName) {
				case "fill-color":
					currentStyle.FillBrush = new GeoSolidBrush (ParseColor (declareTerm));
					break;

				case "stroke-color":
					currentStyle.StrokeBrush = new GeoSolidBrush (ParseColor (declareTerm));
					break;

				case "stroke-thickness":
					currentStyle.StrokeThickness = ParsePixelNumber (declareTerm);
					break;

				case "symbol":
					// The name is matched to SymbolType ignoring case; an unknown name makes
					// Enum.Parse throw.
					currentStyle.SymbolType = (SymbolType)Enum.Parse (typeof(SymbolType), declareTerm, true);
					break;

				case "symbol-size":
					currentStyle.SymbolSize = ParsePixelNumber (declareTerm);
					break;

				case "upper-level":
					// Unlike the pixel values, levels must be bare integers with no px suffix.
					currentStyle.UpperLevel = Int32.Parse (declareTerm, NumberFormatInfo.InvariantInfo);
					break;

				case "lower-level":
					currentStyle.LowerLevel = Int32.Parse (declareTerm, NumberFormatInfo.InvariantInfo);
					break;

				case "font-size":
					currentStyle.FontSize = ParsePixelNumber (declareTerm);
					break;

				case "font-color":
					currentStyle.FontBrush = new GeoSolidBrush (ParseColor (declareTerm));
					break;

				case "font-weight":
					// Only "bold" (any case) sets the flag. Any other value leaves FontBoldWeight
					// as it was and never clears it.
					if (!"bold".Equals (declareTerm, StringComparison.OrdinalIgnoreCase)) {
						continue;
					}

					currentStyle.FontBoldWeight = true;
					break;

				case "text-stroke":
					currentStyle.TextStroke = new GeoSolidBrush (ParseColor (declareTerm));
					break;

				case "text-stroke-thickness":
					currentStyle.TextStrokeThickness = ParsePixelNumber (declareTerm);
					break;

				case "text-column":
					currentStyle.DataColumn = declareTerm;
					break;

				case "text-align":
					currentStyle.TextAlignment = ParseAlignment (declareTerm);
					break;

				case "text-offset-x":
					currentStyle.TextOffsetX = ParsePixelNumber (declareTerm);
					break;

				case "text-offset-y":
					currentStyle.TextOffsetY = ParsePixelNumber (declareTerm);
					break;

				case "margin":
				// The parser hands "margin" on as its four sides, each with the value.
				case "margin-top":
				case "margin-right":
				case "margin-bottom":
				case "margin-left":
					// All four sides write the same Margin, so the side read last decides the
					// value.
					currentStyle.Margin = ParsePixelNumber (declareTerm);
					break;

				case "marker-file":
					currentStyle.MarkerFilePath = ParseFilePath (declareTerm);
					break;

				case "marker-width":
					currentStyle.MarkerWidth = ParsePixelNumber (declareTerm);
					break;

				case "marker-offset-x":
					currentStyle.MarkerOffsetX = ParsePixelNumber (declareTerm);
					break;

				case "marker-offset-y":
					currentStyle.MarkerOffsetY = ParsePixelNumber (declareTerm);
					break;

				default:
					// The handler receives the lowercased name, the raw value and the style being
					// filled, so it can set that style itself; the sender is null.
					var args = new ResolvingUnknownStyleDeclarationEventArgs (propertyName, declareTerm, currentStyle);
					if (ResolvingUnknownStyleDeclaration != null) {
						ResolvingUnknownStyleDeclaration (null, args);
					}

					break;
				}
			}
		}

		private static GeoAlignment ParseAlignment (string declareTerm)
		{
			// "top-left" becomes "topleft" and is matched to a GeoAlignment name ignoring case.
			declareTerm = declareTerm.Replace ("-", string.Empty);
			return (GeoAlignment)Enum.Parse (typeof(GeoAlignment), declareTerm, true);
		}

		private static string ParseFilePath (string declareTerm)
		{
			declareTerm = declareTerm.Trim ();
			// url('icons/pin.png') loses "url(" and ")", then spaces and quotes, leaving
			// icons/pin.png. Any other text is returned trimmed and otherwise as written.
			if (declareTerm.StartsWith ("url(") && declareTerm.EndsWith (")")) {
				var filePath = declareTerm.Substring (4, declareTerm.Length - 5).Trim ().Trim (new char[]{ '\'', '\"' });
				return filePath;
			}

			return declareTerm;
		}

		private static GeneralStyle GetStyle (string id, KeyedCollection<GeneralStyle> styles)
		{
			// A style is created on first use, so a selector with no known declarations still adds
			// an entry.
			if (!styles.Contains (id)) {
				styles.Add (new GeneralStyle (id));
			}

			return styles [id];
		}

		private static int ParsePixelNumber (string term)
		{
			// "12px" becomes 12. Only whole numbers parse, so "1.5px" throws.
			if (term.EndsWith ("px")) {
				term = term.Replace ("px", string.Empty);
			}

			return int.Parse (term, NumberFormatInfo.InvariantInfo);
		}

		private static GeoColor ParseColor (string colorString)
		{
			colorString = colorString.Trim ();
			// The prefix checks are case-sensitive, and named colors such as "red" reach the
			// exception below.
			if (colorString.StartsWith ("#")) {
				return GeoColor.FromHtml (colorString);
			} else if (colorString.StartsWith ("rgba(") && colorString.EndsWith (")")) {
				float a = 1.0f;
				byte r = 0, g = 0, b = 0;
				// For rgba(255,0,0,0.5) the parts are 255, 0, 0 and 0.5, giving alpha
				// (byte)(0.5*255) = 127 after truncation. Missing parts leave the channels at 0
				// and alpha at 1.0.
				colorString = colorString.Substring (5, colorString.Length - 6);
				var rgbs = colorString.Split (new string[]{ "," }, StringSplitOptions.RemoveEmptyEntries);
				if (rgbs.Length > 0) {
					r = byte.Parse (rgbs [0], NumberFormatInfo.InvariantInfo);
				}
				if (rgbs.Length > 1) {
					g = byte.Parse (rgbs [1], NumberFormatInfo.InvariantInfo);
				}
				if (rgbs.Length > 2) {
					b = byte.Parse (rgbs [2], NumberFormatInfo.InvariantInfo);
				}
				if (rgbs.Length > 3) {
					a = float.Parse (rgbs [3], NumberFormatInfo.InvariantInfo);
				}

				return GeoColor.FromRgba (r, g, b, (byte)(a * 255));
			} else if (colorString.StartsWith ("rgb(") && colorString.EndsWith (")")) {
				byte r = 0, g = 0, b = 0;
				// Same parsing as rgba but with three channels; the alpha is left to the
				// three-argument FromRgba.
				colorString = colorString.Substring (4, colorString.Length - 5);
				var rgbs = colorString.Split (new string[]{ "," }, StringSplitOptions.RemoveEmptyEntries);
				if (rgbs.Length > 0) {
					r = byte.Parse (rgbs [0], NumberFormatInfo.InvariantInfo);
				}
				if (rgbs.Length > 1) {
					g = byte.Parse (rgbs [1], NumberFormatInfo.InvariantInfo);
				}
				if (rgbs.Length > 2) {
					b = byte.Parse (rgbs [2], NumberFormatInfo.InvariantInfo);
				}

				return GeoColor.FromRgba (r, g, b);
			} else {
				throw new NotSupportedException (string.Format ("{0} is not a support color now.", colorString));
			}
		}
	}
}
