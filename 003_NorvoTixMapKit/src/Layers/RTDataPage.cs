/*
 * A page with a page header at offset 0, a record-set header right after it, record data after
 * that, and a slot directory growing back from the page end. All of it lives in an in-memory
 * buffer that is read and written through m_Reader and m_Writer. The constructor that takes a page
 * number loads both headers, and the other one formats a blank page. Every header write marks the
 * page dirty. The record access methods here return empty defaults, and page types that hold
 * records override them, as RTChildPage does.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTDataPage : RTPage
    {
        /// <summary>
        /// Position of the record iterator; IsEof compares it with GetRecordCount.
        /// </summary>
        protected int cursor;
        protected RTPageHeader pageHeader;
        protected RTRecordSetHeader recordSetHeader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTDataPage(RTFile rtFile, uint pageNo, RtreeIndexDataType extId)
            : base(rtFile, pageNo, extId)
        {
            ReadPageHeader();
            ReadRecordSetHeader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTDataPage(RTFile rtFile, RtreeIndexDataType extId)
            : base(rtFile, extId)
        {
            InitForEmptyPage();
        }

        public RTPageHeader PageHeader
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return pageHeader; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { pageHeader = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Flush()
        {
            // The page number is validated before the base Flush runs.
            RTValidators.CheckPageNumberIsValid(pageNumber);
            return base.Flush();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRecordCount()
        {
            // The stored count includes the record-set header as record zero, so a freshly
            // formatted page with recordCount 1 reports 0 records.
            return pageHeader.recordCount - 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReadPageHeader()
        {
            m_Reader.BaseStream.Seek(0, SeekOrigin.Begin);
            return pageHeader.Read(m_Reader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WritePageHeader()
        {
            m_Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            bool retValue = pageHeader.Write(m_Writer);
            isDirty = true;
            return retValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReadRecordSetHeader()
        {
            m_Reader.BaseStream.Seek(pageHeaderSize, SeekOrigin.Begin);
            return recordSetHeader.Read(m_Reader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WriteRecordSetHeader()
        {
            m_Writer.BaseStream.Seek(pageHeaderSize, SeekOrigin.Begin);
            bool retValue = recordSetHeader.Write(m_Writer);
            isDirty = true;
            return retValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual RTRecord GetFirstRecord()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual RTRecord GetNextRecord()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEof()
        {
            int count = GetRecordCount();
            if (count == 0) return true;
            // An empty page is also at end whatever the cursor holds; the cursor is never moved
            // here.
            if (cursor == count) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string Dump()
        {
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual RTRectangle GetMBB()
        {
            return new RTRectangle(0, 0, 0, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetFreePageNo()
        {
            // Integer division of the file length by the page size gives the number just past the
            // last whole page; for example, 24576 bytes at 8192 per page gives 3.
            long pageNumber = fileStream.Length / pageSize;
            return (uint)pageNumber;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual RTRecord GetRecord(int idx)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual bool InsertRecord(RTRecord rec)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual void RemoveRecord(int idx)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ushort GetLevel()
        {
            return recordSetHeader.level;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetLevel(ushort level)
        {
            recordSetHeader.level = level;
            // The header is written back at once so the buffer matches the field.
            WriteRecordSetHeader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetPageNo(uint pageNo)
        {
            // Both the stored header and the page's own number are updated together so they agree.
            pageHeader.pageId = pageNo;
            pageNumber = pageNo;
            WritePageHeader();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void InitForEmptyPage()
        {
            pageSize = rTreeFile.PageSize;
            // A zeroed one-page buffer replaces any earlier one. The old stream, reader and writer
            // are closed first so nothing keeps pointing at the previous buffer.
            arrayBuffer = new byte[pageSize];
            if (memoryStream != null) { memoryStream.Close(); }
            m_Reader?.Close();
            m_Writer?.Close();
            memoryStream = new MemoryStream(arrayBuffer, true);
            m_Reader = new BinaryReader(memoryStream);
            m_Writer = new BinaryWriter(memoryStream);
            int slotSizeTemp = slotSize;
            pageHeader.pageId = pageNumber;
            recordSetHeader.root = 1;
            recordSetHeader.level = 1;
            pageHeader.recordCount = 1;
            // Data starts right after the record-set header, which counts as the first record.
            pageHeader.endDataOffset = (ushort)recordSetHeaderSize;
            // Free space leaves out the page header, the record-set header and the two slots
            // written below: pageSize minus pageHeaderSize minus recordSetHeaderSize minus
            // 2*slotSize.
            pageHeader.pageFreeSpace = (ushort)(pageSize - pageHeaderSize - pageHeader.endDataOffset - slotSizeTemp * 2);
            pageHeader.placeHolder = 252645135;
            m_Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            pageHeader.Write(m_Writer);
            recordSetHeader.Write(m_Writer);
            // The last slot of the page is an empty terminator with offset 0 and length 0.
            m_Writer.BaseStream.Seek(-slotSizeTemp, SeekOrigin.End);
            RTSlot slot;
            slot.offset = 0;
            slot.length = 0;
            slot.Write(m_Writer);
            // The second-to-last slot points at the record-set header: offset 0 from the end of
            // the page header, recordSetHeaderSize bytes long.
            m_Writer.BaseStream.Seek(-slotSizeTemp * 2, SeekOrigin.End);
            slot.offset = 0;
            slot.length = (ushort)recordSetHeaderSize;
            slot.Write(m_Writer);
            isDirty = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual int GetMaxRecordCount()
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual bool UpdateEntry(RTEntry ent, int idx)
        {
            return false;
        }
    }
}
