using System;
using System.Xml.Linq;

using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a dbffile column.
    /// </summary>
    public partial class DbfColumn : FeatureColumn
    {
        private string columnName;
        private DbfColumnType dbfDataType;
        private int dataAddress;
        private int decimalLength;

        /// <summary>
        /// Initializes a new DbfColumn object.
        /// </summary>
        /// <param name="name">The name of this column.</param>
        /// <param name="dataType">The data type of this column.</param>
        public DbfColumn(string name, DbfColumnType dataType)
            : this(name, dataType, 0, 0)
        {
            // The chained constructor runs first with length and decimals of 0. Number, Float and
            // Character columns then throw because they need a length; other types are accepted.
            switch (dataType)
            {
                case DbfColumnType.Number:
                case DbfColumnType.Float:
                case DbfColumnType.Character:
                    throw new Exception("For number and character field types you must specify Length and Decimal Precision.");
            }
        }

        /// <summary>
        /// Initializes a new DbfColumn object.
        /// </summary>
        /// <param name="name">The name of this column.</param>
        /// <param name="dataType">The data type of this column.</param>
        /// <param name="maxLength">The maximum number of characters.</param>
        /// <param name="decimalLength">The maximum length of an decimal expression.</param>
        /// <param name="dataAddress">The data address.</param>
        internal DbfColumn(string name, DbfColumnType dataType, int maxLength, int decimalLength, int dataAddress)
            : this(name, dataType, maxLength, decimalLength)
        {
            // Set after the chained constructor has run.
            DataAddress = dataAddress;
        }

        /// <summary>
        /// The name of this column.
        /// </summary>
        public override string Name
        {
            get
            {
                return columnName;
            }
            set
            {
                // A name must be 1 to 11 characters long. columnName and base.Name are kept equal.
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception("Field names must be at least one char long and can not be null.");
                }
                if (value.Length > 11)
                {
                    throw new Exception("Field names can not be longer than 11 chars.");
                }
                columnName = value;
                base.Name = value;
            }
        }

        /// <summary>
        /// The DBF data type.
        /// </summary>
        public DbfColumnType DbfDataType
        {
            get
            {
                return dbfDataType;
            }
            set
            {
                // base.DataType receives the enum name, for example "Character".
                dbfDataType = value;
                base.DataType = value.ToString();
            }
        }

        /// <summary>
        /// The DataType of this column. Do not use for DBF files, use DbfColumn.DbfDataType and DecimalLength instead.
        /// </summary>
        public override string DataType
        {
            get
            {
                return base.DataType;
            }
            set
            {
                // The raw text is kept in base.DataType. Text that Enum.TryParse rejects (it is
                // case-sensitive) sets DbfDataType to the enum default, so the two can disagree.
                base.DataType = value;
                DbfColumnType dbfColumnType;
                dbfDataType = (Enum.TryParse(value, out dbfColumnType) ? dbfColumnType : default(DbfColumnType));
            }
        }

        /// <summary>
        /// Only used for reading. Used internally as a data address in the source dbf file.
        /// </summary>
        internal int DataAddress
        {
            get
            {
                return dataAddress;
            }
            set
            {
                dataAddress = value;
            }
        }

        /// <summary>
        /// Number of decimals of this column. Applicable only to a few DBF datatypes.
        /// </summary>
        public int DecimalLength
        {
            // There is no setter; LoadFromXml assigns the field directly.
            get
            {
                return decimalLength;
            }
        }

        /// <summary>
        /// Loads the settings from the provided xml element.
        /// </summary>
        /// <param name="state">The xml element to load settings from.</param>
        public override void LoadFromXml(XElement state)
        {
            // Base settings load first, and setting DbfDataType afterwards rewrites base.DataType
            // from the enum. Names must match those in SaveAsXml.
            base.LoadFromXml(state);
            DbfDataType = state.ReadNamedSetting<DbfColumnType>("DbfDataType");
            DataAddress = state.ReadNamedInt("DataAddress");
            MaxLength = state.ReadNamedInt("MaxLength");
            decimalLength = state.ReadNamedInt("DecimalLength");
        }

        /// <summary>
        /// Returns settings formatted in an Xml element.
        /// </summary>
        /// <returns>An Xml element containing the settings for this object.</returns>
        public override XElement SaveAsXml()
        {
            // Adds four settings to the base element, which LoadFromXml reads back by the same
            // names.
            XElement result = base.SaveAsXml();
            result.SaveNamedSetting("DbfDataType", DbfDataType);
            result.SaveNamedSetting("DataAddress", DataAddress);
            result.SaveNamedSetting("MaxLength", MaxLength);
            result.SaveNamedSetting("DecimalLength", DecimalLength);
            return result;
        }

        /// <summary>
        /// Returns a string describing this column.
        /// </summary>
        /// <returns>A string containing the name, data type and maximum length of this column.</returns>
        public override string ToString()
        {
            // For example "DbfColumn(ID, Number, 10)"; decimals are not shown.
            return string.Format("DbfColumn({0}, {1}, {2})", Name, DbfDataType, MaxLength);
        }
    }
}
