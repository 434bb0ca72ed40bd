/*
 * Defines a style that strokes linear geometries with a single GeoPen, which is its only state.
 * The constructors all lead into the one that stores the pen, building a solid brush and pen from
 * a colour and thickness where needed. DrawCore passes each linear feature's geometry to the
 * renderer with the style's offsets and level. GetThumbnail draws a sample horizontal stroke, and
 * the XML methods save and load the pen under the name Pen.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Utilities;

    public class LineStyle : Style
    {
        private GeoPen pen;

        public LineStyle(GeoPen pen)
        {
            this.pen = pen;
        }

        /// <summary>
        /// A black pen one pixel wide.
        /// </summary>
        public LineStyle()
            : this(new GeoPen())
        {
        }

        public LineStyle(GeoBrush brush, int thickness)
            : this(new GeoPen(brush, thickness))
        {
        }

        /// <summary>
        /// A solid pen of the given color, one pixel wide.
        /// </summary>
        public LineStyle(GeoColor color)
            : this(color, 1)
        {
        }

        public LineStyle(GeoColor color, int thickness)
            : this(new GeoSolidBrush(color), thickness)
        {
        }

        /// <summary>
        /// The chained constructor has already created the pen, so the caps can be set on it here.
        /// </summary>
        public LineStyle(GeoColor color, int thickness, GeoLineCapMode startCap, GeoLineCapMode endCap)
            : this(color, thickness)
        {
            this.pen.StartCap = startCap;
            this.pen.EndCap = endCap;
        }

        public override DimensionType DimensionType
        {
            get { return DimensionType.Linear; }
        }

        /// <summary>
        /// A style with no pen, or with a pen that reports itself empty, counts as empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                if (this.pen == null)
                {
                    return true;
                }

                return pen.IsEmpty;
            }
        }

        public GeoPen Pen
        {
            get { return this.pen; }
            set { this.pen = value; }
        }

        public static LineStyle GetRandom()
        {
            return LineStyle.GetRandom(255);
        }

        public static LineStyle GetRandom(byte alpha)
        {
            return new LineStyle(GeoColor.GetRandom(alpha)) { Name = "LineStyle-Random" };
        }

        /// <summary>
        /// Draws a horizontal stroke across the middle of the image. It runs from the smaller of a
        /// quarter of the width and 5 pixels to the larger of three quarters of the width and the
        /// width minus 5. For width 40 it runs from 5 to 35; for width 16 it runs from 4 to 12.
        /// </summary>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            float space = 5;
            float y = (float)(size.Height / 2.0);
            GeoImage image = new GeoImage(size.Width, size.Height);
            Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
            renderer.DrawingQuality = DrawingQuality.HighQuality;
            renderer.DrawLine(
                new[]
                    {
                        new ScreenCoordinateF(Math.Min((float)size.Width / 4f, space), y),
                        new ScreenCoordinateF(Math.Max((float)size.Width / 4f * 3, (float)size.Width - space), y)
                    },
                this.pen,
                0f,
                0f);
            renderer.Close();

            return image;
        }

        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            foreach (Feature feature in features)
            {
                // Features whose geometry is not a GeoLinearBase are skipped, so points and other
                // non-linear shapes produce nothing.
                if (feature.Geometry is GeoLinearBase)
                {
                    renderer.DrawLine(feature.Geometry, this.pen, this.OffsetX, this.OffsetY, this.Level);
                }
            }
        }

        /// <summary>
        /// Null is passed as the fallback for the pen; if the result is null, IsEmpty reports true.
        /// </summary>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.pen = StorageHelper.ReadStorable<GeoPen>(state, "Pen", null);
        }
        
        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();
            StorageHelper.AppendStorable(element, "Pen", this.pen);
            return element;
        }
    }
}
