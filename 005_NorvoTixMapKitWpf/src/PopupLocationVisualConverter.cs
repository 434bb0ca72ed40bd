/*
 * Draws the popup's outline into a PopupVisual for a multi-binding: a box with 3-unit rounded
 * corners and a downward arrow under the bottom edge, filled with the background and stroked with
 * the border brush. The arrow tip sits at x = 3 + arrowLocation, the same x that Popup.GetAnchor
 * returns for LowerLeft alignment.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
    internal class PopupLocationVisualConverter : IMultiValueConverter
    {
        /// <summary>
        /// Values must arrive in binding order (width, height, arrow offset, background, border
        /// thickness, border brush), and each is unboxed with a direct cast, so a missing or
        /// differently typed value throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = (double)values[0];
            double height = (double)values[1];
            double arrowLocation = (double)values[2];
            Brush background = (Brush)values[3];
            Thickness borderThickness = (Thickness)values[4];
            Brush borderBrush = (Brush)values[5];
            // One pen width stands in for all four sides: Thickness(2,0,2,0) gives (2+0+2+0)/4 =
            // 1.
            double borderMeanThickness = (borderThickness.Left + borderThickness.Right + borderThickness.Top + borderThickness.Bottom) / 4.0;
            PopupVisual popupVisual = new PopupVisual();
            using (DrawingContext dc = popupVisual.RenderOpen())
            {
                // A transparent rectangle covers the box plus the 10-unit arrow height, so the
                // visual's bounds include the arrow.
                dc.DrawGeometry(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, height + 10)));
                var points = new PathGeometry();
                var figuer = new PathFigure() { StartPoint = new Point(0, 3), IsClosed = true };
                points.Figures.Add(figuer);
                figuer.Segments.Add(new ArcSegment(new Point(3, 0), new Size(3, 3), 0, false, SweepDirection.Clockwise, true));
                figuer.Segments.Add(new LineSegment(new Point(width - 3, 0), true));
                figuer.Segments.Add(new ArcSegment(new Point(width, 3), new Size(3, 3), 0, false, SweepDirection.Clockwise, true));
                figuer.Segments.Add(new LineSegment(new Point(width, height - 3), true));
                figuer.Segments.Add(new ArcSegment(new Point(width - 3, height), new Size(3, 3), 0, false, SweepDirection.Clockwise, true));
                // The arrow has a 20-wide base centered on 3 + arrowLocation and a tip 10 below
                // it; with offset 20 it runs from x 33 to the tip at (23, height+10) and on to x
                // 13.
                figuer.Segments.Add(new LineSegment(new Point(3 + arrowLocation + 10, height), true));
                figuer.Segments.Add(new LineSegment(new Point(3 + arrowLocation, height + 10), true));
                figuer.Segments.Add(new LineSegment(new Point(3 + arrowLocation - 10, height), true));
                figuer.Segments.Add(new LineSegment(new Point(3, height), true));
                figuer.Segments.Add(new ArcSegment(new Point(0, height - 3), new Size(3, 3), 0, false, SweepDirection.Clockwise, true));
                dc.DrawGeometry(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, width, 10)));
                // The fill is drawn first so the stroke drawn next stays on top of it.
                dc.DrawGeometry(background, null, points);
                dc.DrawGeometry(null, new Pen(borderBrush, borderMeanThickness), points);
                dc.Close();
            }

            return popupVisual;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion works one way only.
            throw new NotSupportedException();
        }
    }
}
