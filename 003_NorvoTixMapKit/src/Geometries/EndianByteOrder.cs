/*
 * Byte order choice with BigEndian at zero, so an unset field reads as big-endian.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum EndianByteOrder : int {
        BigEndian = 0x0,
        LittleEndian = 0x1
    }
}
