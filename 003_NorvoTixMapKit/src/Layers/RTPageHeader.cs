/*
 * Fixed 16-byte page header read from and written to a page buffer at the reader's or writer's
 * current position. The serialized order is pageId, pageFreeSpace, endDataOffset, recordCount,
 * vacantRecordCount and then placeHolder, which differs from the field declaration order, so Read
 * and Write must be changed together.
 */
using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTPageHeader
    {
        public uint pageId;
        public uint placeHolder; //for alignment
        public ushort pageFreeSpace;
        public ushort endDataOffset;
        public ushort recordCount;
        public ushort vacantRecordCount;

        public void Init()
        {
            pageId = 0;
            pageFreeSpace = 0;
            endDataOffset = 0;
            recordCount = 0;
            vacantRecordCount = 0;
            placeHolder = 252645135;//0x0F0F0F0F; IndexIntializerValue
        }

        public bool Read(BinaryReader r)
        {
            // Every field is overwritten below, so Init only matters if a read throws partway.
            Init();
            bool ret = true;

            pageId = r.ReadUInt32();
            pageFreeSpace = r.ReadUInt16();
            endDataOffset = r.ReadUInt16();
            recordCount = r.ReadUInt16();
            vacantRecordCount = r.ReadUInt16();
            placeHolder = r.ReadUInt32(); //read 4 byte align place holder

            return ret;
        }

        public bool Write(BinaryWriter w)
        {
            bool ret = true;

            w.Write(pageId);
            w.Write(pageFreeSpace);
            w.Write(endDataOffset);
            w.Write(recordCount);
            w.Write(vacantRecordCount);
            w.Write(placeHolder);

            return ret;
        }

        public override string ToString()
        {
            // recordCount - 1 is computed as int, so a header with zero records prints -1.
            string sValue = string.Format(CultureInfo.InvariantCulture, "pId: {0} space: {1} end {2} RecordCount: {3} vacant: {4} fill1: {5}", pageId, pageFreeSpace, endDataOffset, recordCount - 1, vacantRecordCount, placeHolder);

            return sValue;
        }
    }
}
