/*
 * Internal hatch shape kinds: point, line and ellipse, with Point at zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace NorvoTix.MapKit.Symbologies
{
    [System.Reflection.Obfuscation]
    internal enum HatchShapeType : int {
        Point = 0x0,
        Line = 0x1,
        Ellipse = 0x2
    }
}
