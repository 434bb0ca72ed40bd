using System;
using System.IO;
using System.Text;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Reads and writes a dBASE III (.dbf) file: the header with its field descriptors, then
    /// fixed-width records, each led by a delete flag, and the 0x1A end-of-file mark. Field values
    /// are text in the file's encoding.
    /// </summary>
    internal class DbfFile
    {
        private const byte EndOfFile = 0x1A;
        private const byte DeletedFlag = (byte)'*';
        private const byte ValidFlag = (byte)' ';

        private readonly Encoding encoding;
        private FileStream fileStream;
        private BinaryReader reader;
        private BinaryWriter writer;
        private DbfHeader header;
        private string fileName;
        private int readIndex;
        private bool isHeaderWritten;

        public DbfFile(Encoding encoding)
        {
            // A source that was given no encoding reads and writes in the platform default.
            this.encoding = encoding ?? PlatformSharedHelper.DefaultEncoding;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public DbfHeader Header
        {
            get { return header; }
        }

        public void Open(string path, FileMode mode)
        {
            Open(path, mode, FileAccess.ReadWrite, FileShare.None);
        }

        public void Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            fileName = path;
            fileStream = new FileStream(path, mode, access, share);
            reader = new BinaryReader(fileStream);
            writer = fileStream.CanWrite ? new BinaryWriter(fileStream) : null;
            header = new DbfHeader(encoding);
            readIndex = -1;

            // An empty file gets its header on the first write or on Close.
            isHeaderWritten = fileStream.Length > 0;
            if (isHeaderWritten)
            {
                header.Read(reader);
            }
        }

        public void WriteHeader()
        {
            header.Write(writer);
            fileStream.Seek(GetRecordPosition(header.RecordCount), SeekOrigin.Begin);
            writer.Write(EndOfFile);
            writer.Flush();
            isHeaderWritten = true;
        }

        /// <summary>
        /// Returns null when the index is outside the file's records; deleted records are returned
        /// with IsDeleted set.
        /// </summary>
        public DbfRecord Read(int index)
        {
            if (index < 0 || index >= header.RecordCount)
            {
                return null;
            }

            readIndex = index;
            fileStream.Seek(GetRecordPosition(index), SeekOrigin.Begin);
            byte[] bytes = reader.ReadBytes(header.RecordLength);
            string[] values = new string[header.ColumnCount];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = encoding.GetString(bytes, header[i].DataAddress, header[i].MaxLength);
            }

            return new DbfRecord(header, values, index, bytes[0] == DeletedFlag);
        }

        public DbfRecord ReadNext()
        {
            return Read(readIndex + 1);
        }

        /// <summary>
        /// Overwrites the record at its RecordIndex, or appends it when that index is past the
        /// last record; rows skipped on the way are written blank, so each record keeps its index.
        /// </summary>
        public void Write(DbfRecord record)
        {
            if (!isHeaderWritten)
            {
                WriteHeader();
            }

            if (record.RecordIndex < 0)
            {
                record.RecordIndex = header.RecordCount;
            }

            byte[] bytes = new byte[header.RecordLength];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = ValidFlag;
            }

            fileStream.Seek(GetRecordPosition(header.RecordCount), SeekOrigin.Begin);
            for (int i = header.RecordCount; i < record.RecordIndex; i++)
            {
                writer.Write(bytes);
            }

            if (record.IsDeleted)
            {
                bytes[0] = DeletedFlag;
            }

            for (int i = 0; i < header.ColumnCount; i++)
            {
                DbfColumn column = header[i];
                byte[] value = encoding.GetBytes(record[i] ?? string.Empty);
                int length = Math.Min(value.Length, column.MaxLength);
                // Numbers are right-aligned in their field, everything else left-aligned.
                bool isNumber = column.DbfDataType == DbfColumnType.Number || column.DbfDataType == DbfColumnType.Float || column.DbfDataType == DbfColumnType.Integer;
                Array.Copy(value, 0, bytes, column.DataAddress + (isNumber ? column.MaxLength - length : 0), length);
            }

            fileStream.Seek(GetRecordPosition(record.RecordIndex), SeekOrigin.Begin);
            writer.Write(bytes);
            if (record.RecordIndex >= header.RecordCount)
            {
                header.RecordCount = record.RecordIndex + 1;
                WriteHeader();
            }

            writer.Flush();
        }

        /// <summary>
        /// Marks the record deleted; it keeps its place, so later indexes do not move.
        /// </summary>
        public void RemoveRecord(int index)
        {
            if (index < 0 || index >= header.RecordCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "No dbf record has this index.");
            }

            fileStream.Seek(GetRecordPosition(index), SeekOrigin.Begin);
            writer.Write(DeletedFlag);
            writer.Flush();
        }

        public void Close()
        {
            if (!isHeaderWritten && writer != null)
            {
                WriteHeader();
            }

            fileStream.Close();
            fileStream = null;
            reader = null;
            writer = null;
        }

        private long GetRecordPosition(int index)
        {
            return header.HeaderLength + (long)index * header.RecordLength;
        }
    }
}
