/*
 * Reads and writes a shapefile as a main shape file plus a matching .shx index file, both opened
 * together by Open. Reads look up a record's offset in the index and then read the shape bytes
 * from the main file. Writes always add the record bytes at the header's current file length,
 * point the index entry there and then move that length forward. The header is held in memory, and
 * bound and length changes reach disk only when Flush rewrites it in both files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    class Shapefile : IDisposable
    {
        /// <summary>
        /// Set only by Open and cleared by Close; WriteRecord checks it before any write.
        /// </summary>
        private bool isOpened;
        private string filePath;
        private ShapefileHandling shapefileHandling;
        private ShapefileIndex shapefileIndex;
        private ShapefileHeader shapefileHeader;
        /// <summary>
        /// Passed to both the main file and the index file, so they share one access mode.
        /// </summary>
        private readonly FileAccess fileAccess;

        public Shapefile(string filePath, FileAccess fileAccess)
        {
            this.fileAccess = fileAccess;
            this.filePath = filePath;
        }

        public bool IsOpened => isOpened;

        public string FilePath
        {
            get => filePath;
            set => filePath = value;
        }

        public GeoBound GetBound() => shapefileHeader.Bound;

        public int GetCount() => shapefileIndex.GetCount();

        public ShapefileType GetShapefileType() => shapefileHeader.FileType;

        /// <summary>
        /// Record ids start at 1, as GetRecords shows; an id the index doesn't know gives null
        /// rather than an exception.
        /// </summary>
        public ShapefileRecord GetRecord(int recordId)
        {
            var indexRecord = shapefileIndex.GetRecord(recordId);
            if (indexRecord == null)
                return null;

            return shapefileHandling.ReadRecord(indexRecord, shapefileHeader.FileType);
        }

        public Collection<ShapefileRecord> GetRecordsToDraw(GeoBound bound, DrawingFilter drawingFilter)
        {
            return new Collection<ShapefileRecord>(shapefileHandling.GetRecordsToDraw(shapefileIndex, bound, drawingFilter).ToList());
        }

        public Collection<ShapefileRecord> GetIntersections(GeoBound bound)
        {
            return shapefileHandling.GetIntersections(bound);
        }

        public IEnumerable<GeoBound> GetRecordBounds()
        {
            return shapefileHandling.GetRecordHeaders(shapefileIndex).Select(h => h.Bound);
        }

        /// <summary>
        /// Walks ids 1 to GetCount and skips any id for which GetRecord returns null.
        /// </summary>
        public IEnumerable<ShapefileRecord> GetRecords()
        {
            var recordCount = GetCount();
            for (var recordId = 1; recordId <= recordCount; ++recordId)
            {
                var record = GetRecord(recordId);
                if (record == null)
                    continue;

                yield return record;
            }
        }

        /// <summary>
        /// For the first record the bound is replaced outright, so a default bound from an empty
        /// header is not merged in; the Expand that follows then leaves it unchanged.
        /// </summary>
        public void AppendRecord(Geometry geometry)
        {
            if (GetCount() == 0)
            {
                shapefileHeader.Bound = geometry.GetBound();
            }

            WriteRecord(GetCount() + 1, geometry, r => shapefileIndex.AppendRecord(r));

            shapefileHeader.Bound.Expand(geometry.GetBound());
        }

        /// <summary>
        /// The shape bytes stay in the file: the 4 bytes just past the 8-byte record header, which
        /// the shapefile format uses for the shape type, are overwritten with zero, marking the
        /// record as a null shape.
        /// </summary>
        public void RemoveRecord(int recordId)
        {
            var indexRecord = shapefileIndex.GetRecord(recordId);
            if (indexRecord != null)
            {
                shapefileIndex.RemoveRecord(recordId);
                shapefileHandling.Seek(indexRecord.Offset + 8);
                shapefileHandling.WriteInt32(0, EndianByteOrder.LittleEndian);
            }
        }

        /// <summary>
        /// The new bytes are appended at the end of the file and the index entry is pointed there,
        /// so the old bytes are left in place. The bound is only ever expanded, never shrunk.
        /// </summary>
        public void EditRecord(int recordId, Geometry geometry)
        {
            WriteRecord(recordId, geometry, r => shapefileIndex.EditRecord(r));

            shapefileHeader.Bound.Expand(geometry.GetBound());
        }

        /// <summary>
        /// Call this after appending or editing, since those change only the in-memory header.
        /// </summary>
        public void Flush()
        {
            var headerBytes = shapefileHeader.GetBytes();

            shapefileHandling.Seek(0);
            shapefileHandling.WriteBytes(headerBytes, headerBytes.Length);
            // Both files share the same header bytes, as in Create; the index puts its own length in.
            shapefileIndex.WriteHeader(headerBytes);
        }

        public static void Create(string filePath,
            ShapefileType fileType)
        {
            var shapefilePath = Path.ChangeExtension(filePath, ".shp");
            var indexFilePath = Path.ChangeExtension(filePath, ".shx");
            FileStream shapefileStream = null;
            FileStream indexFileStream = null;

            try
            {
                shapefileStream = File.Create(filePath);
                indexFileStream = File.Create(indexFilePath);

                var headerBytes = new ShapefileHeader()
                {
                    FileType = fileType
                }.GetBytes();

                shapefileStream.Write(headerBytes, 0, headerBytes.Length);
                indexFileStream.Write(headerBytes, 0, headerBytes.Length);

                shapefileStream.Close();
                indexFileStream.Close();
            }
            finally
            {
                shapefileStream?.Dispose();
                indexFileStream?.Dispose();
            }
        }

        /// <summary>
        /// The index entry's length leaves out the 8-byte record header. For example, with a file
        /// length of 100 and 56 record bytes, the entry gets offset 100 and length 48, and the file
        /// length becomes 156.
        /// </summary>
        private void WriteRecord(int recordId, Geometry geometry, Action<ShapefileIndexRecord> writeIndexRecord)
        {
            ValidationHelper.CheckIsOpened(IsOpened);
            ValidationHelper.CheckParamIsNotNull(geometry, nameof(geometry));

            var record = new ShapefileRecord(recordId, shapefileHeader.FileType, geometry);
            var recordBytes = record.GetBytes();
            var indexRecord = new ShapefileIndexRecord(recordId, shapefileHeader.FileLength, recordBytes.Length - 8);

            // The index entry is written before the shape bytes, using the file length as it was
            // before the write.
            writeIndexRecord.Invoke(indexRecord);

            shapefileHandling.Seek(shapefileHeader.FileLength);
            shapefileHandling.WriteBytes(recordBytes, recordBytes.Length);

            shapefileHeader.FileLength += recordBytes.Length;
        }

        private void CheckIsSupport(ShapefileType fileType)
        {
            switch (fileType)
            {
                case ShapefileType.Point:
                case ShapefileType.MultiPoint:
                case ShapefileType.PolyLine:
                case ShapefileType.Polygon:
                    break;
                default:
                    throw new NotSupportedException($"{fileType} not support.");
            }
        }

        /// <summary>
        /// The header is read after both files are open, and an unsupported shape type throws
        /// before isOpened is set.
        /// </summary>
        public void Open()
        {
            if (!IsOpened)
            {
                shapefileHandling = new ShapefileHandling(FilePath, fileAccess);
                shapefileHandling.Open();
                shapefileIndex = new ShapefileIndex(Path.ChangeExtension(FilePath, ".shx"), fileAccess);
                shapefileIndex.Open();
                shapefileHeader = shapefileHandling.ReadHeader();
                CheckIsSupport(shapefileHeader.FileType);
                isOpened = true;
            }
        }

        /// <summary>
        /// Header changes not yet flushed are not written here.
        /// </summary>
        public void Close()
        {
            if (isOpened)
            {
                shapefileHandling?.Close();
                shapefileHandling = null;
                shapefileIndex?.Close();
                shapefileIndex = null;
                isOpened = false;
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path closes the files; with false, nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }

        #endregion
    }
}
