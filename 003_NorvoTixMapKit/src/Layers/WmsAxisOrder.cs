/*
 * WMS axis order, with Unknown at zero ahead of XY and YX.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum WmsAxisOrder : int {
        Unknown = 0x0,
        XY = 0x1,
        YX = 0x2
    }
}
