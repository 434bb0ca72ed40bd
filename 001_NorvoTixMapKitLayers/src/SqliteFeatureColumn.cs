using System;
namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a Sqlite feature column.
    /// </summary>
    public class SqliteFeatureColumn : FeatureColumn
    {
        public SqliteFeatureColumn()
            : this(null, SqliteDataType.Text)
        {
        }

        public SqliteFeatureColumn(string name, SqliteDataType dataType)
            : base(name, dataType.ToString(), 0)
        {
        }

        /// <summary>
        /// Gets or sets the data type of the column.
        /// </summary>
        /// <value>
        /// The data type.
        /// </value>
        public new SqliteDataType DataType
        {
            get
            {
                SqliteDataType result = SqliteDataType.Text;
                
                // A stored type name that does not match a SqliteDataType member, including null,
                // reads as Text; matching is case-sensitive.
                return Enum.TryParse(base.DataType, out result) ? result : SqliteDataType.Text;
            }
            set
            {
                // Stored as the enum member name so the getter can parse it back.
                base.DataType = value.ToString();
            }
        }
    }
}
