namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Linq;

    /// <summary>
    /// Size editor.
    /// </summary>
    internal class IntervalSize
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="IntervalSize"/> class from being created.
        /// </summary>
        private IntervalSize()
        {
        }

        /// <summary>
        /// Value of whether is insignificance double.
        /// </summary>
        /// <param name="min">Min value.</param>
        /// <param name="max">Max value.</param>
        /// <returns>Result.</returns>
        public static bool IsZeroWidth(double min, double max)
        {
            double width = max - min;
            // Checking this first also avoids dividing 0 by 0 when both ends are zero.
            if (width == 0.0)
            {
                return true;
            }

            // Dividing the width by the larger magnitude makes the test relative, so the same
            // width counts as zero near large coordinates but not near small ones.
            double maxAbs = Math.Max(Math.Abs(min), Math.Abs(max));
            double scaledInterval = width / maxAbs;
            int level = DoubleBits.GetExponent(scaledInterval);
            return level <= -50;
        }
    }
}
