using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    ///     Represents the font point symbol style.
    /// </summary>
    public partial class FontStyle : PointStyle
    {
        #region private variables

        private GeoBrush _brush;
        private int _characterIndex;
        private GeoFont _font;
        private GeoPen _outlinePen;

        #endregion private variables

        #region Constructors

        /// <summary>
        ///     Gets the install FontFamily objects associated with the operating system.
        /// </summary>
        /// <returns>A string array that contains all system installed FontFamily objects.</returns>
        public static string[] GetFontFamilies()
        {
            // Only family names are returned, in the order the system lists them.
            return FontFamily.Families.Select(f => f.Name).ToArray();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FontStyle" /> class.
        /// </summary>
        public FontStyle()
            : this(32) //default " " character
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FontStyle" /> class.
        /// </summary>
        /// <param name="characterIndex">
        ///     The index of the character in the font, which represents
        ///     the font style.
        /// </param>
        /// <param name="font">The font.</param>
        /// <param name="brush">The brush.</param>
        /// <param name="outlinePen">The outline pen.</param>
        public FontStyle(int characterIndex, GeoFont font, GeoBrush brush, GeoPen outlinePen)
        {
            // The references are stored as given, with no null checks.
            _characterIndex = characterIndex;
            _font = font;
            _brush = brush;
            _outlinePen = outlinePen;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     The brush used for drawing the character in this symbol.
        /// </summary>
        public GeoBrush Brush
        {
            get { return _brush; }
            set { _brush = value; }
        }

        /// <summary>
        ///     The index of the character in the <see cref="Font" />, which represents
        ///     the symbol.
        /// </summary>
        public int CharacterIndex
        {
            get { return _characterIndex; }
            set { _characterIndex = value; }
        }

        /// <summary>
        ///     The font.
        /// </summary>
        public GeoFont Font
        {
            get { return _font; }
            set { _font = value; }
        }

        /// <summary>
        ///     The pen used for drawing the border of the character in this symbol.
        /// </summary>
        public GeoPen OutlinePen
        {
            get { return _outlinePen; }
            set { _outlinePen = value; }
        }

        #endregion Properties

        /// <summary>
        ///     Returns all the indices of the characters in the font.
        /// </summary>
        /// <param name="fontFamily">The font family name.</param>
        public static Collection<int> GetCharacterIndices(string fontFamily)
        {
            var indices = new Collection<int>();
            // Codes 33 to 255 skip the space and control codes below 33, giving 223 entries.
            for (int i = 33; i <= 255; i++)
            {
                indices.Add(i);
            }
            return indices;
        }

        #region Methods and Functions

        /// <summary>
        ///     Creates the symbol image.
        /// </summary>
        /// <param name="size">The image size.</param>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            GeoImage image = new GeoImage(size.Width, size.Height);
            // The bound matches the pixel size, so one map unit equals one pixel, and the centre
            // point below lands mid-image; for example, a 32 by 32 thumbnail draws at (16, 16).
            Renderer renderer = Renderer.Open(image, new GeoBound(0d, 0d, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQualityForLabel;
            // Convert.ToChar throws OverflowException when the index is below 0 or above 65535, so
            // an out-of-range CharacterIndex fails here rather than drawing nothing.
            string symbolStr = Convert.ToChar(_characterIndex, CultureInfo.InvariantCulture).ToString();
            // Offsets and level are not passed here, so the preview always centres the character
            // and shows only rotation.
            renderer.DrawText(
                new[] {new ScreenCoordinateF((float) (size.Width*0.5), (float) (size.Height*0.5))}, symbolStr, _outlinePen,
                _brush,
                _font, Rotation
                );
            // The renderer is closed before the image is returned so that drawing is finished when
            // the caller reads it.
            renderer.Close();
            return image;
        }

        /// <summary>
        ///     Draw the symbol at the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawAt(GeoPoint position, Renderer renderer)
        {
            string symbolStr = Convert.ToChar(_characterIndex, CultureInfo.InvariantCulture).ToString();
            // Unlike the thumbnail, map drawing applies OffsetX, OffsetY and Level from the base
            // style.
            renderer.DrawText(position, symbolStr, _outlinePen, _brush, _font, Rotation, OffsetX, OffsetY, Level);
        }

        /// <summary>
        ///     Loads the symbol from the specified XML element.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void LoadFromXml(XElement state)
        {
            // The base style is restored first so its inherited settings are read before this
            // style's own values.
            base.LoadFromXml(state);
            // The attribute and element names must match those written in SaveAsXml, or a saved
            // style will not reload.
            CharacterIndex = state.GetIntAttribute("CharacterIndex");
            Brush = state.GetElement<GeoBrush>("Brush");
            Font = state.GetElement<GeoFont>("Font");
            OutlinePen = state.GetElement<GeoPen>("OutlinePen");
        }

        /// <summary>
        ///     Saves the symbol to an XML element.
        /// </summary>
        public override XElement SaveAsXml()
        {
            // The base element already holds the inherited settings; this style's fields are added
            // to it.
            XElement xmlElement = base.SaveAsXml();
            xmlElement.SetAttribute("CharacterIndex", CharacterIndex);
            xmlElement.SetElement("Brush", Brush);
            xmlElement.SetElement("Font", Font);
            xmlElement.SetElement("OutlinePen", OutlinePen);
            return xmlElement;
        }

        #endregion Methods and Functions
    }
}
