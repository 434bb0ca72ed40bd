/*
 * MapBox style names. Default and Streets share the value zero, so they compare equal, and turning
 * zero into text or parsing it may give either name.
 */
using System

;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers
{
    public enum MapBoxStyle : int {
        Default = 0x0,
        Streets = 0x0,
        Light = 0x1,
        Dark = 0x2,
        Satellite = 0x3,
        StreetsSatellite = 0x4,
        Wheatpaste = 0x5,
        StreetsBasic = 0x6,
        Comic = 0x7,
        Outdoors = 0x8,
        RunBikeHide = 0x9,
        Pencil = 0xA,
        Pirates = 0xB,
        Emerald = 0xC,
        HighContrast = 0xD
    }
}
