/*
 * R-tree entries hold points, the zero default, or rectangles.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum RtreeIndexDataType : int {
        Point = 0x0,
        Rectangle = 0x1
    }
}
