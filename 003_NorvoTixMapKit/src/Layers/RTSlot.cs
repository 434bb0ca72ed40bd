using System.IO;
using System.Runtime.InteropServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents the slot information of a data page
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RTSlot
    {
        /// <summary>
        /// Each slot is 4 bytes on disk: offset, then length, both little-endian 16-bit values as
        /// BinaryReader reads and writes them.
        /// </summary>
        public ushort offset;
        public ushort length;

        /// <summary>
        /// Read slot information from the slot's reader
        /// </summary>
        /// <param name="r">BinaryReader reader</param>
        /// <returns>Whether is read.</returns>
        public bool Read(BinaryReader r)
        {
            // This always reports true; a short stream fails by the reader throwing, not through
            // the return value.
            bool result = true;
            offset = r.ReadUInt16();
            length = r.ReadUInt16();
            return result;
        }

        /// <summary>
        /// Write the slot information
        /// </summary>
        /// <param name="w">BinaryWriter writer</param>
        /// <returns>Wether is written.</returns>
        public bool Write(BinaryWriter w)
        {
            bool result = true;
            w.Write(offset);
            w.Write(length);
            return result;
        }

        /// <summary>
        /// The slot's instance's string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "offset: {0}, length: {1}",
                this.offset,
                this.length);
        }
    }
}
