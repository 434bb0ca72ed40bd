/*
 * Draws a map scale bar whose length and label follow the map's zoom. Connecting a map subscribes
 * to its bound changes, and each change copies the viewport's world scale into Scale. The Scale
 * callback then picks the largest round distance from a fixed list that fits under MaxWidth
 * pixels, and sets BarWidth and DistanceText for the template to show. The distance list is built
 * once in the constructor and is not changed afterwards.
 */
namespace NorvoTix.MapKit.Wpf
{
    using Geometries;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;
    using Utilities;

    public class ScaleBar : MapTool
    {
        /// <summary>
        /// Round distances in metres, largest first; ConstructBar takes the first one that fits, so
        /// this order decides which distance is shown.
        /// </summary>
        private Collection<double> scaleBucket;
        public static readonly DependencyProperty TextHorizontalAlignmentProperty = DependencyProperty.Register("TextHorizontalAlignment", typeof(HorizontalAlignment), typeof(ScaleBar), new PropertyMetadata(HorizontalAlignment.Left));
        /// <summary>
        /// Starts at double.MaxValue so the first real scale from the map differs and fires the
        /// callback; a bound change that leaves the scale equal does not rebuild the bar.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(ScaleBar), new PropertyMetadata(double.MaxValue, new PropertyChangedCallback(ScaleBar.ScaleChangedCallback)));
        public static readonly DependencyProperty BarFillBrushProperty = DependencyProperty.Register("BarFillBrush", typeof(Brush), typeof(ScaleBar), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0x44, 0x99, 0xff))));
        public static readonly DependencyProperty BarHeightProperty = DependencyProperty.Register("BarHeight", typeof(double), typeof(ScaleBar), new PropertyMetadata(5.0));
        public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register("BarWidth", typeof(double), typeof(ScaleBar), new PropertyMetadata(0.0));
        /// <summary>
        /// The text stays at this default until ConstructBar first finds a fitting distance with a
        /// map connected.
        /// </summary>
        public static readonly DependencyProperty DistanceTextProperty = DependencyProperty.Register("DistanceText", typeof(string), typeof(ScaleBar), new PropertyMetadata("NaN"));

        public ScaleBar() : this(null)
        {
        }

        public ScaleBar(MapControl map)
        {
            base.DefaultStyleKey = typeof(ScaleBar);
            base.Map = map;
            base.FontSize = 10.0;
            // Also the pixel limit for the bar in ConstructBar, so changing MaxWidth changes which
            // distance is chosen.
            base.MaxWidth = 100.0;
            // The bar takes no mouse input, so clicks pass to whatever lies beneath it.
            base.IsHitTestVisible = false;
            base.BorderThickness = new Thickness(1.0);
            base.BorderBrush = new SolidColorBrush(Colors.White);
            this.scaleBucket = new Collection<double>();
            // Builds a descending list of round distances in metres: 10000000, 5000000, 2000000,
            // 1000000, 500000 and so on down to 10. Values whose first two digits are "50" are
            // divided by 2.5, and the others are halved, so 5000000 (leading "50") becomes 2000000
            // and 1000000 (leading "10") becomes 500000.
            double item = 1.0E7;
            this.scaleBucket.Add(item);
            while (item > 10.0)
            {
                if (double.Parse(item.ToString(CultureInfo.InvariantCulture).Substring(0, 2), CultureInfo.InvariantCulture) != 50.0)
                {
                    item /= 2.0;
                }
                else
                {
                    item /= 2.5;
                }
                this.scaleBucket.Add(item);
            }
        }

        protected override void ConnectTo(MapControl map)
        {
            if (map != null)
            {
                // Removing before adding keeps a single subscription if the same map is connected
                // again.
                map.CurrentBoundChanged -= new EventHandler<BoundChangedEventArgs>(this.OnCurrentBoundChanged);
            }
            if (map != null)
            {
                map.CurrentBoundChanged += new EventHandler<BoundChangedEventArgs>(this.OnCurrentBoundChanged);
            }
            base.ConnectTo(map);
        }

        public HorizontalAlignment TextHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)base.GetValue(TextHorizontalAlignmentProperty);
            }
            set
            {
                base.SetValue(TextHorizontalAlignmentProperty, value);
            }
        }

        public double Scale
        {
            get
            {
                return (double)base.GetValue(ScaleProperty);
            }
            set
            {
                base.SetValue(ScaleProperty, value);
            }
        }

        public string DistanceText
        {
            get
            {
                return (string)base.GetValue(DistanceTextProperty);
            }
            set
            {
                base.SetValue(DistanceTextProperty, value);
            }
        }

        public Brush BarFillBrush
        {
            get
            {
                return (Brush)base.GetValue(BarFillBrushProperty);
            }
            set
            {
                base.SetValue(BarFillBrushProperty, value);
            }
        }

        public double BarHeight
        {
            get
            {
                return (double)base.GetValue(BarHeightProperty);
            }
            set
            {
                base.SetValue(BarHeightProperty, value);
            }
        }

        public double BarWidth
        {
            get
            {
                return (double)base.GetValue(BarWidthProperty);
            }
            set
            {
                base.SetValue(BarWidthProperty, value);
            }
        }

        private void ConstructBar(double scale)
        {
            if (base.Map != null)
            {
                // The resolution is metres per pixel, whatever the map unit, so distance in metres
                // divided by resolution gives the bar length in pixels.
                double num = GeoConversion.ConvertToResolution(scale, GeoUnit.Meter);
                foreach (double num2 in this.scaleBucket)
                {
                    // Worked example: at 25 metres per pixel, 5000 m gives 200 px and is skipped,
                    // while 2000 m gives 80 px, so BarWidth becomes 80 and the text becomes "2
                    // km.". If even 10 m needs 100 px or more (a resolution of 0.1 m per pixel or
                    // finer), nothing fits and the previous width and text remain.
                    double num3 = num2 / num;
                    if (num3 < base.MaxWidth)
                    {
                        // The cast truncates, so 83.9 px becomes 83.
                        this.BarWidth = (int)num3;
                        this.DistanceText = this.UnitTextSwitch(num2);
                        break;
                    }
                }
            }
        }

        private void OnCurrentBoundChanged(object sender, BoundChangedEventArgs e)
        {
            MapControl map = sender as MapControl;
            if (map != null)
            {
                // The event's new bound is not used; only the scale matters, and setting it
                // triggers ScaleChangedCallback only when it differs.
                this.Scale = map.Viewport.WorldScale;
            }
        }

        /// <summary>
        /// Formats a distance in metres. Values with four or more digits lose their last three and
        /// read as kilometres, so 2000 gives "2 km." and 500000 gives "500 km.", while 500 stays
        /// "500 m.". Every list value is a whole number, so the string holds no decimal point.
        /// </summary>
        private string UnitTextSwitch(double newBarWidth)
        {
            string str = newBarWidth.ToString(CultureInfo.InvariantCulture);
            if (str.Length > 3)
            {
                str = str.Remove(str.Length - 3);
                return (str + " km.");
            }
            return (str + " m.");
        }

        private static void ScaleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScaleBar bar = d as ScaleBar;
            if (bar != null)
            {
                bar.ConstructBar((double)e.NewValue);
            }
        }
    }
}
