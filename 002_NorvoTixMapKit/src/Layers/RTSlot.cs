using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// The RTree Slot. A File is divided into fixed-size pages. Each page is able to store
    /// many rtree objects: This is our central defined data page. Any data entries like linked strings,
    /// ids etc. are appended to a page. Therefor, each page maintains a small slot directory to keep
    /// track of all entries.
    /// </summary>
    internal struct RTSlot
    {
        /// <summary>
        /// The Offset of this slot.
        /// </summary>
        public ushort Offset;

        /// <summary>
        /// The Length of this slot.
        /// </summary>
        public ushort Length;

        /// <summary>
        /// Reads the offset and length of this slot.
        /// </summary>
        /// <param name="reader">instream.</param>
        /// <returns>state.</returns>
        public bool Read(BinaryReader reader)
        {
            // Each slot takes 4 bytes on disk: offset then length, each a little-endian ushort, so
            // a page's offsets and lengths are at most 65535.
            bool result = true;
            Offset = reader.ReadUInt16();
            Length = reader.ReadUInt16();
            return result;
        }

        /// <summary>
        /// Writes the offset and length of this slot.
        /// </summary>
        /// <param name="writer">outstream.</param>
        /// <returns>state.</returns>
        public bool Write(BinaryWriter writer)
        {
            bool result = true;
            writer.Write(Offset);
            writer.Write(Length);
            return result;
        }

        /// <summary>
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            string result = string.Format(CultureInfo.InvariantCulture, "offset: {0}, length: {1}", this.Offset, this.Length);
            return result;
        }
    }
}
