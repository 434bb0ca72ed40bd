/*
 * Stores R-tree leaf records in one fixed-size page. Record bytes grow forward from the page
 * header, and slots holding each record's offset and length grow backward from the page end. Read
 * finds a record through its slot, while AddElement writes the bytes and a slot and updates the
 * header. Delete removes only the slot and leaves the record bytes in place, so Write calls
 * Compact to repack the remaining records when space runs short. A shared cursor lets
 * GetRecordFirst and GetNextRecord stream records in slot order, and the header's end, space and
 * recCount fields must stay consistent with the slots.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers;

internal class RTLeafPage : RTDataPage {
    public RTLeafPage(RTFile file, uint aPageId, RtreeIndexDataType aTypeOfIndex)
        : base(file, aPageId, aTypeOfIndex)
    {
    }

    public RTLeafPage(RTFile file, RtreeIndexDataType aTypeOfIndex)
        : base(file, aTypeOfIndex) {
        InitializePage();
    }

    #region Overloaded methods
    internal virtual RTRecord CreateRecordObj() {
        RTRecord record = RTRecord.Create(_dataType);

        return record;
    }
    #endregion Overloaded methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override RTRecord Read(int index) {
        int count = GetRecordCount();
        RTRecord record = CreateRecordObj();
        // An out-of-range index gives null, and that null ends the cursor loops in GetNextRecord
        // callers.
        if (index < 0) return null;
        if (index >= count) return null;

        // Slots sit backward from the page end: index 0 reads the slot 3 slots before the end and
        // index 1 reads the slot 4 slots before it, the same places AddElement writes them.
        index++;

        RTSlot slot = default(RTSlot);
        int offset = (index + 2) * slotSize;
        _reader.BaseStream.Seek(-offset, SeekOrigin.End);
        slot.Read(_reader);

        // Slot offsets count from the start of the record area, so the page header size is added
        // back.
        int seekpos = slot.Offset + pageHeaderSize;
        _reader.BaseStream.Seek(seekpos, SeekOrigin.Begin);
        record.Read(_reader, IsFloat);

        return record;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override RTRecord GetRecordFirst() {
        // Resets the shared cursor, so a new pass has to start here before any GetNextRecord call.
        cursor = 0;
        RTRecord record = this.Read(cursor);
        cursor++;
        return record;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override RTRecord GetNextRecord() {
        RTRecord record = null;
        // Once IsEof reports the end, no read happens and null is returned.
        if (!IsEof()) {
            record = this.Read(cursor);
            cursor++;
        }
        return record;
    }

    #region Insert
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override bool Write(RTRecord record) {
        bool dataInserted = false;
        // A record costs its own bytes plus one slot entry.
        var recSize = record.Size(IsFloat) + slotSize;

        if (mHeader.space > recSize) {
            dataInserted = AddElement(record);
        } else //Necesita compactar
          {
            // Bytes left behind by Delete become usable only after compaction; if space is still
            // below recSize afterwards, nothing is written and false is returned.
            dataInserted = Compact();
            if (!dataInserted) return dataInserted;
            if (mHeader.space < recSize) return false;
            dataInserted = AddElement(record);
        }
        return dataInserted;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool Compact() {
        bool done = true;
        var count = GetRecordCount();

        //Move old records from the page into an array
        RTRecord[] oldRecords = new RTRecord[count];
        // All records are read into memory first, because reinsertion starts again at the
        // beginning of the record area and would overwrite records not yet read.
        for (int i = 0; i < count; i++) {
            oldRecords[i] = this.Read(i);
        }

        //Re-initialize the page... It becomes empty
        mHeader.recCount = 1;
        // A recCount of 1 stands for an empty page here. Space is rebuilt from scratch as page
        // size minus page header, the record-set header and two reserved slot positions.
        mHeader.end = (ushort)recordSetHeaderSize;
        mHeader.space = (ushort)(_pageSize - pageHeaderSize - mHeader.end - slotSize * 2);
        WriteHeader();

        // Re-insert old records

        for (int i = 0; i < oldRecords.Length; i++) {
            // Records go back in their old order, so indices keep their meaning while offsets
            // become contiguous.
            done = AddElement(oldRecords[i]);
            if (!done) return done;
        }

        return done;
    }

    /// <summary>
    /// The caller must already have checked that space covers the record plus its slot; the
    /// subtraction below is done on a ushort without a check.
    /// </summary>
    internal bool AddElement(RTRecord record) {
        bool dataInserted = true;
        //Escribe el registro
        _writer.BaseStream.Seek(pageHeaderSize + mHeader.end, SeekOrigin.Begin);
        RTSlot slot;

        var recSize = record.Size(IsFloat);
        slot.Length = (ushort)recSize;
        slot.Offset = mHeader.end;

        //Update information in struct
        mHeader.recCount++;

        mHeader.end += (ushort)recSize;
        mHeader.space -= (ushort)(recSize + slotSize);

        _writer.BaseStream.Seek(0, SeekOrigin.Begin);
        mHeader.Write(_writer);

        //Escribe el slot
        var seekpos = (mHeader.recCount + 1) * slotSize;
        // recCount has just been incremented, so the first record on an empty page (recCount 1
        // before, 2 after) gets its slot 3 slots before the end, where Read(0) looks.
        _writer.BaseStream.Seek(-seekpos, SeekOrigin.End);

        dataInserted = slot.Write(_writer);

        seekpos = slot.Offset + pageHeaderSize;
        _writer.BaseStream.Seek(seekpos, SeekOrigin.Begin);
        record.Write(_writer, IsFloat);

        _isDirty = true;

        return dataInserted;
    }
    #endregion Insert

    #region Delete
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override void Delete(int idx) {
        var count = GetRecordCount();

        if (idx < 0 || idx > count) {
            throw new ArgumentOutOfRangeException("idx", "Index out of range");
        }

        idx++;//Ya que slot -1 ES RECORD 0

        RTSlot oldSlot;
        oldSlot = default(RTSlot);

        RTSlot newSlot;
        newSlot = default(RTSlot);

        // Slot positions run one past the record index, as in Read. With 3 records and idx 0: idx
        // becomes 1 and the slot 4 back moves to 3 back, then the slot 5 back moves to 4 back.
        var offset0 = (idx + 2) * slotSize;
        int offset;

        //Move slots, 1 position up
        for (int i = idx; i < count; i++) {
            offset = offset0 + slotSize;
            _reader.BaseStream.Seek(-offset, SeekOrigin.End);
            oldSlot.Read(_reader);

            newSlot.Length = oldSlot.Length;
            newSlot.Offset = oldSlot.Offset;
            _writer.BaseStream.Seek(-offset0, SeekOrigin.End);
            newSlot.Write(_writer);
            offset0 = offset;
        }

        //Rewrite number of elements
        mHeader.recCount--;

        //Rewrite available space
        mHeader.space += (ushort)slotSize;
        // recCount is now one lower and space is one slot larger; the deleted record's bytes stay
        // in the record area until Compact.
        WriteHeader();
        _isDirty = true;
    }
    #endregion Delete

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override int RecordsPerPage() {
        RTRecord record = CreateRecordObj();
        // Capacity for fixed-size records, rounded down. For example, 4000 usable bytes with a
        // 36-byte record and a 4-byte slot gives 4000 / 40 = 100 records.
        int maxRecordsPerPage = (_pageSize - pageHeaderSize - recordSetHeaderSize - slotSize * 2) / (record.Size(IsFloat) + slotSize);

        return maxRecordsPerPage;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override RTRectangle CalculateMBR() {
        RTRectangle rect;
        rect = default(RTRectangle);

        var count = GetRecordCount();
        RTRecord record = CreateRecordObj();

        // An empty page returns the default rectangle; otherwise the result is the union of the
        // MBRs of all records.
        if (count > 0) {
            record = Read(0);
            rect = record.RecordMBR();
            for (int i = 1; i < count; i++) {
                record = Read(i);
                rect = rect.Union(record.RecordMBR());
            }
        }
        return rect;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string Dump() {
        string returnData = "";

        // The headers are read from the page again first, so the dump shows the stored state,
        // followed by one line per record prefixed with its index.
        ReadHeader();
        ReadRecordHeader();
        var count = GetRecordCount();
        RTRecord record = CreateRecordObj();

        returnData += mHeader.ToString();
        returnData += "\r\n";
        returnData += mRHeader.ToString();
        returnData += "\r\n";

        for (int i = 0; i < count; i++) {
            returnData += "[" + i + "]";
            record = Read(i);
            returnData += record.ToString();
            returnData += "\r\n";
        }
        return returnData;
    }
}
