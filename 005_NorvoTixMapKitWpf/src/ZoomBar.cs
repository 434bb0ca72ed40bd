using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Registers the current scale as a dependency property. Its default of NaN means no scale yet,
    /// and UpdateThumbPosition does nothing while it stays NaN. Changing this, MaxScale or MinScale
    /// runs OnScalePropertyChanged.
    /// </summary>
    public class ZoomBar : MapTool
    {
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register
        (
            "Scale",
            typeof(double),
            typeof(ZoomBar),
            new PropertyMetadata(double.NaN, OnScalePropertyChanged)
        );

        public static readonly DependencyProperty MaxScaleProperty = DependencyProperty.Register
        (
            "MaxScale",
            typeof(double),
            typeof(ZoomBar),
            new PropertyMetadata(double.MaxValue, OnScalePropertyChanged)
        );

        public static readonly DependencyProperty MinScaleProperty = DependencyProperty.Register
        (
            "MinScale",
            typeof(double),
            typeof(ZoomBar),
            new PropertyMetadata(1.0, OnScalePropertyChanged)
        );

        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate. They stay null until a template is
        /// applied.
        /// </summary>
        private Border slipperBlock;
        private Button zoomInButton;
        private Button zoomOutButton;
        private Grid slipperGrid;
        /// <summary>
        /// Last pointer position relative to slipperGrid. Each MouseMove measures its offset from
        /// this point and then replaces it, so the thumb moves by small steps rather than by total
        /// distance from the press.
        /// </summary>
        private Point mousePos;

        public event DependencyPropertyChangedEventHandler ScaleChanged;

        public ZoomBar()
            : this(null)
        {
        }

        public ZoomBar(MapControl map)
        {
            Map = map;
            // Makes WPF use the ZoomBar style, whose template should provide the named parts read
            // in OnApplyTemplate.
            DefaultStyleKey = typeof(ZoomBar);
            Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// 获取或设置当前比例尺
        /// </summary>
        public double Scale
        {
            get
            {
                return (double)GetValue(ScaleProperty);
            }

            set
            {
                SetValue(ScaleProperty, value);
            }
        }

        /// <summary>
        /// 获取或设置最大比例尺
        /// </summary>
        public double MaxScale
        {
            get
            {
                return (double)GetValue(MaxScaleProperty);
            }

            set
            {
                SetValue(MaxScaleProperty, value);
            }
        }

        /// <summary>
        /// 获取或设置最小比例尺
        /// </summary>
        public double MinScale
        {
            get
            {
                return (double)GetValue(MinScaleProperty);
            }

            set
            {
                SetValue(MinScaleProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            slipperBlock = GetTemplateChild("SlipperBlock") as Border;
            zoomInButton = GetTemplateChild("ZoomInButton") as Button;
            zoomOutButton = GetTemplateChild("ZoomOutButton") as Button;
            slipperGrid = GetTemplateChild("SlipperBlockContainer") as Grid;
            zoomInButton.Click += zoomInButton_Click;
            zoomOutButton.Click += zoomOutButton_Click;

            // Removing the handlers before adding them keeps a repeated template application on
            // the same Border from subscribing each handler twice.
            slipperBlock.MouseDown -= slipperblock_MouseDown;
            slipperBlock.MouseMove -= slipperblock_MouseMove;
            slipperBlock.MouseUp -= slipperblock_MouseUp;

            slipperBlock.MouseDown  += slipperblock_MouseDown;
            slipperBlock.MouseMove += slipperblock_MouseMove;
            slipperBlock.MouseUp += slipperblock_MouseUp;


        }

        protected override void ConnectTo(MapControl map)
        {
           if(map!=null)
            {
                // Remove-then-add keeps a map that is connected twice from raising the handler
                // twice per bound change. Copying MinScale and MaxScale also runs
                // OnScalePropertyChanged, so the thumb moves to the new range.
                map.CurrentBoundChanged -= map_CurrentBoundChanged;
                map.CurrentBoundChanged += map_CurrentBoundChanged;
                MinScale = map.MinScale;
                MaxScale = map.MaxScale;
            }
           base.ConnectTo(map);
        }
        //加大级别
        void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (Map != null)
            {
                // Presets are sorted largest first. The first one not above the truncated current
                // scale is the current level, and the entry before it is the next larger preset.
                // If no preset qualifies, IndexOf gives -1 (unless 0 is a preset) and nothing
                // happens; index 0 is already the largest.
                var scales = Map.Scales.GetScales().OrderByDescending(s=>s).ToArray();               
                var currentindex = Array.IndexOf(scales, scales.FirstOrDefault(i => (int)i <= (int)Scale));
                if(currentindex>0)
                    Map.ZoomToScaleByOrigin(scales[currentindex-1], true);
            }
        }
        //减少级别
        void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            if (Map != null)
            {              
                // Sorted largest first, like in zoomOutButton_Click, so the search below moves
                // toward smaller presets.
                var scales = Map.Scales.GetScales().OrderByDescending(s=>s).ToArray();
                // This finds the first preset strictly below the current scale, which is the next
                // smaller preset. The last preset can be chosen as well.
                var currentindex = Array.IndexOf(scales, scales.FirstOrDefault(i => (int)i < (int)Scale));           
                if(currentindex >= 0 && currentindex<scales.Length)
                    Map.ZoomToScaleByOrigin(scales[currentindex], true);
            }
        }
        //调整滑块滑动到合理的位置
        private void UpdateThumbPosition()
        {
            // Needs a real scale and both template parts, so it is safe to call before the
            // template is applied.
            if (double.IsNaN(Scale) || slipperBlock == null || slipperGrid == null)
            {
                return;
            }

            // Position is linear in log2 of the scale. With MinScale 1, MaxScale 1024 and Scale
            // 32, temp is 10 and ty is 1 - 5/10 = 0.5. A track with ActualHeight 208 gives y = 200
            // * 0.5 = 100. MinScale sits at the top and MaxScale at the bottom.
            double temp = Math.Log(MaxScale / MinScale, 2);
            double ty = 1 - (Math.Log(MaxScale / Scale, 2) / temp);
            double y = (slipperGrid.ActualHeight - 8) * ty;
            slipperBlock.Margin = new Thickness(0, y, 0, 0);
        }

        private void slipperblock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            slipperBlock.ReleaseMouseCapture();
        }

        private void slipperblock_MouseMove(object sender, MouseEventArgs e)
        {
            if (slipperBlock.IsMouseCaptured)
            {
                var curpos = e.GetPosition(slipperGrid);
                double offset = curpos.Y - mousePos.Y;
                mousePos = curpos;
                var y = slipperBlock.Margin.Top + offset;

                // A move past either end of the usable track (height minus 8) is dropped. mousePos
                // has already advanced, so that part of the drag is lost.
                if (y < 0 || y > slipperGrid.ActualHeight - 8)
                {
                    return;
                }
  
                var ty = y / (slipperGrid.ActualHeight - 8);              
                var temp = Math.Log(MaxScale / MinScale, 2);          
                // Inverts UpdateThumbPosition. In the earlier example, y 100 gives ty 0.5 and
                // scale 1024 / 2^5 = 32.
                var scale = MaxScale/ Math.Pow(2,((1 - ty) * temp));
                if (Scale != scale)
                {
                    // Captures the old value before the assignment. Setting Scale runs
                    // OnScalePropertyChanged, which moves the thumb to match and zooms the map.
                    // ScaleChanged is raised only for drags, not for map bound changes.
                    var eventArgs = new DependencyPropertyChangedEventArgs(ScaleProperty, Scale, scale);
                    Scale = scale;

                    if (ScaleChanged != null)
                    {
                        ScaleChanged(this, eventArgs);
                    }
                }
            }
        }

        private void slipperblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps MouseMove and MouseUp coming to the thumb even after the
            // pointer leaves it during a drag.
            slipperBlock.CaptureMouse();
            mousePos = e.GetPosition(slipperGrid);
        }

        private void map_CurrentBoundChanged(object sender, BoundChangedEventArgs e)
        {
            MapControl map = sender as MapControl;
            if (map != null)
            {
                // Copying the viewport scale moves the thumb. Through OnScalePropertyChanged it
                // also calls ZoomToScaleByOrigin with that scale when it lies strictly inside the
                // range.
                Scale = map.Viewport.WorldScale;
            }
        }

        private static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomBar bar = d as ZoomBar;
            if (bar != null)
            {
                bar.UpdateThumbPosition();

                // The map is zoomed only for scales strictly between the limits, so a value equal
                // to MinScale or MaxScale moves the thumb but does not zoom.
                if ((bar.MinScale < bar.Scale) && (bar.Scale < bar.MaxScale))
                {
                    bar.Map?.ZoomToScaleByOrigin(bar.Scale);
                }

            }
        }
    }
}
