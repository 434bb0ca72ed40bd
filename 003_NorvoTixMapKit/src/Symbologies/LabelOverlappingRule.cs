/*
 * Whether labels may overlap; NoOverlapping is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum LabelOverlappingRule : int {
        NoOverlapping = 0x0,
        AllowOverlapping = 0x1
    }
}
