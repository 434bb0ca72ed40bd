/*
 * Internal contract for CSS objects that have a settable base selector.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssSupportsSelector {
        CssBaseSelector Selector { get; set; }
    }
}
