/*
 * Drawing level, with Inherit at zero followed by Bottom, Middle and Top, numbered 1 to 3
 * implicitly.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum RenderingLevel
    {
        Inherit = 0,
        Bottom,
        Middle,
        Top
    }
}
