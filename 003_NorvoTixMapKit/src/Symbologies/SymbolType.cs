/*
 * Point symbol shapes, from Circle at zero to Star at seven.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum SymbolType : int {
        Circle = 0x0,
        Cross = 0x1,
        Square = 0x2,
        Triangle = 0x3,
        Diamond = 0x4,
        Hexagon = 0x5,
        Pentagon = 0x6,
        Star = 0x7
    }
}
