namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Unified Column
    /// </summary>
    public class UnifiedColumn
    {
        /// <summary>
        /// Describes one column by name, data type and maximum length.
        /// </summary>
        private UnifiedColumnType columnType;
        private string columnName;
        private int maxLength;
        #region Constructors
        /// <summary>
        ///  Construct a new instance of the UnifiedColumn with unity column name, column type and max length.
        /// </summary>
        /// <param name="columnName">Describes the column name.</param>
        /// <param name="columnType">Decribes the column data type.</param>
        /// <param name="maxLength">Decribes the max length of column.</param>
        public UnifiedColumn(string columnName, UnifiedColumnType columnType, int maxLength)
        {
            // The values are only stored. The name, type and length are not checked.
            this.ColumnName = columnName;
            this.MaxLength = maxLength;
            this.ColumnType = columnType;

        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Get or set data type of the column.
        /// </summary>
        public UnifiedColumnType ColumnType
        {
            get { return columnType; }
            set { columnType = value; }
        }

        /// <summary>
        /// Get or set the unity name of the column.
        /// </summary>
        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        /// <summary>
        /// Get or set the max length of the column.
        /// </summary>
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }
        #endregion
    }
}
