/*
 * Draws a GeoImage as a map placement: Measure reports the image's size so the base class can
 * anchor and offset it, DrawCore stretches the native image over the computed screen rectangle,
 * and disposal releases the image after the base class's resources.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Drawing;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 装饰物
    /// </summary>
    public class Marker : Placement
    {
        private GeoImage image;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Marker()
        {
        }
        /// <summary>
        /// 图标
        /// </summary>
        public GeoImage Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// 测量尺寸
        /// </summary>
        protected override GeoSize Measure()
        {
            // The image size drives the drawing bound, so Image must be assigned before the marker
            // is drawn or its bound is requested.
            return image.GetSize();
        }

        /// <summary>
        /// 绘制图标
        /// </summary>
        protected override void DrawCore(Graphics g, ScreenBoundF screenBoundF)
        {
            g.DrawImage((Image)image.NativeImage, new RectangleF(screenBoundF.MinX, screenBoundF.MinY, screenBoundF.Width, screenBoundF.Height));
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                image.Dispose();
            }
        }

    }
}
