/*
 * WMTS axis order; unlike the WMS enum, XY itself is the zero value here.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum WmtsAxisOrder : int {
        XY = 0x0,
        YX = 0x1
    }
}
