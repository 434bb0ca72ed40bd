/*
 * Page type for entries made of a record header and a rectangle, built on RTLeafPage. A page
 * created without a page number is formatted empty in its constructor. Capacity and in-place
 * updates are worked out from the slot directory at the end of the page.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTChildPage : RTLeafPage
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTChildPage(RTFile rtFile, uint pageNo, RtreeIndexDataType extId)
            : base(rtFile, pageNo, extId)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTChildPage(RTFile rtFile, RtreeIndexDataType extId)
            : base(rtFile, extId)
        {
            InitForEmptyPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override RTRecord CreateRecordObj()
        {
            return new RTEntry();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int GetMaxRecordCount()
        {
            RTEntry testRec = new RTEntry();
            // Two slots are reserved for the terminator and the record-set header, and each entry
            // then costs its own bytes plus one slot.
            return (pageSize - pageHeaderSize - recordSetHeaderSize - slotSize * 2) / (testRec.GetSize(IsFloat) + slotSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool UpdateEntry(RTEntry ent, int idx)
        {
            int unused = GetRecordCount();
            if (idx < 0 || idx > unused -1) { throw new ArgumentOutOfRangeException("idx", "Index is out of range!"); }
            // Slots are counted back from the page end: first the empty terminator, then the
            // record-set header, then the entries. So idx 0 becomes 1 and is read (1+2)*slotSize
            // bytes before the end, which is the third slot.
            idx++;
            RTSlot slot = default(RTSlot);
            int slot_read_pos = (idx + 2) * slotSize;
            m_Reader.BaseStream.Seek(-slot_read_pos, SeekOrigin.End);
            slot.Read(m_Reader);
            // Slot offsets are relative to the end of the page header.
            int pos = slot.offset + pageHeaderSize;
            m_Writer.BaseStream.Seek(pos, SeekOrigin.Begin);
            bool ret = ent.Write(m_Writer, IsFloat);
            isDirty = true;
            return ret;
        }
    }
}
