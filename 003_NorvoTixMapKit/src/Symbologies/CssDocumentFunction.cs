/*
 * Internal kinds of CSS document function: url, url prefix, domain and regexp.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    internal enum CssDocumentFunction : int {
        Url = 0x0,
        UrlPrefix = 0x1,
        Domain = 0x2,
        RegExp = 0x3
    }
}
