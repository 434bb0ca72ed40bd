using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;
namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents the style of a point feature.
    /// </summary>
    public class IconStyle : PointStyle
    {
        private GeoImage icon;
        private double aspectRatio;
        private ScreenCoordinateF rotationOrigin;

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Symbologies.IconStyle class.
        /// </summary>
        public IconStyle()
            : this(null)
        { }

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Symbologies.IconStyle class with the specified icon.
        /// </summary>
        /// <param name="icon">The icon for styling a point feature.</param>
        public IconStyle(GeoImage icon)
        {
            this.icon = icon;
            // A ratio of 1 draws the icon at its natural size.
            this.aspectRatio = 1;
        }

        /// <summary>
        /// Gets or sets the icon for styling a point feature.
        /// </summary>
        public GeoImage Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Gets or sets the rotation origin.
        /// </summary>
        public ScreenCoordinateF RotationOrigin
        {
            get { return rotationOrigin; }
            set { rotationOrigin = value; }
        }

        /// <summary>
        /// Gets or sets the aspect ratio of the symbol size in the map. 
        /// </summary>
        /// <remarks><see cref="IconStyle"/> doesn't use the symbol size for sizing the symbol. 
        /// Instead it uses the size of the icon and this property to determine the size of the icon in the map.</remarks>
        public double AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; }
        }

        /// <summary>
        /// Gets the thumbnail for the current style class.
        /// </summary>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            var image = new GeoImage((float)(size.Width), (float)(size.Height));
            var renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;

            // Without an icon the thumbnail stays a blank image of the requested size instead of
            // failing.
            if (icon != null && icon.NativeImage != null)
            {
                var drawingSize = GetDrawingTargetSize();
                // The icon is centered in the thumbnail using the same scaled size that is used on
                // the map.
                renderer.DrawImage(icon, new ScreenCoordinateF((float)((size.Width / 2.0) - drawingSize.Width / 2), (float)((size.Height / 2.0) - drawingSize.Height / 2)),
                    drawingSize, Rotation, RotationOrigin, OffsetX, OffsetY);
            }
            // The renderer is closed before the image is returned so the drawing is applied to it.
            renderer.Close();
            return image;
        }

        /// <summary>
        /// Draws the specified geo point.
        /// </summary>
        /// <param name="position">Position of the point.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawAt(GeoPoint position, Renderer renderer)
        {
            if (icon != null && icon.NativeImage != null)
            {
                var drawingSize = GetDrawingTargetSize();
                // The position is converted from map units to screen pixels using the renderer's
                // current bound and resolution, so the icon stays a fixed pixel size at every zoom
                // level.
                var center = GeoConversion.ConvertToScreenCoordinate(position.X, position.Y, renderer.RenderBound, renderer.ResolutionX, renderer.ResolutionY);
                // The conversion gives the icon's center, but DrawImage takes the top-left corner,
                // so half the drawing size is subtracted on each axis. For example, a 32x32 target
                // centered at (100, 50) is drawn from (84, 34).
                center = new ScreenCoordinateF((float)(center.X - drawingSize.Width * 0.5), (float)(center.Y - drawingSize.Height * 0.5));
                renderer.DrawImage(icon, center, drawingSize, Rotation, RotationOrigin, OffsetX, OffsetY, Level);
            }
        }

        /// <summary>
        /// Initializes this instance with the specified XML element.
        /// </summary>
        /// <param name="state">The XML element for initializing this instance.</param>
        public override void LoadFromXml(XElement state)
        {
            // The base state is read first so shared point-style settings load before the
            // icon-specific ones. The read order mirrors SaveAsXml.
            base.LoadFromXml(state);
            // If the "Icon" element is missing, Icon is set to null and nothing is drawn.
            Icon = StorageHelper.ReadStorable<GeoImage>(state, "Icon", null);
            RotationOrigin = StorageHelper.ReadStorable<ScreenCoordinateF>(state, "RotationOrigin", null);
        }

        /// <summary>
        /// Saves the state of this instance into an XML element.
        /// </summary>
        /// <returns>An XML element containing the state of this instance.</returns>
        public override XElement SaveAsXml()
        {
            // The icon fields are appended to the element built by the base class, so LoadFromXml
            // must read them back from that same element.
            var state = base.SaveAsXml();
            StorageHelper.AppendStorable(state, "Icon", Icon);
            StorageHelper.AppendStorable(state, "RotationOrigin", RotationOrigin);
            return state;
        }

        /// <summary>
        /// Gets the size of the drawing target.
        /// </summary>
        private GeoSize GetDrawingTargetSize()
        {
            // Callers must first check that icon and its NativeImage are not null, because this
            // method reads the icon without checking.
            var size = icon.GetSize();
            // A zero or negative ratio would collapse or flip the icon, so it falls back to 1 (the
            // icon's own size). For example, a 20x10 icon at ratio 1.5 draws as 30x15.
            var ratio = aspectRatio <= 0 ? 1 : aspectRatio;
            size = new GeoSize(size.Width * ratio, size.Height * ratio);
            return size;
        }
    }
}
