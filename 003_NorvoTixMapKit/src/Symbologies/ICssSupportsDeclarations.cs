/*
 * Internal contract for CSS objects that expose a style declaration.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssSupportsDeclarations {
        CssStyleDeclaration Declarations { get; }
    }
}
