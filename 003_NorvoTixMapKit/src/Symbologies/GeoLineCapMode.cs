/*
 * Line cap styles with Default at zero; the names and values match BufferCapMode.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum GeoLineCapMode  {
        Default = 0x0,
        Flat = 0x1,
        Round = 0x2,
        Triangle = 0x3,
        Square = 0x4
    }
}
