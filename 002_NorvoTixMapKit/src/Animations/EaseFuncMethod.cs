namespace NorvoTix.MapKit.Animations
{
    /// <summary>
    /// An abstraction of an ease function.
    /// </summary>
    public abstract class EaseFuncMethod
    {
        /// <summary>
        /// Gets the current value of the coordinates listed.
        /// </summary>
        /// <param name="t">current time</param>
        /// <param name="b">coordinates beginning value</param>
        /// <param name="c">changing coordinates value.</param>
        /// <param name="d">total duration</param>
        /// <returns>Returns the corresponding response value.</returns>
        public abstract double GetCurrent(double t, double b, double c, double d);
    }
}
