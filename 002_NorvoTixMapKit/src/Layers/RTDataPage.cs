/*
 * Base page for the R-tree file, held in an in-memory page buffer with a page header at offset 0,
 * a record-set header right after it, and slot entries written backwards from the buffer's end.
 * Loading an existing page reads both headers; creating a new page lays out an empty one. Every
 * write goes through the shared binary writer and sets the dirty flag so the page is saved on
 * flush. The record access methods here are defaults returning null, false or zero until a
 * subclass overrides them.
 */
using System;
using System.IO;
namespace NorvoTix.MapKit.Layers
{
    internal class RTDataPage : RTPage
    {
        protected int mCachedSlotCount;
        protected RTPageHeader mHeader;
        protected RTRecordSetHeader mRHeader;

        public RTDataPage(RTFile f, uint pageAddress, RtreeIndexDataType dataType)
            : base(f, pageAddress, dataType)
        {
            // The page header must be read first; the record-set header is read from the offset
            // just past it.
            ReadHeader();
            ReadRecordHeader();
        }

        public RTDataPage(RTFile f, RtreeIndexDataType dataType)
            : base(f, dataType)
        {
            this.InitializePage();
        }

        public RTPageHeader PageHeader
        {
            get { return mHeader; }
            set { mHeader = value; }
        }

        public override bool Flush()
        {
            RTValidators.AdviseNodeSize(mPageAddress);
            bool reval = base.Flush();
            return reval;
        }

        public int GetLastRect()
        {
            // A new page has a count of 1, so an empty page gives 0, and valid entry indexes run
            // below this value.
            return mHeader.mRectCount - 1;
        }

        public bool ReadHeader()
        {
            mBinaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
            return mHeader.Read(mBinaryReader);
        }

        public bool WriteHeader()
        {
            mBinaryWriter.BaseStream.Seek(0, SeekOrigin.Begin);
            bool reval = mHeader.Write(mBinaryWriter);
            mIsDirty = true;
            return reval;
        }

        public bool ReadRecordHeader()
        {
            ((Stream)mBinaryReader.BaseStream).Seek(PageHeaderSize, SeekOrigin.Begin);
            return mRHeader.Read(mBinaryReader);
        }

        public bool WriteRecordHeader()
        {
            ((Stream)mBinaryWriter.BaseStream).Seek(PageHeaderSize, SeekOrigin.Begin);
            bool reval = mRHeader.Write(mBinaryWriter);
            mIsDirty = true;
            return reval;
        }

        public virtual RTRecord GetRecordFirst()
        {
            return null;
        }

        public virtual RTRecord GetRecordLast()
        {
            return null;
        }

        public bool Root()
        {
            int numRecords = GetLastRect();
            return (numRecords == 0) || (mCachedSlotCount == numRecords);
        }

        public override string ToString()
        {
            return "";
        }

        public virtual RTRectangle CalculateMBR()
        {
            return new RTRectangle(0, 0, 0, 0);
        }

        public uint GetSlotsCount()
        {
            // Counts whole pages in the file buffer; a trailing partial page is dropped by integer
            // division.
            return (uint)(mFileBuf.Length / mPageSize);
        }

        public virtual RTRecord Read(int pos)
        {
            return null;
        }

        internal virtual bool Write(RTRecord rec)
        {
            return false;
        }

        internal virtual void Delete(int pos)
        {
        }

        internal ushort GetDim()
        {
            return mRHeader.mRecordSize;
        }

        internal void SetDim(ushort dim)
        {
            mRHeader.mRecordSize = dim;
            // The record-set header is rewritten at once, so the value reaches the page buffer and
            // the page is marked dirty.
            WriteRecordHeader();
        }

        internal void SetPageAddress(uint address)
        {
            // Header and field are set together and the header rewritten so the stored and
            // in-memory addresses agree.
            mHeader.mPageAddress = address;
            mPageAddress = address;
            WriteHeader();
        }

        internal void InitializePage()
        {
            mPageSize = mFile.PageSize;
            mPageBuf = new Byte[mPageSize];
            // The earlier stream, reader and writer wrap the old buffer, so they are disposed
            // before being replaced.
            if (mMemoryStream != null)
                ((MemoryStream)mMemoryStream).Dispose();
            if (mBinaryReader != null)
                mBinaryReader.Dispose();
            if (mBinaryWriter != null)
                mBinaryWriter.Dispose();

            mMemoryStream = new MemoryStream(mPageBuf, true);
            mBinaryReader = new BinaryReader(mMemoryStream);
            mBinaryWriter = new BinaryWriter(mMemoryStream);

            int tmp = ReservedCapacity;
            mHeader.mPageAddress = mPageAddress;
            mRHeader.mVersion = 1;
            mRHeader.mRecordSize = 1;
            mHeader.mRectCount = 1;
            mHeader.mFreeCount = (ushort)VariableLenSize;
            // Free space is what remains after the page header, variable-length area and two
            // initial slots; a 4096-byte page with a 32-byte header, 16-byte area and 4-byte slots
            // leaves 4040.
            mHeader.mFreeSpace = (ushort)(mPageSize - PageHeaderSize - mHeader.mFreeCount - tmp * 2);
            mHeader.mCheckSum = 0x0f0f0f0f;

            mBinaryWriter.BaseStream.Seek(0, SeekOrigin.Begin);
            mHeader.Write(mBinaryWriter);
            // The record-set header follows the page header directly, where ReadRecordHeader
            // expects it at PageHeaderSize.
            mRHeader.Write(mBinaryWriter);

            // The final slot of the page is empty (offset 0, size 0); the one before it describes
            // the variable-length area.
            mBinaryWriter.BaseStream.Seek(-tmp, SeekOrigin.End);
            RTSlot slot = new RTSlot();
            slot.offset = 0;
            slot.size = 0;
            slot.Write(mBinaryWriter);

            mBinaryWriter.BaseStream.Seek(-tmp * 2, SeekOrigin.End);
            slot.offset = 0;
            slot.size = (ushort)VariableLenSize;
            slot.Write(mBinaryWriter);
            mIsDirty = true;
        }

        internal virtual int RecordsPerPage()
        {
            return 0;
        }

        internal virtual bool Write(RTEntry rec, int idx)
        {
            return false;
        }
    }
}
