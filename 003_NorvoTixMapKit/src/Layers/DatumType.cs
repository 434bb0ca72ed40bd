/*
 * Internal datum kinds numbered 0 to 4, with PJD_UNKNOWN at zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal enum DatumType : int {
        PJD_UNKNOWN = 0x0,
        PJD_3PARAM = 0x1,
        PJD_7PARAM = 0x2,
        PJD_GRIDSHIFT = 0x3,
        PJD_WGS84 = 0x4
    }
}
