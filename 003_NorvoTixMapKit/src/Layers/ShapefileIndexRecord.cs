/*
 * Describes one .shx entry: where a shape record starts in the .shp file and how long its content
 * is, both kept in bytes. GetBytes turns the pair into the 8-byte big-endian entry that
 * ShapefileIndex writes at headerLength + (Id - 1) * 8; Id itself is never serialized and only
 * fixes that position.
 */
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    class ShapefileIndexRecord
    {
        private int id;
        private int offset;
        private int contentLength;

        /// <summary>
        /// All values are zero; a zero content length is what ShapefileIndex.GetRecord reads as a
        /// removed entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileIndexRecord() :
            this(0, 0, 0)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileIndexRecord(int id, int offset, int contentLength)
        {
            this.Id = id;
            this.Offset = offset;
            this.ContentLength = contentLength;
        }

        /// <summary>
        ///   Gets or sets Id of the record
        /// </summary>
        public int Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        ///   Gets or sets offset of features in .shp file
        /// </summary>
        public int Offset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.offset;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.offset = value;
            }
        }
        
        /// <summary>
        ///   Gets or sets content length of this record
        /// </summary>
        public int ContentLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.contentLength;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.contentLength = value;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetBytes()
        {
            // The expandable stream grows to exactly the eight bytes written.
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                // Both values are halved to 16-bit words, which GetRecord doubles again on read:
                // Offset 100 and ContentLength 28 become 50 and 14, and an odd byte count loses
                // its remainder.
                binaryWriter.Write(Offset / 2, EndianByteOrder.BigEndian);
                binaryWriter.Write(ContentLength / 2, EndianByteOrder.BigEndian);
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
