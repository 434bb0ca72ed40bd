/*
 * Internal callback type that is invoked with a CSS stylesheet parse error.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal delegate void ParseErrorEventHandler(CssStylesheetParseError e);
}
