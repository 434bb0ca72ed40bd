/*
 * Internal contract for CSS objects that hold a list of rule sets.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssSupportsRuleSets {
        List<CssRuleSet> RuleSets { get; }
    }
}
