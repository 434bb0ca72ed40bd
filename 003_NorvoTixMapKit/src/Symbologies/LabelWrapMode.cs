/*
 * Label wrapping: none at zero, automatic, or forced.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum LabelWrapMode : int {
        None = 0x0,
        AutoWrap = 0x1,
        ForceWrap = 0x2
    }
}
