using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Reads and builds the binary exponent of IEEE-754 doubles, which sets the size of the
    /// quadtree's power-of-two cells.
    /// </summary>
    internal static class DoubleBits
    {
        private const int ExponentBias = 1023;

        /// <summary>
        /// The unbiased exponent; for example 1.0 gives 0, 6.0 gives 2 and 0.3 gives -2.
        /// </summary>
        public static int GetExponent(double value)
        {
            long bits = BitConverter.DoubleToInt64Bits(value);
            return (int)((bits >> 52) & 0x7FF) - ExponentBias;
        }

        /// <summary>
        /// Exactly 2 to the given power, for the normal range -1022 to 1023.
        /// </summary>
        public static double PowerOf2(int exponent)
        {
            if (exponent < 1 - ExponentBias || exponent > ExponentBias)
            {
                throw new ArgumentOutOfRangeException(nameof(exponent), exponent, "Exponent is outside the range of a normal double.");
            }

            return BitConverter.Int64BitsToDouble((long)(exponent + ExponentBias) << 52);
        }
    }
}
