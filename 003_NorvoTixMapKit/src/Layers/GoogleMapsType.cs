/*
 * Google Maps map kinds; RoadMap is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum GoogleMapsType : int {
        RoadMap = 0x0,
        Satellite = 0x1,
        Terrain = 0x2,
        Hybrid = 0x3
    }
}
