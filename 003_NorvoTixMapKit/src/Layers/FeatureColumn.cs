/*
 * Describes one attribute column of a feature by its name, data type and maximum length. It stores
 * these three values as child elements of an XML element through the storage helper and reads them
 * back the same way. Clone reuses that save and load round trip, so copying and persisting share
 * one path.
 */
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    public class FeatureColumn : IStorable
    {
        private string name;
        private string dataType;
        private int maxLength;

        /// <summary>
        /// No name, type or length; the storage code and Clone create columns this way before
        /// loading their state.
        /// </summary>
        public FeatureColumn()
        {
        }

        public FeatureColumn(string name, string dataType, int maxLength)
        {
            this.name = name;
            this.dataType = dataType;
            this.maxLength = maxLength;
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        public virtual void LoadFromXml(XElement state)
        {
            Name = StorageHelper.ReadText(state, "Name");
            DataType = StorageHelper.ReadText(state, "DataType");
            MaxLength = StorageHelper.ReadInt(state, "MaxLength");
        }

        public virtual XElement SaveAsXml()
        {
            XElement xml = StorageHelper.CreateObjectRoot(this, "FeatureColumn");
            StorageHelper.AppendText(xml, "Name", Name);
            StorageHelper.AppendText(xml, "DataType", DataType);
            // Formats with the invariant culture so the stored number reads back the same whatever
            // the current culture is.
            StorageHelper.AppendText(xml, "MaxLength", MaxLength.ToString(CultureInfo.InvariantCulture));
            return xml;
        }

        public override string ToString()
        {
            return string.Format("FeatureColumn({0}, {1}, {2})", Name, DataType, MaxLength);
        }

        public virtual FeatureColumn Clone()
        {
            XElement xml = SaveAsXml();
            // Creates the runtime type rather than FeatureColumn, so a subclass copy keeps its
            // type and its overridden save and load; the type needs a parameterless constructor
            // for this call to succeed.
            FeatureColumn result = (FeatureColumn)Activator.CreateInstance(GetType());
            result.LoadFromXml(xml);
            return result;
        }
    }
}
