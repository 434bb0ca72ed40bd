using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Holds the longitude and latitude limits and the angle constants of the measurements.
    /// </summary>
    internal static class MathEx
    {
        internal const double MinLatitudeValue = -90;
        internal const double MaxLatitudeValue = 90;
        internal const double MinLongitudeValue = -180;
        internal const double MaxLongitudeValue = 180;
        internal const double PI = Math.PI;
        internal const double PIo2 = Math.PI / 2;
    }
}
