namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// One row of a .dbf file: a text value per column of its header and the delete flag. A
    /// record whose RecordIndex is below 0 goes after the last row when written.
    /// </summary>
    internal class DbfRecord
    {
        private readonly DbfHeader header;
        private readonly string[] values;
        private int recordIndex;
        private bool isDeleted;

        public DbfRecord(DbfHeader header)
            : this(header, new string[header.ColumnCount], -1, false)
        {
        }

        internal DbfRecord(DbfHeader header, string[] values, int recordIndex, bool isDeleted)
        {
            this.header = header;
            this.values = values;
            this.recordIndex = recordIndex;
            this.isDeleted = isDeleted;
        }

        public DbfHeader Header
        {
            get { return header; }
        }

        public int RecordIndex
        {
            get { return recordIndex; }
            set { recordIndex = value; }
        }

        public bool IsDeleted
        {
            get { return isDeleted; }
        }

        public int ColumnCount
        {
            get { return values.Length; }
        }

        /// <summary>
        /// Values read from a file keep the field's padding; a value never set reads as null.
        /// </summary>
        public string this[int index]
        {
            get { return values[index]; }
        }

        public string this[string columnName]
        {
            get { return values[header.IndexOf(columnName)]; }
            set
            {
                int index = header.IndexOf(columnName);
                // A value wider than its field would spill into the next one.
                if (value != null && header.Encoding.GetByteCount(value) > header[index].MaxLength)
                {
                    throw new DbfDataTruncateException(string.Format("The value of {0} is longer than {1} bytes.", columnName, header[index].MaxLength));
                }

                values[index] = value;
            }
        }

        public bool ContainsColumn(string columnName)
        {
            return header.IndexOf(columnName) >= 0;
        }
    }
}
