/*
 * Reads and writes 32-bit integers in a chosen byte order by reversing BitConverter's bytes when
 * big-endian is asked for; the shapefile classes use it for the big-endian fields of their headers
 * and index entries.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    static class BinaryReaderWirterExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ReadInt32(this BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            // If fewer than four bytes remain, the short array makes BitConverter.ToInt32 throw.
            var bytes = binaryReader.ReadBytes(4);
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(this BinaryWriter binaryWriter, int value, EndianByteOrder byteOrder)
        {
            var bytes = BitConverter.GetBytes(value);
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                Array.Reverse(bytes);
            }
            binaryWriter.Write(bytes);
        }
    }
}
