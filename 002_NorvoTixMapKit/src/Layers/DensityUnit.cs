/*
 * Because Unknown is zero, an unset DensityUnit value reads as Unknown.
 */
namespace NorvoTix.MapKit.Layers
{
    enum DensityUnit
    {
        Unknown = 0,
        DotsInch = 1,
        DotsCm = 2
    };
}
