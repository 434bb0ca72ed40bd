/*
 * Result of a drawing filter: include, include simplified, or exclude; Include is zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum DrawingFilterResult : int {
        Include = 0x0,
        IncludeSimplified = 0x1,
        Exclude = 0x2
    }
}
