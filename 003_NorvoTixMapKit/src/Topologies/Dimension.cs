/*
 * Internal topological dimensions 0 to 2, plus the negative sentinels False, True and Dontcare at
 * -1, -2 and -3.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Topologies {
    internal enum Dimension : int {
        Point = 0x0,
        Curve = 0x1,
        Surface = 0x2,
        False = -1, // 0xFFFFFFFF,
        True = -2, //0xFFFFFFFE,
        Dontcare = -3//0xFFFFFFFD
    }
}
