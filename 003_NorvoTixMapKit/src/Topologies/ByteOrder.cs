using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Topologies {

    /// <summary>
    /// Backed by byte, so a value fits in one byte. 0 and 1 match the numbers in EndianByteOrder.
    /// </summary>
    internal enum ByteOrder : byte {
        /// <summary>
        /// Most significant bit is first
        /// </summary>
        BigEndian = 0,

        /// <summary>
        /// Most significant bit is last
        /// </summary>
        LittleEndian = 1
    }
}
