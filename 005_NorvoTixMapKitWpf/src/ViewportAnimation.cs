/*
 * Animates a MapViewport property: on each tick the WPF clock calls GetCurrentValue, which eases
 * the clock's progress and then linearly interpolates center, scale and rotation from From to To.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.Wpf
{
    // This is the animation class itself.
    public class ViewportAnimation : AnimationTimeline
    {
        /// <summary>
        /// Nullable, so null can be stored to mean there is no explicit start.
        /// </summary>
        public static readonly DependencyProperty FromProperty
            = DependencyProperty.Register("From", typeof(MapViewport?), typeof(ViewportAnimation), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to a viewport centered at (0, 0) with scale 1 and rotation 0, so an animation
        /// with no To set moves there.
        /// </summary>
        public static readonly DependencyProperty ToProperty
            = DependencyProperty.Register("To", typeof(MapViewport), typeof(ViewportAnimation), new PropertyMetadata(new MapViewport(new GeoPoint(0, 0), 1.0, 0.0)));

        public ViewportAnimation()
            : base()
        {
        }

        /// <summary>
        /// Tells WPF this timeline can only animate MapViewport-typed properties.
        /// </summary>
        public override Type TargetPropertyType
        {
            get
            {
                return typeof(MapViewport);
            }
        }

        public MapViewport? To
        {
            get
            {
                return (MapViewport)GetValue(ToProperty);
            }

            set
            {
                SetValue(ToProperty, value);
            }
        }

        public MapViewport? From
        {
            get
            {
                return (MapViewport?)GetValue(FromProperty);
            }

            set
            {
                SetValue(FromProperty, value);
            }
        }

        // A dependency property, so the clones a clock is made from keep the easing.
        public static readonly DependencyProperty EasingFunctionProperty
            = DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(ViewportAnimation));

        public IEasingFunction EasingFunction
        {
            get { return (IEasingFunction)GetValue(EasingFunctionProperty); }
            set { SetValue(EasingFunctionProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            // Returns a new instance, so clones made by the freezable machinery do not
            // share this object and its state.
            return new ViewportAnimation();
        }

        /// <summary>
        /// Null progress means the clock is not active, and null is returned instead of a viewport.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            if (animationClock.CurrentProgress == null)
            {
                return null;
            }

            // Easing remaps the 0..1 progress; easings such as BackEase can go below 0 or above 1,
            // which makes the lerp overshoot either end.
            double progress = this.EasingFunction != null ? this.EasingFunction.Ease(animationClock.CurrentProgress.Value) : animationClock.CurrentProgress.Value;
            // A null From starts from the current value passed in, or the default MapViewport
            // if that is not a viewport.
            var from = this.From ?? (defaultOriginValue as MapViewport?) ?? new MapViewport();
            if (this.To != null)
            {
                var to = this.To.Value;
                var fromScale = from.WorldScale;
                var fromRotation = from.Rotation;
                var fromCenter = from.WorldCenter;
                var toScale = to.WorldScale;
                var toRotation = to.Rotation;
                var toCenter = to.WorldCenter;
                // Each part is interpolated on its own, and rotation is interpolated numerically,
                // so going from 350 to 10 passes 180 at halfway rather than 0.
                var center = new GeoPoint(Lerp(fromCenter.X, toCenter.X, progress), Lerp(fromCenter.Y, toCenter.Y, progress));
                var scale = Lerp(fromScale, toScale, progress);
                var rotation = Lerp(fromRotation, toRotation, progress);
                return new MapViewport(center, scale, rotation);
            }
            else
            {
                return default(Point);
            }
        }

        /// <summary>
        /// This is a linear blend where v = 0 gives a and v = 1 gives b; a = 2, b = 6, v = 0.25
        /// gives 4 × 0.25 + 2 = 3.
        /// </summary>
        private static double Lerp(double a, double b, double v)
        {
            return (b - a) * v + a;
        }
    }
}
