/*
 * Describes one column of feature data by its name, its data type text and its maximum length, and
 * moves that description to and from XML. SaveAsXml writes a FeatureColumn element with Name,
 * DataType and MaxLength children, and LoadFromXml reads the same three children back. Clone
 * chains the two, so a copy is built from the saved XML rather than by copying fields.
 */
namespace NorvoTix.MapKit.Layers
{
    using NorvoTix.MapKit.Shared;
    using NorvoTix.MapKit.Utilities;
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    public class FeatureColumn : IStorable
    {
        private string _name;
        private string _dataType;
        private int _maxLength;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FeatureColumn(string name, string dataType, int maxLength)
        {
            this._name = name;
            this._dataType = dataType;
            this._maxLength = maxLength;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LoadFromXml(XElement state)
        {
            // These element names must match the ones SaveAsXml writes. MaxLength is requested as
            // int, while Name and DataType are read as text.
            this.Name = state.GetChildElementValue<string>("Name");
            this.DataType = state.GetChildElementValue<string>("DataType");
            this.MaxLength = state.GetChildElementValue<int>("MaxLength");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual XElement SaveAsXml()
        {
            XElement parentElement = this.ToXElement("FeatureColumn");
            parentElement.SetChildElement("Name", this.Name);
            parentElement.SetChildElement("DataType", this.DataType);
            // Invariant culture keeps the saved number text independent of the current locale.
            parentElement.SetChildElement("MaxLength", this.MaxLength.ToString(CultureInfo.InvariantCulture));
            return parentElement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => 
            $"FeatureColumn({this.Name}, {this.DataType}, {this.MaxLength})";

        /// <summary>
        /// Copies through an XML round trip, so a subclass copy holds only what its SaveAsXml and
        /// LoadFromXml carry. A subclass runtime type needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual FeatureColumn Clone()
        {
            XElement state = this.SaveAsXml();
            // FeatureColumn itself has no parameterless constructor, so it is built with null,
            // null and 0. LoadFromXml then overwrites all three values from the saved state.
            FeatureColumn clone = base.GetType() == typeof(FeatureColumn)
                ? new FeatureColumn(null, null, 0)
                : (FeatureColumn) Activator.CreateInstance(base.GetType());
            clone.LoadFromXml(state);
            return clone;
        }

        public virtual string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._name;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._name = value;
        }

        public virtual string DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._dataType;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._dataType = value;
        }

        /// <summary>
        /// Unlike Name and DataType, this property is not virtual, so a subclass can't change how
        /// it is stored.
        /// </summary>
        public int MaxLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this._maxLength;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this._maxLength = value;
        }
    }
}
