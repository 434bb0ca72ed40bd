/*
 * Converts between DateTime ticks and OLE Automation dates, a day count held as a double whose
 * fraction is the time of day, counted from a fixed epoch and worked in whole milliseconds.
 */
using System.Runtime.CompilerServices;

namespace System
{
    internal static class DateTimeExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double TicksToOADate(long value)
        {
            if (value == 0)
                return 0.0;

            // A tick count under one day is read as a time on the epoch day itself.
            if (value < 864000000000L)
                value += 599264352000000000L;

            if (value < 31241376000000000L)
                throw new OverflowException("OADate is Invalid.");

            long num = (value - 599264352000000000L) / 10000L;

            // Before the epoch the day part is negative but the fraction still counts forward: 36
            // hours before the epoch becomes -2.5, not -1.5.
            if (num < 0L)
            {
                long num1 = num % 86400000L;
                if (num1 != 0L)
                    num -= (86400000L + num1) * 2L;
            }

            return (double)num / 86400000.0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long DoubleDateToTicks(double value)
        {
            if (value >= 2958466.0 || value <= -657435.0)
                throw new ArgumentException("OADate is Invalid.");

            long num = (long)(value * 86400000.0 + (value >= 0.0 ? 0.5 : -0.5));

            // Undoes that mirroring, so -2.5 maps back to 36 hours before the epoch.
            if (num < 0L)
                num -= num % 86400000L * 2L;

            long result = num + 59926435200000L;
            if (result < 0L || result >= 315537897600000L)
                throw new ArgumentException("OADate is Invalid.");

            return result * 10000L;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime FromOADate(double d)
        {
            return new DateTime(DoubleDateToTicks(d));
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ToOADate(this DateTime dt)
        {
            return TicksToOADate(dt.Ticks);
        }
    }
}
