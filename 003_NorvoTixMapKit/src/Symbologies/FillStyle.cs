using System.Collections.Generic;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a FillStyle style used in drawing area features.
    /// </summary>
    public class FillStyle : Style
    {
        /// <summary>
        /// Either the brush or the pen may be null. IsEmpty and DrawArea receive them as they are.
        /// </summary>
        private GeoBrush fillBrush;
        private GeoPen outlinePen;

        /// <summary>
        /// Initializes a new instance of the <see cref="FillStyle"/> class.
        /// </summary>
        /// <param name="fillBrush">Specifies the FillBrush to use with this Fill.</param>
        /// <param name="outlinePen">The outline pen used to outline Fill areas.</param>
        public FillStyle(GeoBrush fillBrush, GeoPen outlinePen)
        {
            this.fillBrush = fillBrush;
            this.outlinePen = outlinePen;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FillStyle"/> class with no brush and no pen.
        /// </summary>
        public FillStyle()
            : this((GeoBrush)null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FillStyle"/> class with a solid fill and no outline.
        /// </summary>
        /// <param name="fillColor">The fill color.</param>
        public FillStyle(GeoColor fillColor)
            : this(new GeoSolidBrush(fillColor), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FillStyle"/> class with a solid fill and a one-pixel outline.
        /// </summary>
        /// <param name="fillColor">The fill color.</param>
        /// <param name="outlineColor">The outline color.</param>
        public FillStyle(GeoColor fillColor, GeoColor outlineColor)
            : this(new GeoSolidBrush(fillColor), new GeoPen(outlineColor))
        {
        }

        /// <summary>
        /// Gets or sets the fill brush.
        /// </summary>
        /// <value>The fill brush.</value>
        public GeoBrush FillBrush
        {
            get { return fillBrush; }
            set { fillBrush = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public override bool IsEmpty
        {
            // The style is empty only when neither part would draw: the brush is null or empty,
            // and the pen is null or empty.
            get { return (fillBrush == null || fillBrush.IsEmpty) && (outlinePen == null || outlinePen.IsEmpty); }
        }

        /// <summary>
        /// Gets or sets the outline pen.
        /// </summary>
        /// <value>The outline pen.</value>
        public GeoPen OutlinePen
        {
            get { return outlinePen; }
            set { outlinePen = value; }
        }

        /// <summary>
        /// Gets a random fill area.
        /// </summary>
        /// <returns></returns>
        public static FillStyle GetRandom()
        {
            // An alpha of 255 gives a random fill and a random outline that are both fully opaque.
            return GetRandom(255);
        }

        /// <summary>
        /// Gets a random fill area with the specified alpha.
        /// </summary>
        /// <param name="alpha">The alpha.</param>
        /// <returns></returns>
        public static FillStyle GetRandom(byte alpha)
        {
            return GetRandom(alpha, alpha);
        }

        /// <summary>
        /// Gets a random fill area with the specified alpha and pen alpha.
        /// </summary>
        /// <param name="fillAlpha">The fill alpha.</param>
        /// <param name="outlineAlpha">The pen alpha.</param>
        /// <returns></returns>
        public static FillStyle GetRandom(byte fillAlpha, byte outlineAlpha)
        {
            // The fill color and outline color are drawn separately, so the fill and the outline
            // usually differ.
            var fillArea = new FillStyle(GeoColor.GetRandom(fillAlpha), GeoColor.GetRandom(outlineAlpha));
            fillArea.Name = "FillStyle-Random";
            return fillArea;
        }

        /// <summary>
        /// Gets the <see cref="DimensionType"/>.
        /// </summary>
        /// <value>The <see cref="DimensionType"/>.</value>
        public override DimensionType DimensionType
        {
            get { return DimensionType.Area; }
        }

        /// <summary>
        /// Gets the thumbnail image of this fill area.
        /// </summary>
        /// <param name="size">The <see cref="GeoSize"/> of the thumbnail image.</param>
        /// <returns>The thumbnail image of this fill area.</returns>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            double width = size.Width;
            double height = size.Height;
            // A style without an outline draws its circle with no pen. A one-unit pen shrinks the
            // drawing area by one.
            if (outlinePen?.Thickness == 1)
            {
                width -= 1;
                height -= 1;
            }

            // The image keeps the full requested size. Only the circle's placement uses the
            // reduced width and height.
            var image = new GeoImage(size.Width, size.Height);
            var renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;
            // The radius leaves room for the outline on both sides. For 32×32 with thickness 2,
            // the center is (16, 16) and the radius is (32 − 4) / 2 = 14. With thickness 1 the
            // area is 31, the center is (15.5, 15.5) and the radius is 14.5.
            var circle = new GeoEllipse(new GeoPoint(width / 2.0, height / 2.0), (System.Math.Min(width, height) - (outlinePen?.Thickness ?? 0) * 2) / 2.0);
            // The thumbnail draws with no offset and an inherited level, so the style's OffsetX,
            // OffsetY and Level are ignored here.
            renderer.DrawArea(circle, outlinePen, fillBrush, 0, 0, RenderingLevel.Inherit);
            // Close must run before the image is returned so the drawing ends.
            renderer.Close();
            return image;
        }

        /// <summary>
        /// Draws the specified features using the current style.
        /// </summary>
        /// <param name="features">The features to draw.</param>
        /// <param name="renderer">The <see cref="Renderer"/> used to draw.</param>
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            foreach (var feature in features)
            {
                // Features whose geometry is not an area are skipped without any notice.
                if (feature.Geometry is GeoAreaBase)
                {
                    renderer.DrawArea(feature.Geometry, outlinePen, fillBrush, OffsetX, OffsetY, Level);
                }
            }
        }

        /// <summary>
        /// Sets the Storeable's settings from a serialized source. 
        /// </summary>
        /// <param name="state">An XmlElement that represents the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The brush and pen are read back as whatever storable type was saved, using the same
            // names that SaveAsXml writes.
            fillBrush = StorageHelper.ReadStorable<GeoBrush>(state, "FillBrush");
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
            StorageHelper.AppendStorable(state, "FillBrush", fillBrush);
            StorageHelper.AppendStorable(state, "OutlinePen", outlinePen);
            return state;
        }
    }
}
