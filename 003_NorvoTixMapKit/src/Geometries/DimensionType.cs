/*
 * Geometry dimension kinds: point, linear, area or hybrid, with Unknown at zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum DimensionType : int {
        Unknown = 0x0,
        Point = 0x1,
        Linear = 0x2,
        Area = 0x3,
        Hybrid = 0x4
    }
}
