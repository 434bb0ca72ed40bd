/*
 * Holds the fields of a shapefile's 100-byte main header and serializes them into exactly that
 * many bytes. The file code and length are written big-endian through the extension, while
 * version, shape type and bound go through BinaryWriter's default little-endian writes. FileLength
 * is kept in bytes and halved to 16-bit words on output.
 */
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    class ShapefileHeader
    {
        private GeoBound bound;

        private int fileCode;

        private int fileLength;

        private int version;

        private ShapefileType fileType;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileHeader()
        {
            // Defaults describe a header-only file: a length of 100 bytes, a null shape type and
            // an empty bound.
            FileCode = 9994;
            Version = 1000;
            FileLength = 100;
            FileType = ShapefileType.NullShape;
            Bound = new GeoBound();
        }
        
        public GeoBound Bound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.bound;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bound = value;
            }
        }

        public int FileCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.fileCode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.fileCode = value;
            }
        }

        public int FileLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.fileLength;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.fileLength = value;
            }
        }

        public int Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.version;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.version = value;
            }
        }

        public ShapefileType FileType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.fileType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.fileType = value;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetBytes()
        {
            // The fixed 100-byte buffer cannot grow, so ToArray always returns 100 bytes, and any
            // byte not written, such as 4 to 23, stays zero.
            var memoryStream = new MemoryStream(new byte[100]);
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                binaryWriter.Write(FileCode, EndianByteOrder.BigEndian);

                memoryStream.Seek(24, SeekOrigin.Begin);
                // Bytes become 16-bit words here: the default 100 gives 50, and an odd length
                // drops its last byte.
                binaryWriter.Write(FileLength / 2, EndianByteOrder.BigEndian);
                // Version and type use the plain BinaryWriter overload, so they land little-endian
                // at offsets 28 and 32.
                binaryWriter.Write(Version);
                binaryWriter.Write((int)FileType);

                // The bound follows the shape type at offset 36, in MinX, MinY, MaxX, MaxY order.
                binaryWriter.Write(Bound.MinX);
                binaryWriter.Write(Bound.MinY);
                binaryWriter.Write(Bound.MaxX);
                binaryWriter.Write(Bound.MaxY);

                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }
    }
}
