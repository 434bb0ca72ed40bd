/*
 * Internal text direction; left-to-right is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;


namespace NorvoTix.MapKit.Symbologies {
    internal enum CssDirectionMode : int {
        LeftToRight = 0x0,
        RightToLeft = 0x1
    }
}
