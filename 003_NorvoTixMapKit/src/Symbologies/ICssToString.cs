/*
 * Internal formatting contract; when a call through this interface type omits indentation, it gets
 * the default of 0.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal interface ICssToString {

        string ToString(bool friendlyFormat, int indentation = 0);
    }
}
