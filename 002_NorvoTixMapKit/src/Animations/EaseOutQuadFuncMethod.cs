namespace NorvoTix.MapKit.Animations
{
    /// <summary>
    /// Quadratic ease flattening an ease function.
    /// </summary>
    public class EaseOutQuadFuncMethod : EaseFuncMethod
    {
        /// <summary>
        /// Gets the current value of the coordinates listed.
        /// </summary>
        /// <param name="t">current time</param>
        /// <param name="b">coordinates beginning value</param>
        /// <param name="c">changing coordinates value.</param>
        /// <param name="d">total duration</param>
        /// <returns>Returns the corresponding response value.</returns>
        public override double GetCurrent(double t, double b, double c, double d)
        {
            // Normalizes time to a fraction from 0 to 1. A d of 0 gives infinity or NaN.
            t = t / d;
            // Ease-out quad gives b + c(2t - t²). At t=0 it returns b and at t=1 it returns b+c.
            // For example, t=0.5, b=0, c=100 gives 75.
            return -c * t * (t - 2) + b;
        }
    }
}
