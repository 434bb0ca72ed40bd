using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Animates a Matrix from the current value to To, element by element.
    /// </summary>
    public class MatrixAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty ToProperty
            = DependencyProperty.Register("To", typeof(Matrix?), typeof(MatrixAnimation), new PropertyMetadata(null));

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(Matrix);
            }
        }

        public Matrix? To
        {
            get
            {
                return (Matrix?)GetValue(ToProperty);
            }

            set
            {
                SetValue(ToProperty, value);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new MatrixAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            var from = (Matrix)defaultOriginValue;
            var to = this.To ?? (Matrix)defaultDestinationValue;
            double progress = animationClock.CurrentProgress ?? 0;
            return new Matrix(
                Lerp(from.M11, to.M11, progress), Lerp(from.M12, to.M12, progress),
                Lerp(from.M21, to.M21, progress), Lerp(from.M22, to.M22, progress),
                Lerp(from.OffsetX, to.OffsetX, progress), Lerp(from.OffsetY, to.OffsetY, progress));
        }

        private static double Lerp(double a, double b, double v)
        {
            return (b - a) * v + a;
        }
    }
}
