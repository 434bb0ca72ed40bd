using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// A color at an offset along a gradient; GeoLinearGradientBrush holds a list of these.
    /// </summary>
    public class GeoGradientStop : IStorable
    {
        private float offset;
        private GeoColor color;

        /// <summary>
        /// The color is listed first here, but it is the second argument passed to GeoGradientStop
        /// elsewhere.
        /// </summary>
        public GeoGradientStop(GeoColor color, float offset)
        {
            this.color = color;
            this.offset = offset;
        }

        /// <summary>
        /// A transparent stop at offset 0; the storage code creates stops this way before loading
        /// their state.
        /// </summary>
        public GeoGradientStop()
            : this(GeoColors.Transparent, 0)
        {
        }

        /// <summary>
        /// Gets or sets the color of the GeoGradientStop
        /// </summary>
        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets or sets the absolute location of the GeoGradientStop.
        /// </summary>
        public float Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Loads state for the GeoGradientStop from an XElement.
        /// </summary>
        /// <param name="state">The XElement that contains state information.</param>
        public void LoadFromXml(XElement state)
        {
            // Loading and saving use the same element names, Offset and Color, so a saved stop
            // round-trips.
            Offset = StorageHelper.ReadFloat(state, "Offset");
            Color = StorageHelper.ReadGeoColor(state, "Color");
        }

        /// <summary>
        /// Saves state for the GeoGradientStop as an XElement.
        /// </summary>
        public XElement SaveAsXml()
        {
            var element = StorageHelper.CreateObjectRoot(this, "GeoGradientStop");
            StorageHelper.AppendFloat(element, "Offset", offset);
            StorageHelper.AppendGeoColor(element, "Color", Color);
            return element;
        }
    }
}
