/*
 * Describes a two-color hatch fill, a pattern style drawn in a foreground color over a background
 * color. Its XML state extends the base brush element with HatchStyle, ForeColor and BackColor
 * children, and Clone builds a new brush from the same three values.
 */
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class GeoHatchBrush : GeoBrush
    {
        private GeoHatchStyle hatchStyle;
        private GeoColor foreColor;
        private GeoColor backColor;

        public GeoHatchBrush(GeoHatchStyle hatchStyles, GeoColor foreColor, GeoColor backColor)
        {
            HatchStyle = hatchStyles;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        /// <summary>
        /// A black horizontal hatch on a transparent background; the storage code creates brushes
        /// this way before loading their state.
        /// </summary>
        public GeoHatchBrush()
            : this(GeoHatchStyle.Horizontal, GeoColors.Black, GeoColors.Transparent)
        {
        }

        public GeoHatchStyle HatchStyle
        {
            get { return hatchStyle; }
            set { hatchStyle = value; }
        }

        public GeoColor ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public GeoColor BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        /// <summary>
        /// Counts as empty only when both colors are fully transparent; one visible color is enough
        /// to draw something.
        /// </summary>
        public override bool IsEmpty
        {
            get { return ForeColor.Alpha == 0 && BackColor.Alpha == 0; }
        }

        public override GeoBrush Clone()
        {
            // Only these three values are passed on, so any state kept by the base brush is not
            // copied by this call.
            return new GeoHatchBrush(HatchStyle, ForeColor, BackColor);
        }

        public override void LoadFromXml(XElement state)
        {
            // The base element is read first, then the hatch values; the child names must match
            // those written by SaveAsXml.
            base.LoadFromXml(state);
            HatchStyle = StorageHelper.ReadEnum<GeoHatchStyle>(state, "HatchStyle");
            ForeColor = StorageHelper.ReadGeoColor(state, "ForeColor");
            BackColor = StorageHelper.ReadGeoColor(state, "BackColor");
        }

        public override XElement SaveAsXml()
        {
            // Starts from the base brush element so loading can read the shared part back before
            // the hatch values.
            XElement element = base.SaveAsXml();
            StorageHelper.AppendEnum(element, "HatchStyle", HatchStyle);
            StorageHelper.AppendGeoColor(element, "ForeColor", ForeColor);
            StorageHelper.AppendGeoColor(element, "BackColor", BackColor);
            return element;
        }
    }
}
