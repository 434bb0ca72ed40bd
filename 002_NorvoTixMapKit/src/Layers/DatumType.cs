/*
 * Datum codes zero to four; default(DatumType) is PJD_UNKNOWN, zero.
 */
namespace NorvoTix.MapKit.Layers
{
    enum DatumType
    {
        PJD_UNKNOWN = 0,
        PJD_3PARAM = 1,
        PJD_7PARAM = 2,
        PJD_GRIDSHIFT = 3,
        PJD_WGS84 = 4
    }
}
