using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// The dBASE III header of a .dbf file: the record count and the field descriptors. Columns
    /// can be added only while the header is unlocked; reading or writing it locks it.
    /// </summary>
    internal class DbfHeader
    {
        private const int FileHeaderLength = 32;
        private const int ColumnDescriptorLength = 32;
        private const byte DescriptorTerminator = 0x0D;

        private readonly Encoding encoding;
        private readonly List<DbfColumn> columns;
        private int recordCount;
        private bool isLocked;

        internal DbfHeader(Encoding encoding)
        {
            this.encoding = encoding;
            columns = new List<DbfColumn>();
        }

        public int ColumnCount
        {
            get { return columns.Count; }
        }

        public DbfColumn this[int index]
        {
            get { return columns[index]; }
        }

        /// <summary>
        /// Returns null when no column has this name.
        /// </summary>
        public DbfColumn this[string name]
        {
            get
            {
                int index = IndexOf(name);
                return index < 0 ? null : columns[index];
            }
        }

        internal Encoding Encoding
        {
            get { return encoding; }
        }

        internal int RecordCount
        {
            get { return recordCount; }
            set { recordCount = value; }
        }

        /// <summary>
        /// One byte for the delete flag plus the width of every field.
        /// </summary>
        internal int RecordLength
        {
            get
            {
                int length = 1;
                foreach (DbfColumn column in columns)
                {
                    length += column.MaxLength;
                }

                return length;
            }
        }

        internal int HeaderLength
        {
            get { return FileHeaderLength + columns.Count * ColumnDescriptorLength + 1; }
        }

        public void AddColumn(DbfColumn column)
        {
            if (isLocked)
            {
                throw new InvalidOperationException("The dbf header is locked; unlock it before adding columns.");
            }

            // Each field starts where the previous one ends, after the delete flag.
            column.DataAddress = RecordLength;
            columns.Add(column);
        }

        public void Unlock()
        {
            isLocked = false;
        }

        internal int IndexOf(string name)
        {
            return columns.FindIndex(c => c.Name == name);
        }

        internal void Read(BinaryReader reader)
        {
            columns.Clear();
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            byte[] fileHeader = reader.ReadBytes(FileHeaderLength);
            recordCount = BitConverter.ToInt32(fileHeader, 4);
            int headerLength = BitConverter.ToInt16(fileHeader, 8);

            // The descriptors run up to the 0x0D terminator; the stored data address is not
            // trusted, since writers differ, so each field's offset is counted here.
            int dataAddress = 1;
            for (int i = 0; i < (headerLength - FileHeaderLength - 1) / ColumnDescriptorLength; i++)
            {
                byte[] descriptor = reader.ReadBytes(ColumnDescriptorLength);
                if (descriptor[0] == DescriptorTerminator)
                {
                    break;
                }

                int nameLength = Array.IndexOf(descriptor, (byte)0, 0, 11);
                string name = encoding.GetString(descriptor, 0, nameLength < 0 ? 11 : nameLength);
                int length = descriptor[16];
                columns.Add(new DbfColumn(name, GetColumnType((char)descriptor[11]), length, descriptor[17], dataAddress));
                dataAddress += length;
            }

            isLocked = true;
        }

        internal void Write(BinaryWriter writer)
        {
            DateTime today = DateTime.Today;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write((byte)0x03);
            writer.Write((byte)(today.Year - 1900));
            writer.Write((byte)today.Month);
            writer.Write((byte)today.Day);
            writer.Write(recordCount);
            writer.Write((short)HeaderLength);
            writer.Write((short)RecordLength);
            writer.Write(new byte[20]);

            foreach (DbfColumn column in columns)
            {
                byte[] name = new byte[11];
                byte[] nameBytes = encoding.GetBytes(column.Name);
                Array.Copy(nameBytes, name, Math.Min(nameBytes.Length, name.Length));
                writer.Write(name);
                writer.Write((byte)GetTypeCode(column.DbfDataType));
                writer.Write(column.DataAddress);
                writer.Write((byte)column.MaxLength);
                writer.Write((byte)column.DecimalLength);
                writer.Write(new byte[14]);
            }

            writer.Write(DescriptorTerminator);
            isLocked = true;
        }

        private static DbfColumnType GetColumnType(char typeCode)
        {
            switch (typeCode)
            {
                case 'N':
                    return DbfColumnType.Number;
                case 'L':
                    return DbfColumnType.Boolean;
                case 'D':
                    return DbfColumnType.Date;
                case 'M':
                    return DbfColumnType.Memo;
                case 'B':
                    return DbfColumnType.Binary;
                case 'I':
                    return DbfColumnType.Integer;
                case 'F':
                    return DbfColumnType.Float;
                default:
                    return DbfColumnType.Character;
            }
        }

        private static char GetTypeCode(DbfColumnType columnType)
        {
            switch (columnType)
            {
                case DbfColumnType.Number:
                    return 'N';
                case DbfColumnType.Boolean:
                    return 'L';
                case DbfColumnType.Date:
                    return 'D';
                case DbfColumnType.Memo:
                    return 'M';
                case DbfColumnType.Binary:
                    return 'B';
                case DbfColumnType.Integer:
                    return 'I';
                case DbfColumnType.Float:
                    return 'F';
                default:
                    return 'C';
            }
        }
    }
}
