/*
 * Whether a break value itself is included, the zero default, or excluded.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum BreakValueInclusion : int {
        IncludeValue = 0x0,
        ExcludeValue = 0x1
    }
}
