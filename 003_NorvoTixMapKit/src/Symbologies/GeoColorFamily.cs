using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Default (0) keeps the original color. Each of the other three changes one component: hue,
    /// saturation or lightness.
    /// </summary>
    public enum GeoColorFamily
    {
        //
        // Summary:
        //     Use original coloy.
        Default = 0,
        //
        // Summary:
        //     Change color hue.
        Hue = 1,
        //
        // Summary:
        //     Change color saturation.
        Saturation = 2,
        //
        // Summary:
        //     Change color lightness.
        Lightness = 3
    }
}
