/*
 * Overlay that shows a map scale bar: a 120x25 bitmap holding a line whose pixel length matches a
 * round ground distance, with that distance written above it. The constructor builds a descending
 * list of round distances. Whenever the map's CurrentScale differs from the last one seen,
 * OnPaintCore stores the new MapInfo and calls Invalidate. Invalidate picks the largest distance
 * that fits and redraws the bitmap, which is then copied to the aligned screen position.
 */
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Controls;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.WinForms
{
    public class ScaleBarAdornment : Adornment
    {
        private Bitmap cachedBitmap;
        private MapInfo currentMapInfo;
        private Pen barInnerPen;
        private Pen barOutlinePen;
        private Font barTextFont;
        private Brush barTextBrush;
        /// <summary>
        /// Descending list of round distances in meters, built once in the constructor.
        /// </summary>
        private Collection<double> candidateDistances;

        public ScaleBarAdornment()
        {
            barInnerPen = new Pen(Color.FromArgb(255, 68, 153, 255), 3f);
            barOutlinePen = new Pen(Color.White, 5f);
            barTextFont = new Font("Arial", 8f);
            barTextBrush = new SolidBrush(Color.Black);
            Width = 120;
            Height = 25;

            candidateDistances = new Collection<double>();
            double distance = 1e+07;
            candidateDistances.Add(distance);
            // Traced sequence: 10000000, 5000000, 2500000, 1000000, 500000, and so on, down to
            // 100, 50, 25, 10. A value whose first two digits form an even number (10, 50) is
            // halved, and 25 is divided by 2.5, giving 10-5-2.5 steps in each decade. The loop
            // stops after adding 10.
            while (distance > 10d)
            {
                string leadingDigits = distance.ToString(CultureInfo.InvariantCulture).Substring(0, 2);
                if (double.Parse(leadingDigits, CultureInfo.InvariantCulture) % 2d == 0d)
                {
                    distance /= 2d;
                }
                else
                {
                    distance /= 2.5;
                }
                candidateDistances.Add(distance);
            }
        }

        public Font BarTextFont
        {
            get { return barTextFont; }
            set { barTextFont = value; }
        }

        public Brush BarTextBrush
        {
            get { return barTextBrush; }
            set { barTextBrush = value; }
        }

        public Pen BarInnerPen
        {
            get { return barInnerPen; }
            set { barInnerPen = value; }
        }

        public Pen BarOutlinePen
        {
            get { return barOutlinePen; }
            set { barOutlinePen = value; }
        }

        protected override void Invalidate()
        {
            if (ReferenceEquals(currentMapInfo, null) || Width == 0 || Height == 0)
            {
                return;
            }

            int barLength = Width;
            string barText = string.Empty;
            // The resolution is treated as meters per screen pixel, since dividing a distance by
            // it gives a pixel length.
            double resolution = GeoConversion.ConvertToResolution(currentMapInfo.CurrentScale, GeoUnit.Meter);
            foreach (double distance in candidateDistances)
            {
                double pixelLength = distance / resolution;
                // The first fit wins because the list is descending. Example: with resolution 50
                // and Width 120, 10000 (200 px) is skipped and 5000 is taken, giving a 100-pixel
                // bar labelled 5 km. If nothing fits, the bar spans the whole width with no text.
                if (pixelLength < Width)
                {
                    barLength = (int)pixelLength;
                    barText = FormatDistance(distance);
                    break;
                }
            }

            if (cachedBitmap != null)
            {
                cachedBitmap.Dispose();
            }
            cachedBitmap = new Bitmap(Width, Height);
            using (Graphics graphics = Graphics.FromImage(cachedBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                // With the default 5- and 3-pixel pens the inset is 1, so the inner line sits
                // centered on the outline line. Both lines are placed so the outline's lower edge
                // meets the bottom of the bitmap.
                float inset = (barOutlinePen.Width - barInnerPen.Width) / 2f;
                float outlineHalf = barOutlinePen.Width / 2f;
                float innerHalf = barInnerPen.Width / 2f;
                graphics.DrawLine(barOutlinePen, 0f, Height - outlineHalf, barLength, Height - outlineHalf);
                graphics.DrawLine(barInnerPen, inset, Height - innerHalf - inset, barLength - inset, Height - innerHalf - inset);
                SizeF textSize = graphics.MeasureString(barText, barTextFont);
                // The text's top is the bitmap height minus the text height and the outline pen
                // width, which places the label just above the bar.
                graphics.DrawString(barText, barTextFont, barTextBrush, new PointF(0f, Height - textSize.Height - barOutlinePen.Width));
            }
        }

        protected override void OnPaintCore(Graphics graphics, MapInfo mapInfo)
        {
            // Only a scale change triggers a rebuild; resizing the map alone reuses the bitmap and
            // just moves it through Measure.
            if (ReferenceEquals(currentMapInfo, null) || mapInfo.CurrentScale != currentMapInfo.CurrentScale)
            {
                currentMapInfo = mapInfo;
                Invalidate();
            }
            RectangleF bounds = Measure(mapInfo.ScreenWidth, mapInfo.ScreenHeight);
            graphics.DrawImage(cachedBitmap, bounds);
        }

        /// <summary>
        /// Example: 5000 prints as "5000", which is longer than three characters, so it becomes "5
        /// km."; 250 stays "250 m.".
        /// </summary>
        private string FormatDistance(double distance)
        {
            string text = distance.ToString(CultureInfo.InvariantCulture);
            if (text.Length > 3)
            {
                text = (distance / 1000d).ToString(CultureInfo.InvariantCulture);
                text += " km.";
            }
            else
            {
                text += " m.";
            }
            return text;
        }
    }
}
