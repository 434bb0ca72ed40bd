using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a spatial feature, which has a spatial geometry and the attributes associated with the geometry.
    /// </summary>
    public partial class Feature : IKey, IStorable
    {
        private Dictionary<string, string> fieldValues;
        private Geometry geometry;
        private string id;

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class without position data.
        /// </summary>
        public Feature()
            : this((Geometry) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class with no field values; the
        /// id is the geometry's, or a new one when the geometry has none.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        public Feature(Geometry geometry)
            : this(geometry, GetId(geometry), (IDictionary<string, string>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class with no field values.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The identifier.</param>
        public Feature(Geometry geometry, string id)
            : this(geometry, id, (IDictionary<string, string>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="fieldValues">The field values.</param>
        public Feature(Geometry geometry, string id, IDictionary<string, string> fieldValues)
        {
            this.id = id;
            // Bounds and ellipses become polygons here, but the IEnumerable overload keeps the
            // geometry as given.
            this.geometry = NormalizeSpatialGeometry(geometry);
            this.fieldValues = new Dictionary<string, string>();
            // A null dictionary leaves the feature with an empty field set. The values are copied,
            // so later edits to the caller's dictionary do not reach this feature.
            if (fieldValues != null)
            {
                foreach (var item in fieldValues)
                {
                    this.fieldValues[item.Key] = item.Value;
                }
            }
        }

        /// <summary>
        /// Only GeoBound and GeoEllipse are converted; any other geometry, including null, is
        /// returned unchanged.
        /// </summary>
        private Geometry NormalizeSpatialGeometry(Geometry geometry)
        {
            if (geometry is GeoBound)
            {
                geometry = ((GeoBound) geometry).ToPolygon();
            }
            else if (geometry is GeoEllipse)
            {
                geometry = ((GeoEllipse) geometry).ToPolygon();
            }
            return geometry;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        /// <param name="geometry">The geometry.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="fieldValues">The field values.</param>
        public Feature(Geometry geometry, string id, IEnumerable<string> fieldValues)
        {
            this.id = id;
            this.geometry = geometry;
            this.fieldValues = new Dictionary<string, string>();
            if (fieldValues != null)
            {
                // The first entry alone picks the separator for all entries, so a list that mixes
                // "a:b" and "a=b" splits badly after the first. An empty list or a null first
                // entry falls back to '='.
                char seperator = fieldValues.FirstOrDefault()?.Contains(":") == true ? ':' : '=';
                foreach (string item in fieldValues)
                {
                    // For "k=v=w" the key is "k" and the value is "v=w" because the entry is
                    // split at the first separator only. An entry with no separator gives the
                    // whole string as both key and value. A null entry after the first throws. A
                    // repeated key keeps the last value.
                    var array = item.Split(new[] { seperator }, 2);
                    this.fieldValues[array.First()] = array.Last();
                }
            }
        }

        /// <summary>
        /// Gets the field values.
        /// </summary>
        public Dictionary<string, string> FieldValues
        {
            get { return fieldValues; }
        }

        /// <summary>
        /// Get or set the geometry.
        /// </summary>
        /// <value>The geometry.</value>
        public Geometry Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        string IKey.GetKey()
        {
            return id;
        }

        /// <summary>
        /// Gets the spatial bound of the feature.
        /// </summary>
        /// <returns>The bounding box of the feature.</returns>
        public GeoBound GetBound()
        {
            // A feature with no geometry gives a null bound.
            GeoBound bound = geometry?.GetBound();
            if (bound != null)
            {
                // The bound is tagged with the feature id, which replaces any id the geometry's
                // bound carried.
                bound.Id = this.id;
            }
            return bound;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public Feature Clone()
        {
            return Clone(fieldValues.Keys);
        }

        /// <summary>
        /// Clones the specified cloning columns.
        /// </summary>
        /// <param name="cloningColumns">The cloning columns.</param>
        /// <returns></returns>
        public Feature Clone(IEnumerable<string> cloningColumns)
        {
            // A feature with no geometry gives a clone with no geometry.
            var cloneGeometry = geometry?.Clone();
            var cloneFieldValues = new Dictionary<string, string>();
            if (cloningColumns != null)
            {
                foreach (var item in cloningColumns)
                {
                    // A requested column the feature lacks is added with an empty string, so the
                    // clone always has every requested column.
                    if (!fieldValues.Keys.Contains(item))
                    {
                        cloneFieldValues[item] = string.Empty;
                    }
                    else
                    {
                        cloneFieldValues[item] = fieldValues[item];
                    }
                }
            }
            // The clone shares the id of the source. It goes through the normalizing constructor,
            // so a cloned bound or ellipse geometry becomes a polygon.
            return new Feature(cloneGeometry, id, cloneFieldValues);
        }

        /// <summary>
        /// Converts to WKT.
        /// </summary>
        /// <returns></returns>
        public string ToWkt()
        {
            return ToWkt(CircularDirection.Default);
        }

        /// <summary>
        /// Converts to WKT.
        /// </summary>
        /// <param name="circularDirection">The circular direction.</param>
        /// <returns></returns>
        public virtual string ToWkt(CircularDirection circularDirection)
        {
            ValidationHelper.CheckLicense();
            // A feature with no geometry gives null rather than an empty WKT string.
            return geometry?.ToWkt(circularDirection);
        }

        /// <summary>
        /// Converts to WKB.
        /// </summary>
        /// <returns></returns>
        public Byte[] ToWkb()
        {
            return ToWkb(EndianByteOrder.LittleEndian);
        }

        /// <summary>
        /// Converts to WKB.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        /// <returns></returns>
        public Byte[] ToWkb(EndianByteOrder byteOrder)
        {
            return ToWkb(byteOrder, CircularDirection.Default);
        }

        /// <summary>
        /// Converts to WKB.
        /// </summary>
        /// <param name="circularDirection">The circular direction.</param>
        /// <returns></returns>
        public Byte[] ToWkb(CircularDirection circularDirection)
        {
            return ToWkb(EndianByteOrder.LittleEndian, circularDirection);
        }

        /// <summary>
        /// Converts to WKB.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        /// <param name="circularDirection">The circular direction.</param>
        /// <returns></returns>
        public virtual Byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            ValidationHelper.CheckLicense();
            // A feature with no geometry gives null rather than an empty byte array.
            return geometry?.ToWkb(byteOrder, circularDirection);
        }

        /// <summary>
        /// Loads the object from XML.
        /// </summary>
        /// <param name="state">The XElement state.</param>
        public void LoadFromXml(XElement state)
        {
            Id = state.ReadText("Id");
            // Loading replaces the id and the geometry, but the field values are read into the
            // existing dictionary, so entries already present stay unless the saved data
            // overwrites them.
            Geometry = state.ReadStorable<Geometry>("Geometry", null);
            state.ReadCollection("FieldValues", FieldValues, StorageHelper.LoadStringKeyValuePair);
        }

        /// <summary>
        /// Saves as XML.
        /// </summary>
        /// <returns>The XElement value of the XML.</returns>
        public XElement SaveAsXml()
        {
            // Elements are written as Id, Geometry, then FieldValues, under the same names that
            // LoadFromXml reads.
            XElement root = StorageHelper.CreateObjectRoot(this, "Feature");
            root.AppendText("Id", Id);
            root.AppendStorable("Geometry", Geometry);
            root.AppendEnumerable("FieldValues", FieldValues, StorageHelper.SaveStringKeyValuePair);

            return root;
        }

        #region Private Method

        private static string GetId(Geometry geometry)
        {
            // A geometry with an empty or null id gets a new random GUID, so repeated calls on it
            // give different ids.
            return string.IsNullOrEmpty(geometry?.Id) ? Guid.NewGuid().ToString() : geometry.Id;
        }

        #endregion
    }
}
