/*
 * Internal contract for CSS objects that expose a media type list.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssSupportsMedia {
        CssMediaTypeList Media { get; }
    }
}
