/*
 * Stamen map styles; Toner is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum StamenMapType : int {
        Toner = 0x0,
        Terrain = 0x1,
        Watercolor = 0x2
    }
}
