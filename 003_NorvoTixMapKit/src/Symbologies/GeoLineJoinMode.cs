/*
 * Line join styles; Miter is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    public enum GeoLineJoinMode : int {
        Miter = 0x0,
        Bevel = 0x1,
        Round = 0x2
    }
}
