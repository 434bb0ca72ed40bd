/*
 * Small geometry helpers that put rectangle edges in order and turn an RTRectangle into a
 * GeoBound.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    internal static class RTHelpFunc
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool NormalizeToArea_D(ref double left, ref double bottom, ref double right, ref double top)
        {
            // Each axis is swapped on its own; for example, left 5, bottom 0, right 1, top 2
            // becomes left 1, right 5 and returns true, while a box already in order returns
            // false.
            bool isNormalized = false;
            if (left > right)
            {
                Swap(ref left, ref right);
                isNormalized = true;
            }
            if (bottom > top)
            {
                Swap(ref bottom, ref top);
                isNormalized = true;
            }
            return isNormalized;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Swap(ref double a, ref double b)
        {
            double temp = a;
            a = b;
            b = temp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static GeoBound ToBound(this RTRectangle rect)
        {
            // Passes the left-bottom corner's X and Y, then the right-top corner's X and Y.
            return new GeoBound(rect.leftBottomPoint.X, rect.leftBottomPoint.Y, rect.rightTopPoint.X, rect.rightTopPoint.Y);
        }
    }
}
