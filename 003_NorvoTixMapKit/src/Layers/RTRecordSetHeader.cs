/*
 * Fixed 8-byte header of root (4 bytes), level (2) and placeHolder (2), matching the
 * recordSetHeaderSize of 8 that RTPage sets; Read and Write use the same field order.
 */
using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTRecordSetHeader
    {
        public uint root;
        public ushort level;
        public ushort placeHolder;

        public bool Read(BinaryReader r)
        {
            bool ret = true;

            root = r.ReadUInt32();
            level = r.ReadUInt16();
            placeHolder = r.ReadUInt16();

            return ret;
        }

        public bool Write(BinaryWriter w)
        {
            bool ret = true;

            w.Write(root);
            w.Write(level);
            w.Write(placeHolder);

            return ret;
        }

        public override string ToString()
        {
            // placeHolder is left out of the text.
            string sValue = string.Format(CultureInfo.InvariantCulture,
                "root: {0} level: {1}", root, level);
            return sValue;
        }
    }
}
