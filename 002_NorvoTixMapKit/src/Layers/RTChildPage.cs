/*
 * Page of RTEntry records that adds a capacity calculation and in-place overwriting of an existing
 * entry through its slot.
 */
using System;
using System.IO;
namespace NorvoTix.MapKit.Layers
{
    internal class RTChildPage : RTLeafPage
    {
        public RTChildPage(RTFile f, uint pageAddress, RtreeIndexDataType dataType)
            : base(f, pageAddress, dataType)
        {
        }

        public RTChildPage(RTFile f, RtreeIndexDataType dataType): base(f, dataType)
        {
            this.InitializePage();
        }

        internal override RTRecord CreateRecord()
        {
            RTRecord record = new RTEntry();
            return record;
        }

        internal override int RecordsPerPage()
        {
            RTEntry record = new RTEntry();
            int recordSize = record.GetRecordSize(this.IsFloat);
            // Each entry costs its record bytes plus one slot once the header, variable-length
            // area and two initial slots are set aside; a 4096-byte page, 32-byte header, 16-byte
            // area, 4-byte slots and 40-byte records give (4096-32-16-8)/44 = 91.
            int reval = (mPageSize - PageHeaderSize - VariableLenSize - ReservedCapacity * 2) / (recordSize + ReservedCapacity);
            return reval;
        }

        internal override bool Write(RTEntry rect, int idx)
        {
            int numRecords = this.GetLastRect();

            if (idx < 0 || idx >= numRecords)
            {
                throw new ArgumentOutOfRangeException("idx", "Index is out of range!");
            }

            // Slots run backwards from the page end and the two nearest the end are the page's
            // initial slots, so entry 0 becomes 1 and its slot begins three slot widths before the
            // end.
            idx++;

            RTSlot slot = default(RTSlot);
            int position = (idx + 2) * ReservedCapacity;
            ((Stream)mBinaryReader.BaseStream).Seek(-position, SeekOrigin.End);
            slot.Read(mBinaryReader);

            int pos = slot.offset + PageHeaderSize;
            ((Stream)mBinaryWriter.BaseStream).Seek(pos, SeekOrigin.Begin);
            bool reval = rect.Write(mBinaryWriter, IsFloat);
            mIsDirty = true;
            return reval;
        }
    }
}
