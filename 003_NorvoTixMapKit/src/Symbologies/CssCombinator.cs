/*
 * Internal CSS selector combinator kinds, with Child at zero, plus a Namespace kind that has no
 * symbol.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    internal enum CssCombinator : int {
        Child = 0x0, // >
        Descendent = 0x1, // whitespace
        AdjacentSibling = 0x2, // +
        Sibling = 0x3, // ~
        Namespace = 0x4
    }
}
