/*
 * Spatial relationship tests for queries, from Containing at zero to Within at six.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum SpatialQueryMode : int {
        Containing = 0x0,
        Crossing = 0x1,
        Disjointed = 0x2,
        Intersecting = 0x3,
        Overlapping = 0x4,
        Touching = 0x5,
        Within = 0x6
    }
}
