using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Compass.
    /// </summary>
    public class Compass : MapTool
    {
        /// <summary>
        /// The Rotation Property.
        /// </summary>
        public static readonly DependencyProperty RotationProperty;
        /// <summary>
        /// The Center Property.
        /// </summary>
        public static readonly DependencyProperty CenterProperty;
        /// <summary>
        /// The image source property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty;

        private Button _compassButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="Compass"/> class.
        /// </summary>
        public Compass()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Compass"/> class.
        /// </summary>
        /// <param name="map">The map control.</param>
        public Compass(MapControl map)
            : base()
        {
            DefaultStyleKey = typeof(Compass);
            Map = map;

            Width = 60;
            Height = 60;

            // Keeps the center at the middle of the 60 by 60 default size. If the size changes,
            // the center must be updated to match.
            Center = new Point(30, 30);
        }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image source of the compass.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the center of the compass.
        /// </summary>
        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        /// <summary>
        /// When the template is applied, gets the template parts from the Tempalte.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must provide a Button named CompassButton. Otherwise the cast or the
            // event subscription throws.
            _compassButton = (Button)GetTemplateChild("CompassButton");
            _compassButton.Click += new RoutedEventHandler(_compassButton_Click);
        }

        /// <summary>
        /// Connects the specified map.
        /// </summary>
        /// <param name="map">The map.</param>
        protected override void ConnectTo(MapControl map)
        {
            // Removing the handler before adding it means connecting to the same map more than
            // once does not double the handler.
            map.RotationChanged -= new EventHandler<RotationChangedEventArgs>(map_RotationChanged);
            map.RotationChanged += new EventHandler<RotationChangedEventArgs>(map_RotationChanged);

            base.ConnectTo(map);
        }

        private void map_RotationChanged(object sender, RotationChangedEventArgs e)
        {
            MapControl map = sender as MapControl;
            if (map != null)
            {
                Rotation = map.Rotation;
            }
        }

        private void _compassButton_Click(object sender, RoutedEventArgs e)
        {
            // Turns the compass toward whichever north is nearer. For example, 270 animates up to
            // 360 and 90 animates back to 0.
            int targetValue = Rotation > 180 ? 360 : 0;
            // With FillBehavior.Stop, Rotation returns to its base value when the animation ends.
            // The Completed handler therefore sets the final map rotation directly.
            DoubleAnimation animation = new DoubleAnimation(Rotation, targetValue, new Duration(TimeSpan.FromMilliseconds(500)), FillBehavior.Stop);
            animation.CurrentTimeInvalidated += (s, a) =>
            {
                // Each animation tick pushes the animated Rotation into the map, so the map turns
                // along with the compass.
                Map.Rotation = Rotation;
            };
            animation.Completed += (s, a) =>
            {
                Map.Rotation = targetValue;
            };

            this.BeginAnimation(RotationProperty, animation);
        }

        static Compass()
        {
            RotationProperty = DependencyProperty.Register(
              "Rotation",
              typeof(double),
              typeof(Compass),
              new PropertyMetadata(0.0));

            CenterProperty = DependencyProperty.Register(
              "Center",
              typeof(Point),
              typeof(Compass),
              new PropertyMetadata(new Point()));

            ImageSourceProperty =
              DependencyProperty.Register(
                  "ImageSource",
                  typeof(ImageSource),
                  typeof(Compass),
                  new PropertyMetadata(new BitmapImage(new Uri(@"pack://application:,,,/EvnoVik.Wpf;component/Images/compass.png", UriKind.RelativeOrAbsolute))));
        }

        /// <summary>
        /// Forwards a new map value to ConnectTo. A null value is passed through unchanged.
        /// </summary>
        private static void OnMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var compass = d as Compass;
            if (compass != null)
                compass.ConnectTo((MapControl)args.NewValue);
        }
    }
}
