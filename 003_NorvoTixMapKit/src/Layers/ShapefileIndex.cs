using System;
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Reads and writes the fixed 8-byte entries after the 100-byte index header. Each entry holds
    /// a big-endian offset and content length in 16-bit words. Reads go through a 512-byte
    /// in-memory cache, which holds 64 entries.
    /// </summary>
    class ShapefileIndex
    {
        /// <summary>
        ///   Size of cache, bytes
        /// </summary>
        static readonly int cacheLength;

        /// <summary>
        ///   Length of one record (bytes)
        /// </summary>
        static readonly int recordLength;

        /// <summary>
        ///   Head Length, bytes
        /// </summary>
        static readonly int headerLength;

        /// <summary>
        ///   Record Count Cache
        /// </summary>
        private int recordCountCache;

        /// <summary>
        ///   Shape Index File Path
        /// </summary>
        private string filePath;
        
        /// <summary>
        ///   File access mode
        /// </summary>
        private FileAccess fileAccess;

        /// <summary>
        ///   Shapefile SHX file handling
        /// </summary>
        private ShapefileHandling indexFileHandling;

        /// <summary>
        ///   Cache reader for index file
        /// </summary>
        private BinaryReader indexCacheReader;

        /// <summary>
        ///   Start position of cache
        /// </summary>
        private long indexCacheStartPosition;
        
        /// <summary>
        ///   Indicates the file has opened or not
        /// </summary>
        private bool isOpened;

        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="filePath">Shape Index File Path</param>
        /// <param name="fileAccess">File access mode</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileIndex(string filePath, FileAccess fileAccess)
        {
            this.fileAccess = fileAccess;
            this.filePath = filePath;
        }

        public bool IsOpened
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isOpened;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.isOpened = value;
            }
        }

        /// <summary>
        ///   Get number of entries
        /// </summary>
        /// <returns>Number of entries</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCount()
        {
            // Zero means "not yet computed", so an index that really has no entries is measured
            // again on each call. With a 180-byte file, (180 - 100) / 8 gives 10 entries.
            if (recordCountCache == 0)
            {
                recordCountCache = (this.indexFileHandling.Length() - headerLength) / recordLength;
            }

            return recordCountCache;
        }

        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.filePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.filePath = value;
            }
        }

        /// <summary>
        ///   Get record
        /// </summary>
        /// <param name="id">id, indexed form 1</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileIndexRecord GetRecord(int id)
        {
            ShapefileIndexRecord record = null;

            // Ids outside 1..GetCount() return null instead of throwing.
            if (0 < id && id <= GetCount())
            {
                //      Calculate offset, the record content is
                //      Offset(4Byte) + Content Length(4Byte)
                long offsetOfShapeRecordInSHPFile = (id - 1) * recordLength + headerLength;

                //      if the record is not in the index cache
                if (indexCacheReader == null ||
                    offsetOfShapeRecordInSHPFile <= indexCacheStartPosition ||
                    offsetOfShapeRecordInSHPFile >= indexCacheStartPosition + cacheLength) //  if the cache don't contain the target offset, reload
                {
                    CreateIndexCache(id);
                }

                // The cache stream starts at indexCacheStartPosition, so the file offset is made
                // relative to it.
                indexCacheReader.BaseStream.Seek(offsetOfShapeRecordInSHPFile - indexCacheStartPosition, SeekOrigin.Begin);
                // Stored values are word counts and are doubled back to bytes, e.g. 50 becomes
                // byte offset 100.
                var offset = indexCacheReader.ReadInt32(EndianByteOrder.BigEndian) * 2;
                var contentLength = indexCacheReader.ReadInt32(EndianByteOrder.BigEndian) * 2;

                // A zero content length marks a removed entry (see RemoveRecord), so null is
                // returned for it.
                if (contentLength > 0)
                {
                    record = new ShapefileIndexRecord(id, offset, contentLength);
                }
            }

            return record;
        }

        /// <summary>
        ///   Append record
        /// </summary>
        /// <param name="record">Shape Index record</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AppendRecord(ShapefileIndexRecord record)
        {
            // The id is assigned here, overwriting any id the caller set, so the entry is written
            // just past the last counted one.
            record.Id = this.GetCount() + 1;
            this.recordCountCache += 1;
            this.WriteRecord(record);
        }

        /// <summary>
        ///   Edit record
        /// </summary>
        /// <param name="record">Shape Index record</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EditRecord(ShapefileIndexRecord record)
        {
            // Editing only succeeds for an id that currently resolves; removed or out-of-range ids
            // throw.
            if (GetRecord(record.Id) != null)
            {
                WriteRecord(record);
            }
            else
            {
                throw new IOException("The edit record not exists.");
            }
        }

        /// <summary>
        ///   Delete record
        /// </summary>
        /// <param name="id">Feature Id, indexed from 1</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveRecord(int id)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);

            var offsetOfShapeRecordInSHPFile = (id - 1) * recordLength + headerLength;

            // Skips the 4-byte offset and zeroes only the content length, which marks the entry as
            // deleted while the file keeps its size. The cache may hold the old entry, so it is
            // dropped.
            this.indexFileHandling.Seek(offsetOfShapeRecordInSHPFile + 4);
            this.indexFileHandling.WriteInt32(0, EndianByteOrder.BigEndian);
            this.ClearIndexCache();
        }

        /// <summary>
        ///   Write header to file
        /// </summary>
        /// <param name="headerBytes">Header bytes</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteHeader(byte[] headerBytes)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);

            indexFileHandling.Seek(0);
            indexFileHandling.WriteBytes(headerBytes, headerBytes.Length);
            // The length field holds this file's own length in 16-bit words, not the .shp file's.
            indexFileHandling.Seek(24);
            indexFileHandling.WriteInt32(indexFileHandling.Length() / 2, EndianByteOrder.BigEndian);

            // Resetting both caches forces the count and entries to be read from disk again after
            // the header changes.
            this.recordCountCache = 0;
            this.ClearIndexCache();
        }

        /// <summary>
        ///   Write record data into .shx file
        /// </summary>
        /// <param name="record">Record to write</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteRecord(ShapefileIndexRecord record)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);

            var offsetOfShapeRecordInSHPFile = headerLength + (record.Id - 1) * recordLength;
            indexFileHandling.Seek(offsetOfShapeRecordInSHPFile);
            // Exactly recordLength bytes are written, matching the 8 bytes produced by the
            // record's GetBytes. The cache may hold the old entry or end before the new one, so it
            // is dropped.
            indexFileHandling.WriteBytes(record.GetBytes(), recordLength);
            this.ClearIndexCache();
        }

        /// <summary>
        ///   Clear cache
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearIndexCache()
        {
            if (indexCacheReader != null)
            {
                // Disposes the underlying MemoryStream as well as the reader, then nulls it so
                // GetRecord sees an empty cache.
                indexCacheReader.BaseStream.Dispose();
                indexCacheReader.Dispose();
                indexCacheReader = null;
            }
        }

        /// <summary>
        ///   Put the records starting at recordIndex into cache
        /// </summary>
        /// <param name="recordIndex">Record position, index from 1</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateIndexCache(int recordIndex)
        {
            this.ClearIndexCache();

            // The cache is aligned to the requested entry, so that entry is the first cached byte.
            indexCacheStartPosition = (recordIndex - 1) * recordLength + headerLength;

            this.indexFileHandling.Seek(indexCacheStartPosition);
            // Near the end of the file fewer than cacheLength bytes may come back; every write
            // drops the cache, so no counted entry lies past them.
            var memoryStream = new MemoryStream(this.indexFileHandling.ReadBytes(cacheLength));
            indexCacheReader = new BinaryReader(memoryStream);
        }

        /// <summary>
        ///   Open
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            // Open is idempotent; a second call keeps the existing handle.
            if (!this.isOpened)
            {
                this.indexFileHandling = new ShapefileHandling(this.filePath, this.fileAccess);
                this.indexFileHandling.Open();
                this.isOpened = true;
            }
        }

        /// <summary>
        ///   Close
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (this.isOpened)
            {
                this.CloseCore();
                this.isOpened = false;
            }
        }

        /// <summary>
        ///   Close file resource
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void CloseCore()
        {
            // Null-conditional because CloseCore is virtual and may run without a handle.
            this.indexFileHandling?.Close();
            this.indexFileHandling = null;
        }

        /// <summary>
        ///   Disposes
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///   Disposes
        /// </summary>
        /// <param name="disposing">If it called by Dispose(true)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ShapefileIndex()
        {
            // The header length and entry size here must agree with ShapefileHeader (100 bytes)
            // and ShapefileIndexRecord.GetBytes (8 bytes).
            cacheLength = 512;
            recordLength = 8;
            headerLength = 100;
        }
    }
}
