/*
 * Google Maps image format choices; Jpeg is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum GoogleMapsImageFormat : int {
        Jpeg = 0x0,
        Gif = 0x1,
        Png8 = 0x2,
        Png32 = 0x3
    }
}
