using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the FontStyle point style to use when drawing point features with ttf fonts.
    /// </summary>
    public partial class FontStyle : PointStyle
    {
        private GeoBrush brush;
        private int characterIndex;
        private GeoFont font;
        private GeoPen outlinePen;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontStyle"/> class.
        /// </summary>
        public FontStyle()
            : this(32)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontStyle"/> class with the default
        /// <see cref="GeoFont"/>, a black brush and no outline pen.
        /// </summary>
        /// <param name="characterIndex">Index of the character.</param>
        public FontStyle(int characterIndex)
            : this(characterIndex, new GeoFont(), GeoBrushes.Black, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontStyle"/> class.
        /// </summary>
        /// <param name="characterIndex">Index of the character.</param>
        /// <param name="font">The GeoFont used to draw the point features.</param>
        /// <param name="brush">The <see cref="GeoBrush"/> used to fill the text.</param>
        /// <param name="outlinePen">The pen used to outline the text.</param>
        public FontStyle(int characterIndex, GeoFont font, GeoBrush brush, GeoPen outlinePen)
        {
            // The index is not checked here. It is converted to a char only when drawing.
            this.characterIndex = characterIndex;
            this.font = font;
            this.brush = brush;
            this.outlinePen = outlinePen;
        }

        /// <summary>
        /// Gets or sets the <see cref="GeoBrush"/> used to fill the text.
        /// </summary>
        /// <value>A <see cref="GeoBrush"/> which represents the fill brush.</value>
        public GeoBrush Brush
        {
            get { return brush; }
            set { brush = value; }
        }

        /// <summary>
        /// Gets or sets the index of the character.
        /// </summary>
        /// <value>The index of the character.</value>
        public int CharacterIndex
        {
            get { return characterIndex; }
            set { characterIndex = value; }
        }

        /// <summary>
        /// Gets or sets the GeoFont used to draw the point features.
        /// </summary>
        /// <value>
        /// A <see cref="GeoFont"/> which represents the point features font.
        /// </value>
        public GeoFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Gets or sets the pen used to outline the text.
        /// </summary>
        /// <value>The outline pen.</value>
        public GeoPen OutlinePen
        {
            get { return outlinePen; }
            set { outlinePen = value; }
        }

        /// <summary>
        /// Gets the character indices by font family.
        /// </summary>
        /// <param name="fontFamily">The font family.</param>
        /// <returns></returns>
        public static Collection<int> GetCharacterIndices(string fontFamily)
        {
            var names = new Collection<int>();
            // The list is always 33 through 255, which is 223 entries. fontFamily does not change
            // it.
            for (int i = 33; i <= 255; i++)
            {
                names.Add(i);
            }
            return names;
        }

        /// <summary>
        /// Gets the thumbnail of font style with the specified size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            var image = new GeoImage(size.Width, size.Height);
            var renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQualityForLabel;
            // Convert.ToChar throws OverflowException when characterIndex is outside 0 to 65535.
            // The same holds in DrawAt.
            string text = Convert.ToChar(characterIndex, CultureInfo.InvariantCulture).ToString();
            // The single glyph is placed at the middle of the thumbnail. For 40×20 that is (20,
            // 10).
            renderer.DrawText(new[] { new ScreenCoordinateF((float)(size.Width * 0.5), (float)(size.Height * 0.5)) },
                              text,
                              outlinePen,
                              brush,
                              font,
                              Rotation);
            renderer.Close();
            return image;
        }

        /// <summary>
        /// Draws the point with this font at a specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawAt(GeoPoint position, Renderer renderer)
        {
            string text = Convert.ToChar(characterIndex, CultureInfo.InvariantCulture).ToString();
            // Unlike the thumbnail, drawing on the map applies the style's offsets and level.
            renderer.DrawText(position, text, outlinePen, brush, font, Rotation, OffsetX, OffsetY, Level);
        }

        /// <summary>
        /// Sets the Storeable's settings from a serialized source.
        /// </summary>
        /// <param name="state">An XmlElement that represents the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // These names match the ones SaveAsXml writes. CharacterIndex is stored as a plain
            // int.
            characterIndex = StorageHelper.ReadInt(state, "CharacterIndex");
            brush = StorageHelper.ReadStorable<GeoBrush>(state, "Brush");
            font = StorageHelper.ReadStorable<GeoFont>(state, "Font");
            outlinePen = StorageHelper.ReadStorable<GeoPen>(state, "OutlinePen");
        }

        /// <summary>
        /// Creates a storage object containing the state of the Storeable and
        /// its subordinate objects, if any.
        /// </summary>
        /// <returns>
        /// An XmlElement that represents the object.
        /// </returns>
        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            StorageHelper.AppendInt(state, "CharacterIndex", CharacterIndex);
            StorageHelper.AppendStorable(state, "Brush", brush);
            StorageHelper.AppendStorable(state, "Font", font);
            StorageHelper.AppendStorable(state, "OutlinePen", outlinePen);
            return state;
        }
    }
}
