/*
 * MapBox image format choices; Default is zero, followed by the PNG variants and three JPEG
 * variants.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum MapBoxImageFormat : int {
        Default = 0x0,
        Png = 0x1,
        Png32 = 0x2,
        Png64 = 0x3,
        Png128 = 0x4,
        Png256 = 0x5,
        Jpg70 = 0x6,
        Jpg80 = 0x7,
        Jpg90 = 0x8
    }
}
