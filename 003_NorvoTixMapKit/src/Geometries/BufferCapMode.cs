/*
 * Cap styles for the ends of a buffer; Default is zero, which is also the value of an unset field.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum BufferCapMode : int {
        Default = 0x0,
        Flat = 0x1,
        Round = 0x2,
        Triangle = 0x3,
        Square = 0x4
    }
}
