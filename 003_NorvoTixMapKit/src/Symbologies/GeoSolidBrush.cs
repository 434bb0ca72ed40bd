using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Specifies the brush with solid filling.
    /// </summary>
    public class GeoSolidBrush : GeoBrush
    {
        /// <summary>
        /// A GeoColor here only drives the fill. Its alpha also decides IsEmpty.
        /// </summary>
        private GeoColor color;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoSolidBrush"/> class.
        /// </summary>
        /// <param name="color">The color.</param>
        public GeoSolidBrush(GeoColor color)
        {
            this.color = color;
        }

        /// <summary>
        /// Initializes a new black <see cref="GeoSolidBrush"/>; the storage code creates brushes
        /// this way before loading their state.
        /// </summary>
        public GeoSolidBrush()
            : this(GeoColors.Black)
        {
        }

        /// <summary>
        /// Gets whether FillBrush is empty or not.
        /// </summary>
        /// <value>Whether FillBrush is empty or not.</value>
        public override bool IsEmpty
        {
            // Only alpha matters here. A color with any RGB but alpha 0 counts as empty.
            get { return color.Alpha == 0; }
        }

        /// <summary>
        /// Gets or sets the <see cref="GeoColor"/>.
        /// </summary>
        /// <value>The color.</value>
        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Initializes a new solid brush that contains a copy of this brush.
        /// </summary>
        /// <returns></returns>
        public override GeoBrush Clone()
        {
            // The color is cloned, so the copy and the original do not share it.
            return new GeoSolidBrush(color.Clone());
        }

        /// <summary>
        /// Sets the Storeable's settings from a serialized source. 
        /// </summary>
        /// <param name="state">An XmlElement that represents the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The "Color" name must match the one AppendGeoColor writes in SaveAsXml.
            color = StorageHelper.ReadGeoColor(state, "Color");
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
            // Base settings are written first, and the color is added to the same element.
            StorageHelper.AppendGeoColor(state, "Color", Color);
            return state;
        }
    }
}
