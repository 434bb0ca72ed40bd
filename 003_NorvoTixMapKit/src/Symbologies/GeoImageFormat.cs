/*
 * Image format choice; PNG is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum GeoImageFormat
    {
        Png = 0x0,
        Jpeg = 0x1
    }
}
