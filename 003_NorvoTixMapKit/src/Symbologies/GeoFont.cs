using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the font used for displaying text.
    /// </summary>
    public class GeoFont : IStorable
    {
        private int fontSize;
        private string fontFamily;
        private GeoFontStyles fontStyles;

        /// <summary>
        /// Not written by SaveAsXml or read by LoadFromXml, so these entries do not survive a save
        /// and load.
        /// </summary>
        private Collection<string> externalFontFamilyFiles;

        /// <summary>
        /// Constructs a GeoFont instance.
        /// </summary>
        public GeoFont()
            : this("Arial")
        {
        }

        public GeoFont(string fontFamily)
            : this(fontFamily, 10)
        {
        }

        public GeoFont(string fontFamily, int fontSize)
            : this(fontFamily, fontSize, GeoFontStyles.Normal)
        {
            
        }

        /// <summary>
        /// All shorter constructors chain here, so the defaults are Arial, size 10 and Normal
        /// style.
        /// </summary>
        public GeoFont(string fontFamily, int fontSize, GeoFontStyles fontStyles)
        {
            this.fontFamily = fontFamily;
            this.fontSize = fontSize;
            this.fontStyles = fontStyles;
            externalFontFamilyFiles = new Collection<string>();
        }           

        /// <summary>
        /// Gets or sets the font size of the GeoFont.
        /// </summary>
        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        /// <summary>
        /// Gets or sets the font family of the GeoFont.
        /// </summary>
        public string FontFamily
        {
            get { return fontFamily; }
            set { fontFamily = value; }
        }

        /// <summary>
        /// Gets or sets the font style of the GeoFont.
        /// </summary>
        public GeoFontStyles FontStyles
        {
            get { return fontStyles; }
            set { fontStyles = value; }
        }

        /// <summary>
        /// Gets the family names of custom fonts to load files for use with GDI+.
        /// </summary>
        public Collection<string> ExternalFontFamilyFiles
        {
            get { return externalFontFamilyFiles; }
        }

        /// <summary>
        /// Loads state for the GeoFont from an XElement.
        /// </summary>
        /// <param name="state">The XElement that contains state information.</param>
        public void LoadFromXml(XElement state)
        {
            // FontSize and FontStyles are required here: a missing element makes Element return
            // null and the read throws a NullReferenceException.
            fontSize = int.Parse(state.Element("FontSize").Value, NumberFormatInfo.InvariantInfo);
            // FontFamily is optional in the XML because SaveAsXml omits it when null or empty; a
            // missing element loads as null.
            fontFamily = state.Element("FontFamily")?.Value;
            // Parses the enum name written by fontStyles.ToString(); a name not defined in
            // GeoFontStyles throws.
            fontStyles = (GeoFontStyles)Enum.Parse(typeof(GeoFontStyles), state.Element("FontStyles").Value);
        }

        /// <summary>
        /// Saves state for the GeoFont as an XElement.
        /// </summary>
        public XElement SaveAsXml()
        {
            XElement element = new XElement("GeoFont");
            element.SetAttributeValue("Type", GetType().FullName);
            // Invariant culture keeps the saved number readable regardless of the device locale it
            // is loaded on.
            element.Add(new XElement("FontSize") { Value = fontSize.ToString(NumberFormatInfo.InvariantInfo) });
            if (!string.IsNullOrEmpty(FontFamily))
            {
                element.Add(new XElement("FontFamily") { Value = fontFamily });
            }
            element.Add(new XElement("FontStyles") { Value = fontStyles.ToString() });
            return element;
        }
    }
}
