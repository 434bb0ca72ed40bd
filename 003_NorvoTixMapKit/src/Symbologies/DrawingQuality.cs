using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Inherit is 0, so an unset quality defers to MapViewport.DrawingQuality instead of choosing
    /// speed or quality itself.
    /// </summary>
    public enum DrawingQuality : int {
        //
        // Summary:
        //     Inherits from MapViewport.DrawingQuality
        Inherit = 0,
        //
        // Summary:
        //     Higher rendering quality with lower speed .
        HighQuality = 1,
        //
        // Summary:
        //     Higher rendering speed with lower quality.
        HighSpeed = 2,
        //
        // Summary:
        //     Higher rendering quality for label and higher speed for other features.
        HighQualityForLabel = 3
    }
}
