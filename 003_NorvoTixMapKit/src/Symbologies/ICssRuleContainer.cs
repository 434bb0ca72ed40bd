/*
 * Internal contract that exposes a list of CSS rule sets under the name Declarations.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssRuleContainer {
        List<CssRuleSet> Declarations { get; }
    }
}
