/*
 * Map unit kinds; Unknown is zero, so an unset value reads as Unknown.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum GeoUnit : int {
        Unknown = 0x0,
        Degree = 0x1,
        Meter = 0x2,
        Feet = 0x3
    }
}
