using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Contains a geometry and an attribute container.
    /// </summary>
    public partial class Feature : IKey, IStorable
    {
        private string _id;
        private Geometry _geometry;
        private Dictionary<string, string> _fieldValues;

        private static string GetIdOrNewGuid(Geometry geometry)
        {
            // A geometry with a null or empty Id gets a fresh GUID string on every call, so two
            // calls for the same geometry give different values.
            return String.IsNullOrEmpty(geometry?.Id) ? Guid.NewGuid().ToString() : geometry.Id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature" /> class.
        /// </summary>
        public Feature()
            : this((Geometry)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The identITY.</param>
        /// <param name="fieldValues">The key-value collection of feature attributes.</param>
        public Feature(Geometry geometry, string id, IDictionary<string, string> fieldValues)
        {
            _id = id;
            // Only this constructor turns a GeoBound or GeoEllipse into a polygon; the string-list
            // constructor and the Geometry setter store the shape as given.
            _geometry = NormalizeGeometry(geometry);
            _fieldValues = new Dictionary<string, string>();

            if (fieldValues != null)
            {
                foreach (KeyValuePair<string, string> pair in fieldValues)
                {
                    // Keys are copied into a new dictionary, so later changes to the caller's
                    // dictionary do not reach this feature; a repeated key keeps the last value.
                    _fieldValues[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Returns null unchanged and passes any shape other than a bound or ellipse through as the
        /// same instance.
        /// </summary>
        private Geometry NormalizeGeometry(Geometry geometry)
        {
            if (geometry is GeoBound)
            {
                geometry = ((GeoBound)geometry).ToPolygon();
            }
            else if (geometry is GeoEllipse)
            {
                geometry = ((GeoEllipse)geometry).ToPolygon();
            }
            return geometry;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The identITY.</param>
        /// <param name="fieldValues">The collection of string with format "FieldName:Value".</param>
        public Feature(Geometry geometry, string id, IEnumerable<string> fieldValues)
        {
            _id = id;
            _geometry = geometry;
            _fieldValues = new Dictionary<string, string>();

            if (fieldValues != null)
            {
                // The separator is picked once from the first entry: ':' if it contains one,
                // otherwise '='. A list that mixes both forms splits the rest with the wrong
                // character.
                char separator = fieldValues.FirstOrDefault()?.Contains(":") == true ? ':' : '=';
                foreach (string text in fieldValues)
                {
                    string[] items = text.Split(new[] { separator }, 2);
                    // The text is split at the first separator only, so "Name:a:b" stores key "Name",
                    // value "a:b", and text with no separator stores itself as both key and value.
                    _fieldValues[items.First()] = items.Last();
                }
            }
        }

        /// <summary>
        /// Gets the attribute key-value collection.
        /// </summary>
        /// <value>The attribute collection.</value>
        public Dictionary<string, string> FieldValues
        {
            get { return _fieldValues; }
        }

        #region IKey Members

        string IKey.GetKey()
        {
            return _id;
        }

        #endregion

        /// <summary>
        /// Gets or sets the geometry.
        /// </summary>
        /// <value>The geometry.</value>
        public Geometry Geometry
        {
            get { return _geometry; }
            set { _geometry = value; }
        }

        /// <summary>
        /// Gets or sets the identITY.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets the bound of the geometry.
        /// </summary>
        /// <returns>The bound of the geometry.</returns>
        public GeoBound GetBound()
        {
            // A feature with no geometry has no bound and returns null.
            GeoBound bound = _geometry?.GetBound();
            if (bound != null)
            {
                // The bound takes this feature's Id, so it can be matched back to the feature even
                // when the geometry's own Id differs.
                bound.Id = _id;
            }
            return bound;
        }

        /// <summary>
        /// Clones the current feature into a new feature.
        /// </summary>
        /// <returns>The copied feature.</returns>
        public Feature Clone()
        {
            // Copies every current column; the key collection is read live, so it stays valid only
            // while the dictionary is not changed.
            return Clone(_fieldValues.Keys);
        }

        /// <summary>
        /// Gets a deep copy of current feature.
        /// </summary>
        /// <param name="cloningColumns">The columns coping.</param>
        /// <returns>The copied feature.</returns>
        public Feature Clone(IEnumerable<string> cloningColumns)
        {
            Geometry geometry = _geometry?.Clone();
            Dictionary<string, string> fieldValues = new Dictionary<string, string>();

            if (cloningColumns != null)
            {
                foreach (string fieldName in cloningColumns)
                {
                    // A requested column that this feature lacks is added with an empty string, so
                    // the copy always has exactly the requested columns.
                    if (!_fieldValues.Keys.Contains(fieldName))
                    {
                        fieldValues[fieldName] = string.Empty;
                    }
                    else
                    {
                        fieldValues[fieldName] = _fieldValues[fieldName];
                    }
                }
            }

            // The geometry is passed through the normalizing constructor, so a cloned bound or
            // ellipse becomes a polygon.
            return new Feature(geometry, _id, fieldValues);
        }

        /// <summary>
        /// Turns the current object into a WKT string.
        /// </summary>
        /// <returns>The current object serialized to a string.</returns>
        public string ToWkt()
        {
            return ToWkt(CircularDirection.Default);
        }

        /// <summary>
        /// Turns the current object into a WKT string.
        /// </summary>
        /// <param name="circularDirection">The circular direction.</param>
        /// <returns>The current object serialized to a string.</returns>
        public virtual string ToWkt(CircularDirection circularDirection)
        {
            ValidationHelper.ThrowIfCircularDirectionIsDefault();

            // Returns null rather than throwing when the feature has no geometry.
            return _geometry?.ToWkt(circularDirection);
        }

        /// <summary>
        /// Turns the current object into a WKB binary.
        /// </summary>
        /// <returns>The binary.</returns>
        public byte[] ToWkb()
        {
            return ToWkb(EndianByteOrder.LittleEndian);
        }

        /// <summary>
        /// Turns the current object into a WKB binary.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns>The binary.</returns>
        public byte[] ToWkb(EndianByteOrder byteOrder)
        {
            return ToWkb(byteOrder, CircularDirection.Default);
        }

        /// <summary>
        /// Turns the current object into a WKB binary.
        /// </summary>
        /// <returns>The binary.</returns>
        public byte[] ToWkb(CircularDirection circularDirection)
        {
            return ToWkb(EndianByteOrder.LittleEndian, circularDirection);
        }

        /// <summary>
        /// Turns the current object into a WKB binary.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns>The binary.</returns>
        public virtual byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            ValidationHelper.ThrowIfCircularDirectionIsDefault();

            // Returns null rather than throwing when the feature has no geometry.
            return _geometry?.ToWkb(byteOrder, circularDirection);
        }

        #region IStorable Members
        public void LoadFromXml(XElement state)
        {
            // The FieldValues dictionary is filled in place and is not cleared first, so loading
            // into a used feature merges with the existing attributes.
            Id = state.GetAttribute("Id");
            Geometry = state.GetAttribute<Geometry>("Geometry", null);
            state.GetArray("FieldValues", this.FieldValues, e =>
                    new KeyValuePair<string, string>(e.GetAttribute("Key"), e.GetAttribute("Value")));
        }

        public XElement SaveAsXml()
        {
            XElement root = this.CreateSerilizedElement("Feature");
            root.SetAttribute("Id", Id);
            // The geometry is written as an attribute, and LoadFromXml reads it back with the same
            // name and a null default, so a saved feature without geometry loads as one without
            // geometry.
            root.SetAttribute("Geometry", this.Geometry);
            root.SetArray("FieldValues", this.FieldValues, e =>
                    new XElement("KeyValuePair", new XAttribute("Key", e.Key), new XAttribute("Value", e.Value)));
            return root;
        }
        #endregion
    }
}
