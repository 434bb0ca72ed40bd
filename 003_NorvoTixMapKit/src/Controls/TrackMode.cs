/*
 * Names the tracking shapes: point, line or polygon, with None as the zero default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Controls {
    public enum TrackMode : int {
        None = 0x0,
        Point = 0x1,
        Line = 0x2,
        Polygon = 0x3
    }
}
