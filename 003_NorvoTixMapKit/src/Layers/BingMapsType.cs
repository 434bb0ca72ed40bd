/*
 * Bing Maps imagery kinds; Road is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum BingMapsType : int {
        Road = 0x0,
        AerialWithLabels = 0x1,
        Aerial = 0x2
    }
}
