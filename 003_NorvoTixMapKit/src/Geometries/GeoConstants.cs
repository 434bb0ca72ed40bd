using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Holds the constants of the geometry code.
    /// </summary>
    internal static class GeoConstants
    {
        internal const double Pi = Math.PI;
    }
}
