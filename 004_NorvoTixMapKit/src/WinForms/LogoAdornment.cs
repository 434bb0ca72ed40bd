/*
 * Overlay that renders an icon and an optional caption once into an off-screen bitmap, then copies
 * that bitmap to the screen on every paint. It is placed at the lower-right corner unless another
 * alignment is chosen. Setting Text or changing the size rebuilds the bitmap through Invalidate.
 * The other appearance properties are read only when a rebuild happens.
 */
using NorvoTix.MapKit.Controls;
using System.Runtime.CompilerServices;
using System.Drawing;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.WinForms
{
    public class LogoAdornment : Adornment
    {
        /// <summary>
        /// Owned by this instance and disposed before each replacement.
        /// </summary>
        private Bitmap cachedBitmap;
        private Brush textBrush;
        private Font textFont;
        private Image icon;
        private string text;
        private Rectangle textDestRect;
        private Rectangle iconDestRect;

        public LogoAdornment()
        {
            Icon = Properties.Resources.provider;
            IconDestRect = new Rectangle(0, 0, Icon.Width, Icon.Height);
            // The width is the icon width plus 5 pixels and the height matches the icon, so the
            // bitmap covers the icon with a 5-pixel strip to its right.
            Width = Icon.Width + 5;
            Height = Icon.Height;
            TextFont = new Font("Arial", 8f);
            TextBrush = new SolidBrush(Color.DarkGray);
        }

        public Brush TextBrush
        {
            get { return textBrush; }
            set { textBrush = value; }
        }

        public Font TextFont
        {
            get { return textFont; }
            set { textFont = value; }
        }

        public Image Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                // Rebuilds at once instead of waiting for the next paint; the rebuild is skipped
                // while either size is zero.
                Invalidate();
            }
        }

        public Rectangle TextDestRect
        {
            get { return textDestRect; }
            set { textDestRect = value; }
        }

        public Rectangle IconDestRect
        {
            get { return iconDestRect; }
            set { iconDestRect = value; }
        }

        protected override void Invalidate()
        {
            // A Bitmap cannot be created with a zero dimension, so nothing is cached until both
            // sizes are set.
            if (Width == 0 || Height == 0)
            {
                return;
            }

            if (cachedBitmap != null)
            {
                cachedBitmap.Dispose();
            }
            cachedBitmap = new Bitmap(Width, Height);
            using (Graphics graphics = Graphics.FromImage(cachedBitmap))
            {
                if (Icon != null)
                {
                    // The source rectangle is the whole icon, so the icon is scaled to fit
                    // IconDestRect if the sizes differ.
                    graphics.DrawImage(Icon, IconDestRect, new Rectangle(0, 0, Icon.Width, Icon.Height), GraphicsUnit.Pixel);
                }
                if (!string.IsNullOrEmpty(Text))
                {
                    graphics.DrawString(Text, TextFont, TextBrush, TextDestRect);
                }
            }
        }

        protected override ScreenCoordinateF GetLocation(double screenwidth, double screenHeight, GeoAlignment aligment)
        {
            // An Alignment left at the enum's default value is treated as LowerRight.
            GeoAlignment actualAlignment = aligment != default(GeoAlignment) ? aligment : GeoAlignment.LowerRight;
            return base.GetLocation(screenwidth, screenHeight, actualAlignment);
        }

        protected override void OnPaintCore(Graphics graphics, MapInfo mapInfo)
        {
            // Builds the bitmap lazily on first paint; if the size is still zero, the second check
            // skips drawing.
            if (cachedBitmap == null)
            {
                Invalidate();
            }
            if (cachedBitmap == null)
            {
                return;
            }
            RectangleF bounds = Measure(mapInfo.ScreenWidth, mapInfo.ScreenHeight);
            graphics.DrawImage(cachedBitmap, bounds);
        }
    }
}
