/*
 * Line simplification methods; TopologyPreserving is the zero default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum SimplificationType : int {
        TopologyPreserving = 0x0,
        DouglasPeucker = 0x1,
        VisvalingamWhyatt = 0x2
    }
}
