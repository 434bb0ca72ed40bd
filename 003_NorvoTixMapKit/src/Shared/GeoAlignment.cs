/*
 * Nine anchor positions plus Default at zero. The values do not follow grid order; for example,
 * CenterRight is 4, Center is 5 and CenterLeft is 6.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Shared
{
    public enum GeoAlignment : int {
        Default = 0x0,
        UpperLeft = 0x1,
        UpperCenter = 0x2,
        UpperRight = 0x3,
        CenterRight = 0x4,
        Center = 0x5,
        CenterLeft = 0x6,
        LowerLeft = 0x7,
        LowerCenter = 0x8,
        LowerRight = 0x9
    }
}
