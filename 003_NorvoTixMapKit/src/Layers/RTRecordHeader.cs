/*
 * Fixed 8-byte record header serialized as keyLength, elementLength and then childNodeId, an order
 * that differs from the field declarations; GetSize hard-codes the 8 that Read and Write consume.
 */
using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTRecordHeader
    {
        public uint childNodeId;
        public ushort keyLength;
        public ushort elementLength;

        public static int GetSize()
        {
            // Two ushorts plus one uint; must change if a field is added, since record sizes are
            // summed from it.
            return 8; /*sizeof(ushort) + sizeof(ushort) + sizeof(uint);*/
        }

        public bool Read(BinaryReader r)
        {
            bool ret = true;

            keyLength = r.ReadUInt16();
            elementLength = r.ReadUInt16();
            childNodeId = r.ReadUInt32();

            return ret;
        }

        public bool Write(BinaryWriter w)
        {
            bool ret = true;

            w.Write(keyLength);
            w.Write(elementLength);
            w.Write(childNodeId);

            return ret;
        }

        public override string ToString()
        {
            string sValue = string.Format(CultureInfo.InvariantCulture, "klen: {0} elen: {1} child: {2}", keyLength, elementLength, childNodeId);
            return sValue;
        }

    }
}
