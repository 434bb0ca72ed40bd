/*
 * Describes a dBase-style field (type, maximum length, decimal count and an internal data offset)
 * as a FeatureColumn. The class keeps its own name and type fields, and keeps the base class's
 * copies in step with them: setting Name checks the value and then writes base.Name, setting
 * DbfDataType writes the enum's text into base DataType, and setting DataType parses that text
 * back into the enum. LoadFromXml and SaveAsXml add four values to the base state and read them
 * back under the same keys.
 */
using System;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;


namespace NorvoTix.MapKit.Layers
{
    public partial class DbfColumn : FeatureColumn
    {
        private string name;
        private DbfColumnType dbfDataType;
        private int dataAddress;
        private int decimalLength;


        /// <summary>
        /// This constructor passes a length and decimal count of zero, so Number, Float and
        /// Character are rejected after the chained constructors have run; other types are accepted
        /// with length 0.
        /// </summary>
        public DbfColumn(string name, DbfColumnType dataType)
            : this(name, dataType, 0,0)
        {
            switch (dataType)
            {
                case DbfColumnType.Number:
                case DbfColumnType.Float:
                case DbfColumnType.Character:
                    throw new Exception("For number and character field types you must specify Length and Decimal Precision.");
            }
        }

        public DbfColumn(string name, DbfColumnType dataType, int maxLength, int decimalLength)
            : base(name, dataType.ToString(), maxLength)
        {
            // The name goes through the property, so a null, empty or over-long name throws here
            // even though the base constructor already took the raw value.
            Name = name;
            dbfDataType = dataType;
            this.decimalLength = decimalLength;
        }

        internal DbfColumn(string name, DbfColumnType dataType, int maxLength, int decimalLength, int dataAddress)
            : this(name, dataType, maxLength, decimalLength)
        {
            this.dataAddress = dataAddress;
        }

        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (String.IsNullOrEmpty(value)) throw new Exception("Field names must be at least one char long and can not be null.");
                // A 11-character name passes and a 12-character name throws.
                if (value.Length > 11) throw new Exception("Field names can not be longer than 11 chars.");
                name = value;
                // Both copies are written so that the overridden getter and base code read the
                // same name.
                base.Name = value;
            }
        }
        public DbfColumnType DbfDataType
        {
            get { return dbfDataType; }
            set { dbfDataType = value;
            base.DataType = value.ToString();
            }
        }

        public override string DataType
        {
            get
            {
                return base.DataType;
            }
            set
            {
                base.DataType = value;

                DbfColumnType dbftype;

                // Text that does not parse as a DbfColumnType, such as "Foo", sets the enum to
                // Character while base DataType still keeps "Foo".
                dbfDataType = Enum.TryParse<DbfColumnType>(value, out dbftype) ? dbftype : DbfColumnType.Character;
            }
        }
        internal int DataAddress
        {
            get { return dataAddress; }
            set { dataAddress = value; }
        }
        public int DecimalLength
        {
            get
            {
                return decimalLength;                
            }
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
           
            // The base state is loaded first, so these values overwrite it; the DbfDataType setter
            // also rewrites base DataType from the enum.
            DbfDataType = StorageHelper.ReadEnum<DbfColumnType>(state, "DbfDataType");           
            DataAddress = StorageHelper.ReadInt(state,"DataAddress");
            MaxLength = StorageHelper.ReadInt(state, "MaxLength");
            // The field is set directly because DecimalLength has no setter.
            decimalLength = StorageHelper.ReadInt(state, "DecimalLength");            
        }
        public override XElement SaveAsXml()
        {
            XElement t = base.SaveAsXml();

            StorageHelper.AppendEnum(t, "DbfDataType", DbfDataType);
            StorageHelper.AppendInt(t,"DataAddress",DataAddress);
            StorageHelper.AppendInt(t, "MaxLength", MaxLength);
            StorageHelper.AppendInt(t, "DecimalLength", DecimalLength);

            return t;
        }

        public override string ToString()
        {
            return String.Format("DbfColumn({0}, {1}, {2})", Name, DbfDataType, MaxLength);
        }
    }
}
