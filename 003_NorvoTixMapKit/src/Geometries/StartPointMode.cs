/*
 * Picks the first or the last point as the start; First is zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum StartPointMode : int {
        First = 0x0,
        Last = 0x1
    }
}
