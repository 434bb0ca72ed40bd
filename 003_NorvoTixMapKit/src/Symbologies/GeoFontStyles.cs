/*
 * Combinable font style flags; Normal is zero, and Bold with Italic gives 3.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    [System.Flags]
    public enum GeoFontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikethrough = 8
    }
}
