using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Drawing progress bar.
    /// </summary>
    public class DrawingProgressBar : MapTool
    {
        /// <summary>
        /// These animations belong to each instance, so only this instance's Completed handler
        /// runs when one of its animations completes.
        /// </summary>
        private readonly DoubleAnimation _collapse = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(500)), FillBehavior.Stop);
        private readonly DoubleAnimation _visible = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(500)), FillBehavior.Stop);

        /// <summary>
        /// The AutoHide Property.
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty;
        /// <summary>
        /// The Progress Property.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty;

        private ProgressBar _progressBar;
        private TextBlock _progressText;

        private Visibility _progressTextVisibility;

        static DrawingProgressBar()
        {
            AutoHideProperty = DependencyProperty.Register(
              "AutoHide",
              typeof(bool),
              typeof(DrawingProgressBar),
              new PropertyMetadata(true));

            ProgressProperty = DependencyProperty.Register(
              "Progress",
              typeof(double),
              typeof(DrawingProgressBar),
              new PropertyMetadata(0.0));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingProgressBar" /> class.
        /// </summary>
        public DrawingProgressBar()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingProgressBar"/> class.
        /// </summary>
        /// <param name="map">The map.</param>
        public DrawingProgressBar(MapControl map)
            : base()
        {
            DefaultStyleKey = typeof(DrawingProgressBar);

            // These handlers are attached to this instance's own animations.
            _collapse.Completed += _animationCompletedHandler;
            _visible.Completed += _animationCompletedHandler;

            Map = map;

            IsHitTestVisible = false;
            Width = 80;
            Height = 15;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to auto hide the progress bar if progress reaches 100%.
        /// </summary>
        public bool AutoHide
        {
            get
            {
                return (bool)GetValue(AutoHideProperty);
            }
            set
            {
                SetValue(AutoHideProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        public double Progress
        {
            get
            {
                return (double)GetValue(ProgressProperty);
            }
            set
            {
                SetValue(ProgressProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the progress text visibility.
        /// </summary>
        public Visibility ProgressTextVisibility
        {
            get
            {
                return _progressTextVisibility;
            }
            set
            {
                _progressTextVisibility = value;
                if (_progressText != null)
                    _progressText.Visibility = _progressTextVisibility;
            }
        }

        /// <summary>
        /// Gets the progress bar.
        /// </summary>
        public ProgressBar ProgressBar
        {
            get { return _progressBar; }
        }

        /// <summary>
        /// Gets the progress text.
        /// </summary>
        public TextBlock ProgressText
        {
            get { return _progressText; }
        }

        /// <summary>
        /// When the template is applied, gets the template parts from the Tempalte.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _progressBar = (ProgressBar)GetTemplateChild("DrawingProgressBar");
            _progressText = (TextBlock)GetTemplateChild("DrawingProgressText");

            // Applies any visibility set before the template existed. The setter skips the part
            // while it is still null.
            _progressText.Visibility = _progressTextVisibility;
        }

        /// <summary>
        /// Connects the specified map.
        /// </summary>
        /// <param name="map">The map.</param>
        protected override void ConnectTo(MapControl map)
        {
            // Removing the handler before adding it keeps repeated connects to the same map from
            // raising the handler twice.
            if (map != null)
                map.DrawingProgressChanged -= new EventHandler<Symbologies.DrawingProgressChangedEventArgs>(map_DrawingProgressChanged);
            if (map != null)
                map.DrawingProgressChanged += new EventHandler<Symbologies.DrawingProgressChangedEventArgs>(map_DrawingProgressChanged);

            base.ConnectTo(map);
        }

        private void map_DrawingProgressChanged(object sender, Symbologies.DrawingProgressChangedEventArgs e)
        {
            // This is a percentage. For example, 30 drawn out of 120 gives 25. When TotalCount is
            // 0, the double division gives NaN or infinity instead of throwing.
            this.Progress = (double)e.DrawnCount / e.TotalCount * 100;

            if (this.AutoHide && _progressBar != null)
            {
                // The bar fades out only when it is fully visible and at exactly 100. A fade-in
                // starts only when it is hidden and not at 100, so a fade already under way is not
                // restarted.
                if (_progressBar.Opacity == 1 && _progressBar.Value == 100)
                {
                    _progressText.BeginAnimation(UIElement.OpacityProperty, _collapse);
                    _progressBar.BeginAnimation(UIElement.OpacityProperty, _collapse);
                }
                else if (_progressBar.Opacity == 0 && _progressBar.Value != 100)
                {
                    _progressText.BeginAnimation(UIElement.OpacityProperty, _visible);
                    _progressBar.BeginAnimation(UIElement.OpacityProperty, _visible);
                }
            }
        }

        private void _animationCompletedHandler(object sender, EventArgs e)
        {
            if (this.AutoHide)
            {
                // FillBehavior.Stop returns opacity to its base value after the fade, so the end
                // state is set here from the bar's value. At 100 the bar stays hidden; otherwise
                // it is shown.
                _progressText.Opacity = _progressBar.Value == 100 ? 0 : 1;
                _progressBar.Opacity = _progressText.Opacity;
            }
        }
    }
}
