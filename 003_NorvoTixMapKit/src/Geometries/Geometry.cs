using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    #region divider

    /// <summary>
    /// Represents the base interface shared by all geometry element classes.
    /// </summary>
    public abstract class Geometry : IStorable
    {
        #region fields

        private string id;

        #endregion // fields

        /// <summary>
        /// Gets the well known type of that geometry.
        /// </summary>
        /// <value>The type of the well known type.</value>
        public abstract WellKnownType WellKnownType { get; }

        #region methods

        /// <summary>
        /// Creates the geometry from OGC standard well known text.
        /// </summary>
        /// <param name="wkt">The well known text.</param>
        public abstract void FromWkt(string wkt);

        /// <summary>
        /// Core method to simplify with tolerance and simplification type.
        /// </summary>
        /// <param name="tolerance">The tolerance should be above 0.</param>
        /// <param name="simplificationType">Type of the simplification.</param>
        /// <returns>The simplific geometry with tolerance and type.</returns>
        protected abstract Geometry SimplifyCore(double tolerance, SimplificationType simplificationType);

        #endregion // methods

        #region constructors

        /// <summary>
        /// Initializes a new instance of the Geometry class.
        /// </summary>
        protected Geometry()
        {
        }

        #endregion // constructors

        #region properties

        /// <summary>
        /// Gets a value indicating whether the geometry has no data.
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        /// </summary>
        public virtual bool IsEmpty
        {
            // Emptiness is judged from the vertex list, so each call converts the whole geometry.
            get { return !this.GetVertices().Any(); }
        }

        /// <summary>
        /// Gets or sets the Id for the geometry.
        /// </summary>
        public string Id
        {
            // The id is made on first read and then kept, so every read of the same instance
            // returns the same value unless it is set.
            get { return this.id ?? (this.id = Guid.NewGuid().ToString()); }
            set { this.id = value; }
        }

        #endregion // properties

        #region Conversion Methods

        /// <summary>
        /// Converts the instance into well known text.
        /// </summary>
        /// <returns>The well known text.</returns>
        public string ToWkt()
        {
            ValidationHelper.CheckLicense();
            return this.ToWkt(CircularDirection.Default);
        }

        /// <summary>
        /// Converts the instance into well known text.
        /// </summary>
        /// <param name="circularDirection">Indicates how to set points orientation for ring elements.</param>
        /// <returns>The well known text.</returns>
        public virtual string ToWkt(CircularDirection circularDirection)
        {
            ValidationHelper.CheckLicense();
            return GeometryConversion.ConvertToWkt(this, circularDirection);
        }

        /// <summary>
        /// Converts the instance into OGC standard well known binary byte array.
        /// </summary>
        /// <returns>The well known binary.</returns>
        public byte[] ToWkb()
        {
            return this.ToWkb(EndianByteOrder.LittleEndian);
        }

        /// <summary>
        /// Converts the instance into OGC standard well known binary byte array.
        /// </summary>
        /// <param name="byteOrder">The endian byte order of the well known binary.</param>
        /// <returns>The well known binary.</returns>
        public byte[] ToWkb(EndianByteOrder byteOrder)
        {
            return this.ToWkb(byteOrder, CircularDirection.Default);
        }

        /// <summary>
        /// Converts the instance into OGC standard well known binary byte array.
        /// </summary>
        /// <param name="circularDirection">Indicates how to set points orientation for ring elements.</param>
        /// <returns>The well known binary.</returns>
        public byte[] ToWkb(CircularDirection circularDirection)
        {
            return this.ToWkb(EndianByteOrder.LittleEndian, circularDirection);
        }

        /// <summary>
        /// Converts the instance into OGC standard well known binary byte array.
        /// </summary>
        /// <param name="byteOrder">The endian order of the wkb.</param>
        /// <param name="circularDirection">The circular direction of the geometry.</param>
        /// <returns>
        /// The well known binary.
        /// </returns>
        public virtual byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            ValidationHelper.CheckLicense();
            return GeometryConversion.ConvertToWkb(this, byteOrder, circularDirection);
        }

        #endregion // Conversion Methods

        #region get geometry information

        /// <summary>
        /// Gets the container of coordinates which form the shape of this geometry.
        /// </summary>
        /// <returns>The vertices.</returns>
        public virtual IEnumerable<GeoCoordinate> GetVertices()
        {
            ValidationHelper.CheckLicense();
            return GeometryConversion.ConvertToNts(this).Coordinates
                .Select(c => new GeoCoordinate(c.X, c.Y));
        }

        /// <summary>
        /// Gets the nominal centroid which represents the shape of this geometry.
        /// </summary>
        /// <returns>The centroid.</returns>
        public virtual GeoPoint GetCentroid()
        {
            ValidationHelper.CheckLicense();
            NetTopologySuite.Geometries.Point centroidNts = GeometryConversion.ConvertToNts(this).Centroid;
            if (centroidNts == null || double.IsNaN(centroidNts.X) || double.IsNaN(centroidNts.Y))
            {
                // The topology centroid is NaN or null for empty or degenerate shapes; the
                // bounding-box centre is used then.
                return this.GetBound().GetCentroid();
            }

            return new GeoPoint(centroidNts.X, centroidNts.Y);
        }

        /// <summary>
        /// Gets the bound of the nominal shape of this geometry.
        /// </summary>
        /// <returns>The bound.</returns>
        public virtual GeoBound GetBound()
        {
            ValidationHelper.CheckLicense();
            return Combine(this.GetVertices());
        }
        #endregion // get geometry information

        #region operations

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>The copy of this instance.</returns>
        public virtual Geometry Clone()
        {
            ValidationHelper.CheckLicense();
            // Copies by a WKB round trip, so the clone shares no coordinate objects with this
            // instance; the id is not carried over.
            return GeometryConversion.ConvertFromWkb(
                GeometryConversion.ConvertToWkb(this, EndianByteOrder.LittleEndian, CircularDirection.Default));
        }

        /// <summary>
        /// Validates the geometry.
        /// </summary>
        /// <returns>The validation result of the geometry.</returns>
        public virtual ValidationResult Validate()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// Creates the geometry from OGC standard well known binary byte array.
        /// </summary>
        /// <param name="wkb">The well known binary byte array.</param>
        public virtual void FromWkb(byte[] wkb)
        {
            ValidationHelper.CheckLicense();
            // Goes through WKT so that subclasses only need to implement FromWkt.
            string wkt = GeometryConversion.ConvertToWkt(GeometryConversion.ConvertFromWkb(wkb));
            this.FromWkt(wkt);
        }

        /// <summary>
        /// Parses the geometry from OGC standard well known text.
        /// </summary>
        /// <param name="wkt">The well known text.</param>
        /// <returns>The geometry.</returns>
        public static Geometry ParseWkt(string wkt)
        {
            ValidationHelper.CheckLicense();
            return GeometryConversion.ConvertFromWkt(wkt);
        }

        /// <summary>
        /// Parses the geometry from OGC standard well known binary byte array.
        /// </summary>
        /// <param name="wkb">The well known binary byte array.</param>
        /// <returns>The geometry.</returns>
        public static Geometry ParseWkb(byte[] wkb)
        {
            ValidationHelper.CheckLicense();
            return GeometryConversion.ConvertFromWkb(wkb);
        }

        /// <summary>
        /// Loads the state of the geometry from root XElement.
        /// </summary>
        /// <param name="state">The root XElement of the geometry's state.</param>
        /// <exception cref="System.IO.IOException">Thrown when there is an IO error.</exception>
        public void LoadFromXml(XElement state)
        {
            ValidationHelper.CheckLicense();
            // The element text is expected to be WKT, as written by SaveAsXml.
            var wkt = state.Value;
            this.FromWkt(wkt);
        }

        /// <summary>
        /// Saves the state of the wrap as XElement.
        /// </summary>
        /// <returns>XElement of the geometry's state</returns>
        public XElement SaveAsXml()
        {
            ValidationHelper.CheckLicense();
            XElement outputRoot = StorageHelper.CreateObjectRoot(this, "Geometry");
            outputRoot.Value = this.ToWkt();
            return outputRoot;
        }
        #endregion // operations
        
        #region topology methods

        /// <summary>
        /// Returns a Boolean value indicating whether a specified Geometry (Target) is completely within this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test for containment by this geometry.</param>
        /// <returns>True if this geometry contains target; otherwise, false.</returns>
        public virtual bool Contains(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Contains(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a geometry crosses a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test for crosses by this geometry.</param>
        /// <returns>True if this geometry crosses target; otherwise, false.</returns>
        public virtual bool Crosses(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Crosses(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> is spatially disjoint from this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test disjoint relations with this geometry.</param>
        /// <returns>True if the specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> (target) does not touch this geometry; otherwise, false.</returns>
        public virtual bool Disjoints(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Disjoint(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> lies within the boundary or interior of this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test whether it lies within this geometry.</param>
        /// <returns>True if the specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> (target) lies within the boundary or interior of this geometry; otherwise, false.</returns>
        public virtual bool Within(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Within(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> spatially intersects this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test whether it intersects this geometry.</param>
        /// <returns>True if the specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> (target) intersects this geometry; otherwise, false.</returns>
        public virtual bool Intersects(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Intersects(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the geometry overlaps a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test for topological overlaps by this geometry.</param>
        /// <returns>True if the geometry is topologically overlapped by the specified Geometry; otherwise, false.</returns>
        public virtual bool Overlaps(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Overlaps(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> is topologically equal to this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test equality with this geometry.</param>
        /// <returns>True if this geometry and the specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> are topologically the same; otherwise, false.</returns>
        public virtual bool TopologicallyEquals(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.EqualsTopologically(t));
        }

        /// <summary>
        /// Returns a Boolean value indicating whether a specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> touches this geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to test whether it touches this geometry.</param>
        /// <returns>True if the specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> (target) touches this geometry; otherwise, false.</returns>
        public virtual bool Touches(Geometry target)
        {
            return this.InvokeSpatialRelation(target, (s, t) => s.Touches(t));
        }

        #endregion // topology methods
        
        #region methods generate geometry from the caller

        /// <summary>
        /// Generates the corresponding sector arc based on the current point (center).
        /// </summary>
        /// <param name="distance">Distance of sector arc, using specified length unit. The default unit is Meter.</param>
        /// <param name="bufferCapMode">BufferCapMode represent buffer generation mode.</param>
        /// <returns>The corresponding sector arc.</returns>
        public GeoMultiPolygon GetBuffer(double distance, BufferCapMode bufferCapMode = BufferCapMode.Round)
        {
            return this.GetBuffer(distance, LengthUnit.Meter, GeoUnit.Meter, bufferCapMode);
        }

        /// <summary>
        /// Generates the corresponding sector arc based on the current point (center).
        /// </summary>
        /// <param name="distance">Distance of sector arc, using specified length unit.</param>
        /// <param name="distanceUnit">The distance unit. Acceptable value: Centimeter, Decimeter, Meter, Kilometer.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="bufferCapMode">BufferCapMode represents buffer generation mode.</param>
        /// <returns>The corresponding sector arc.</returns>
        public GeoMultiPolygon GetBuffer(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, BufferCapMode bufferCapMode = BufferCapMode.Round)
        {
            ValidationHelper.CheckLicense();
            return this.GetBufferCore(distance, distanceUnit, sourceUnit, bufferCapMode);
        }

        /// <summary>
        /// Core method to generate the buffer of this geometry.
        /// </summary>
        /// <param name="distance">Distance of the buffer, using specified length unit.</param>
        /// <param name="distanceUnit">The distance unit.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="bufferCapMode">BufferCapMode represents buffer generation mode.</param>
        /// <returns>The buffer as a multi polygon.</returns>
        protected virtual GeoMultiPolygon GetBufferCore(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, BufferCapMode bufferCapMode)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                distance = GeoConversion.ConvertLength(distance, distanceUnit, LengthUnit.Meter);
                // In degree mode the distance is floored at 0.02 meters, so a zero or tiny buffer
                // still produces a polygon.
                if (distance < 0.02)
                {
                    distance = 0.02;
                }

                double centerY = this.GetCentroid().Y;
                distance = GeoConversion.ConvertLength(distance, LengthUnit.Meter, distanceUnit);
                // The metric distance becomes a longitude difference at the centroid latitude, so
                // the buffer width in degrees fits that latitude only.
                distance = MeasurementUtils.GetLongitudeDiff(distance, distanceUnit, centerY);
            }
            else
            {
                var unit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
                distance = GeoConversion.ConvertLength(distance, distanceUnit, unit);
            }

            EndCapStyle endCapStyle = ConvertToEndCapStyle(bufferCapMode);
            // Eight segments per quarter circle set how smooth round caps and corners are.
            int quadrantSegments = 8;
            // The buffer is built by the topology library in source units, which is why the
            // distance is converted first.
            Geometry buffered = GeometryConversion.ConvertFromNts(GeometryConversion.ConvertToNts(this).Buffer(distance, quadrantSegments, (NetTopologySuite.Operation.Buffer.EndCapStyle)endCapStyle));
            GeoMultiPolygon result = null;
            // Results are matched by type name; any result that is neither a polygon nor a
            // multipolygon, such as an empty collection, leaves the return value null.
            switch (buffered.GetType().Name)
            {
                case "GeoPolygon":
                    result = new GeoMultiPolygon();
                    result.Polygons.Add((GeoPolygon)buffered);
                    break;
                case "GeoMultiPolygon":
                    result = (GeoMultiPolygon)buffered;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the closest point on this geometry to a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> used to determine the closest coordinates.</param>
        /// <returns>A <see cref="NorvoTix.MapKit.Geometries.GeoPoint"/> on this Geometry that is closest to the target.</returns>
        public GeoPoint GetClosestPointTo(Geometry target)
        {
            ValidationHelper.CheckLicense();
            return this.GetClosestPointTo(target, GeoUnit.Meter);
        }

        /// <summary>
        /// Returns the closest point on this geometry to a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> used to determine the closest coordinates.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <returns>A <see cref="NorvoTix.MapKit.Geometries.GeoPoint"/> on this Geometry that is closest to the target.</returns>
        public virtual GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();

            ValidationHelper.CheckParamIsNotNull(target, "target");
            // Only the vertices of this geometry are tried, so the result is always a vertex and
            // never a point partway along a segment; an empty geometry yields null.
            return this.GetVertices().Select(v => new GeoPoint(v))
                .OrderBy(p => p.GetDistanceTo(target, sourceUnit, LengthUnit.Meter)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a Geometry representing the convex hull of this geometry.
        /// </summary>
        /// <returns>A Geometry representing the convex hull of this geometry.</returns>
        public virtual GeoRing GetConvexHull()
        {
            ValidationHelper.CheckLicense();
            // The cast assumes the hull is a polygon; the hull of a point or collinear input is
            // not a polygon and the cast throws.
            return ((GeoPolygon)GeometryConversion.ConvertFromNts(GeometryConversion.ConvertToNts(this).ConvexHull())).OuterRing;
        }

        /// <summary>
        /// Returns the set-theoretic intersection points by a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> is used to determine the crossing coordinates.</param>
        /// <returns>A <see cref="NorvoTix.MapKit.Geometries.GeoPoint"/> collection representing the overlap region by the specified Geometry.</returns>
        public virtual Collection<GeoPoint> GetCrossing(Geometry target)
        {
            ValidationHelper.CheckLicense();
            var result = new Collection<GeoPoint>();
            var crossingGeometry = this.GetIntersection(target);
            if (crossingGeometry != null)
            {
                foreach (var c in crossingGeometry.GetVertices())
                {
                    result.Add(new GeoPoint(c));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a geometry representing the part of this geometry that does not intersect with a specified Geometry.
        /// </summary>
        /// <param name="target">The <see cref="NorvoTix.MapKit.Geometries.Geometry"/> overlaid on this geometry.</param>
        /// <returns>The <see cref="NorvoTix.MapKit.Geometries.Geometry"/> representing the part of this geometry.
        /// </returns>
        public virtual Geometry GetDifference(Geometry target)
        {
            ValidationHelper.CheckLicense();
            var first = GeometryConversion.ConvertToNts(this);
            var second = GeometryConversion.ConvertToNts(target);
            return GeometryConversion.ConvertFromNts(first.Difference(second));
        }

        /// <summary>
        /// Returns the distance between this geometry point and a specified Geometry.
        /// </summary>
        /// <remarks>
        /// The default source unit is Meter, 
        /// Note: The return value is centiMeter when the target is a degree-based geometry, 
        /// because the distance between two degree-based coordinates are not related to their projection coordinate system. 
        /// </remarks>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to which you want to calculate the distance.</param>
        /// <returns>Distance between this geometry and a specified Geometry.</returns>
        public double GetDistanceTo(Geometry target)
        {
            return this.GetDistanceTo(target, GeoUnit.Meter);
        }

        /// <summary>
        /// Returns the distance between this geometry point and a specified Geometry.
        /// </summary>
        /// <remarks>
        /// The return value is with MapUnits when the source geometry is not degree,
        /// Note: The return value is with centiMeter when the target is a degree-based geometry for unit mismatch.
        /// It might have a potential issue that when the source unit is CentiMeter, the return value should be in MapUnits,
        /// but return potentially result by invoking this method. Because the distance between two degree-based 
        /// coordinates are not related to their projection coordinate system.
        /// </remarks>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to which you want to calculate the distance.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <returns>Distance between this geometry and a specified Geometry.</returns>
        public double GetDistanceTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();
            if (sourceUnit == GeoUnit.Degree)
            {
                // For degree sources the unit passed is kilometers, but the core method throws for
                // degree sources anyway.
                return this.GetDistanceToCore(target, sourceUnit, LengthUnit.Kilometer);
            }

            return this.GetDistanceToCore(target, sourceUnit, MeasurementUtils.ConvertToDistanceUnit(sourceUnit));
        }

        /// <summary>
        /// Returns the distance between this geometry point and a specified Geometry.
        /// </summary>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to which you want to calculate the distance.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="targetUnit">The target unit.</param>
        /// <returns>Distance between this geometry and a specified Geometry.</returns>
        public double GetDistanceTo(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            ValidationHelper.CheckLicense();
            return this.GetDistanceToCore(target, sourceUnit, targetUnit);
        }

        /// <summary>
        /// Core method to obtain the result of GetDistance by invoking this.
        /// </summary>
        /// <remarks>
        /// Do not support geo-unit.
        /// </remarks>
        /// <param name="target">A specified <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to which you want to calculate the distance.</param>
        /// <param name="sourceUnit">The source unit of this geometry..</param>
        /// <param name="targetUnit">The unit of the distance to return.</param>
        /// <returns>Distance between this geometry and a specified Geometry.</returns>
        protected virtual double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double result = 0;
            var first = GeometryConversion.ConvertToNts(this);
            var second = GeometryConversion.ConvertToNts(target);
            if (sourceUnit != GeoUnit.Degree)
            {
                result = first.Distance(second);
                var unit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
                result = GeoConversion.ConvertLength(result, unit, targetUnit);
            }
            else
            {
                // Degree coordinates throw here because the planar distance would come out in
                // degrees.
                throw new NotSupportedException("DecimalDegrees is not supported in this conversion.");
            }

            return result;
        }

        /// <summary>
        /// Simplifies the geometry with specified parameters in sourceUnit and with SimplifyType.
        /// </summary>
        /// <remarks>
        /// If SimplificationType is Generalized, it is not guaranteed that the valid, simple and invariant topology 
        /// would be preserved. The vertices removal is independence in this case.
        /// If SimplificationType is Topology, the valid, simple and invariant topology will be preserved. The vertices removal is dependence in this case.
        /// On one hand, to differentiate Generalized mode, the geometry style and attribute will only be able to inherit from Topology mode to be conserved.
        /// On the other hand, when the geometry is too simplified when tolerance is very large in both of the two modes, the style and those attributes would not be conserved.
        /// </remarks>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="tolerance">Tolerance for simplicity.</param>
        /// <param name="toleranceUnit">The length unit of the tolerance.</param>
        /// <param name="simplificationType">Type of the simplification.</param>
        /// <returns>The simplified version of geometry.</returns>
        public Geometry Simplify(GeoUnit sourceUnit, double tolerance, LengthUnit toleranceUnit, SimplificationType simplificationType)
        {
            double t = 0;
            if (sourceUnit == GeoUnit.Degree)
            {
                // Degree tolerances become a longitude difference at the latitude of the bound's
                // centre.
                t = MeasurementUtils.GetLongitudeDiff(tolerance, toleranceUnit, this.GetBound().GetCentroid().Y);
            }
            else
            {
                t = GeoConversion.ConvertLength(tolerance, toleranceUnit, MeasurementUtils.ConvertToDistanceUnit(sourceUnit));
            }

            return this.SimplifyCore(t, simplificationType);
        }

        /// <summary>
        /// Simplifies the geometry with specified parameters in mapUnits unit and with SimplifyType.
        /// </summary>
        /// <remarks>
        /// If SimplificationType is Generalized, it is not guaranteed that the valid, simple and invariant topology 
        /// would be preserved. The vertices removal is independence in this case.
        /// If SimplificationType is Topology, the valid, simple and invariant topology will be preserved. The vertices removal is dependence in this case.
        /// On one hand, to differentiate Generalized mode, the geometry style and attribute will only be able to inherit from Topology mode to be conserved.
        /// On the other hand, when the geometry is too simplified when tolerance is very large in both of the two modes, the style and those attributes would not be conserved.
        /// </remarks>
        /// <param name="tolerance">Tolerance for simplicity.</param>
        /// <param name="simplificationType">Type of the simplification.</param>
        /// <returns>The simplified version of geometry.</returns>
        public Geometry Simplify(double tolerance, SimplificationType simplificationType)
        {
            return this.SimplifyCore(tolerance, simplificationType);
        }

        /// <summary>
        /// Returns a geometry representing the point-set intersection of this geometry point with a specified Geometry.
        /// </summary>
        /// <param name="target">The <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to combine with this geometry.</param>
        /// <returns><see cref="NorvoTix.MapKit.Geometries.Geometry"/> representing the point-set intersection of this geometry and the specified Geometry.</returns>
        public virtual Geometry GetIntersection(Geometry target)
        {
            ValidationHelper.CheckLicense();
            var first = GeometryConversion.ConvertToNts(this);
            var second = GeometryConversion.ConvertToNts(target);
            Geometry result = null;
            // Returns null when the shapes do not meet, not an empty geometry, which is why
            // callers check for null.
            if (first.Intersects(second))
            {
                result = GeometryConversion.ConvertFromNts(first.Intersection(second));
            }

            return result;
        }

        /// <summary>
        /// Translates the geometry with the specified offsetX and offsetY in meters.
        /// </summary>
        /// <param name="offsetX">The X offset to translate.</param>
        /// <param name="offsetY">The Y offset to translate.</param>
        public void Translate(double offsetX, double offsetY)
        {
            this.Translate(offsetX, offsetY, LengthUnit.Meter, GeoUnit.Meter);
        }

        /// <summary>
        /// Translates the geometry with the specified distance, angle.
        /// </summary>
        /// <remarks>
        /// Points in the same direction as the north, the direction of the geometry will translate with the specified distance, distanceUnit.
        /// </remarks>
        /// <param name="distance">The distance to translate.</param>
        /// <param name="distanceUnit">The distance unit.</param>
        /// <param name="angle">The translating angle, anticlockwise is taken as positive using reference east orientation.</param>
        /// <param name="sourceUnit">The source unit of this geometry.</param>
        public virtual void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();

            // Splitting on commas gives one fragment per coordinate, the first carrying the type
            // prefix and the last the closing parentheses; each fragment is rewritten in place and
            // the parts are joined again with commas.
            string[] coordinatesWkt = this.ToWkt().Split(',');
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < coordinatesWkt.Length; i++)
            {
                string wkt = coordinatesWkt[i].Trim();
                GeoCoordinate point = GetCoordinateFormWkt(wkt);
                point.Translate(distance, distanceUnit, angle, sourceUnit);
                coordinatesWkt[i] = SetCoordinateToWkt(wkt, point);
            }

            for (int i = 0; i < coordinatesWkt.Length; i++)
            {
                stringBuilder.Append(coordinatesWkt[i]);
                if (i != coordinatesWkt.Length - 1)
                {
                    stringBuilder.Append(",");
                }
            }

            // Rebuilds this instance from the edited text, so the geometry is replaced, not
            // altered vertex by vertex.
            this.FromWkt(stringBuilder.ToString());
        }

        /// <summary>
        /// Translates the geometry with the specified offsetX and offsetY.
        /// </summary>
        /// <param name="offsetX">The X offset to translate.</param>
        /// <param name="offsetY">The Y offset to translate.</param>
        /// <param name="offsetUnit">The offset unit.</param>
        /// <param name="sourceUnit">The source unit of this geometry.</param>
        public virtual void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();

            string[] coordinatesWkt = this.ToWkt().Split(',');
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < coordinatesWkt.Length; i++)
            {
                // The fragment is trimmed here so the space found in the coordinate parser is the
                // one between X and Y, not a leading space after the comma.
                string wkt = coordinatesWkt[i].Trim();
                GeoCoordinate point = GetCoordinateFormWkt(wkt);
                point.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
                coordinatesWkt[i] = SetCoordinateToWkt(wkt, point);
            }

            for (int i = 0; i < coordinatesWkt.Length; i++)
            {
                stringBuilder.Append(coordinatesWkt[i]);
                if (i != coordinatesWkt.Length - 1)
                {
                    stringBuilder.Append(",");
                }
            }

            this.FromWkt(stringBuilder.ToString());
        }

        /// <summary>
        /// Returns a <see cref="NorvoTix.MapKit.Geometries.GeoMultiLine"/> representing the shortest distance from this geometry to a specified Geometry.
        /// Returns null if this geometry is intersected with the target.
        /// </summary>
        /// <param name="target">The <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to calculate the shortest line.</param>
        /// <returns><see cref="NorvoTix.MapKit.Geometries.GeoMultiLine"/> representing the shortest distance from this geometry to specified Geometry.</returns>
        public GeoMultiLine GetShortestLineTo(Geometry target)
        {
            return this.GetShortestLineTo(target, GeoUnit.Meter);
        }

        /// <summary>
        /// Returns a <see cref="NorvoTix.MapKit.Geometries.GeoMultiLine"/> representing the shortest distance from this geometry to a specified Geometry.
        /// Returns null if this geometry is intersected with the target.
        /// </summary>
        /// <param name="target">The <see cref="NorvoTix.MapKit.Geometries.Geometry"/> to calculate the shortest line.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <returns><see cref="NorvoTix.MapKit.Geometries.GeoMultiLine"/> representing the shortest distance from this geometry to specified Geometry.</returns>
        public virtual GeoMultiLine GetShortestLineTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();
            GeoMultiLine result = null;
            // Touching or overlapping shapes have no connecting line and yield null.
            if (target.Intersects(this))
            {
                return result;
            }

            GeoPoint start = this.GetClosestPointTo(target, sourceUnit);
            // Both ends are vertex-based closest points, so the line joins vertices, not the true
            // nearest points on segments.
            GeoPoint end = target.GetClosestPointTo(this, sourceUnit);
            if (start == null || end == null)
            {
                return result;
            }

            result = new GeoMultiLine();
            var lineString = new GeoLine();
            lineString.Coordinates.Add(new GeoCoordinate(start.X, start.Y));
            lineString.Coordinates.Add(new GeoCoordinate(end.X, end.Y));
            result.Lines.Add(lineString);
            return result;
        }

        /// <summary>
        /// Scales the geometry with the scaling factor.
        /// </summary>
        /// <param name="multiplicator">The scaling factor.</param>
        public void ScaleBy(double multiplicator)
        {
            this.ScaleBy(multiplicator, this.GetCentroid());
        }

        /// <summary>
        /// Scales the geometry with the scaling factor.
        /// </summary>
        /// <param name="multiplicator">The scaling factor.</param>
        /// <param name="anchor">The geo-point where the scale center is.</param>
        public void ScaleBy(double multiplicator, GeoPoint anchor)
        {
            ValidationHelper.CheckLicense();
            // Zero is allowed and collapses every vertex onto the anchor.
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(multiplicator, "multiplicator");
            // Empty geometries are left untouched, which also skips computing a centroid for them.
            if (this.IsEmpty)
            {
                return;
            }

            anchor = anchor ?? this.GetCentroid();
            this.ScaleByCore(multiplicator, anchor);
        }

        /// <summary>
        /// Core method to scale by specified scale-factor and then with the anchor.
        /// </summary>
        /// <remarks>
        /// ScaleBy(2, anchor) method has the same result with ScaleUp(100, anchor) method,
        /// while ScaleBy(0.5, anchor) method has the same result with ScaleDown(50, anchor).
        /// In other words, ScaleBy(multiplicator) = ScaleBy(1 + percentage / 100d) = ScaleBy(1 + percentage / 100d);
        /// </remarks>
        /// <param name="multiplicator">Scale by factor.</param>
        /// <param name="anchor">The anchor to scale.</param>
        protected virtual void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            var center = anchor ?? this.GetCentroid();
            // Edits the vertices returned by GetVertices in place; subclasses must return their
            // own coordinates for this to change the geometry.
            this.GetVertices().ForEach(v =>
            {
                // Each vertex moves relative to the centre; with factor 2 and centre (0,0), (1,3)
                // becomes (2,6).
                v.X = ((v.X - center.X) * multiplicator) + center.X;
                v.Y = ((v.Y - center.Y) * multiplicator) + center.Y;
            });
        }

        /// <summary>
        /// Scales up the specified percentage, anchor at the center of the geometry.
        /// </summary>
        /// <param name="percentage">Scale factor precentage to enlarge the geometry.</param>
        public void ScaleUp(double percentage)
        {
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(percentage, "percentage");

            var multiplicator = 1 + (percentage / 100d);
            this.ScaleBy(multiplicator);
        }

        /// <summary>
        /// Scales up the specified percentage, anchor by the specified anchor.
        /// </summary>
        /// <param name="percentage">Scale factor precentage to enlarge the geometry.</param>
        /// <param name="anchor">The anchor to scale up, which is cantered by default anchor if this parameter is set null.</param>
        public void ScaleUp(double percentage, GeoPoint anchor)
        {
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(percentage, "percentage");

            var multiplicator = 1 + (percentage / 100d);
            this.ScaleBy(multiplicator, anchor);
        }

        /// <summary>
        /// Scales down the specified percentage, anchor at the center of this geometry.
        /// </summary>
        /// <param name="percentage">Scale factor precentage to shrink the geometry.</param>
        public void ScaleDown(double percentage)
        {
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(percentage, "percentage");

            // Percentages above 100 give a negative factor, which ScaleBy rejects.
            var multiplicator = 1 - (percentage / 100d);
            this.ScaleBy(multiplicator);
        }

        /// <summary>
        /// Scales down the specified percentage, anchor by the specified anchor.
        /// </summary>
        /// <param name="percentage">Scale factor precentage to shrink the geometry.</param>
        /// <param name="anchor">The anchor to scale down, which is cantered by default anchor if this parameter is set null.</param>
        public void ScaleDown(double percentage, GeoPoint anchor)
        {
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(percentage, "percentage");

            var multiplicator = 1 - (percentage / 100d);
            this.ScaleBy(multiplicator, anchor);
        }

        /// <summary>
        /// Rotates the clockwise positive angle respecting degree. The anchor defaults the center of the geometry.
        /// </summary>
        /// <param name="angle">The rotate angle respecting degree, which is clockwisely taken as positive using reference north orientation.</param>
        public void Rotate(float angle)
        {
            // Defaults to the bounding-box centre, unlike scaling, which uses the centroid.
            this.Rotate(angle, this.GetBound().GetCentroid());
        }

        /// <summary>
        /// Rotates the clockwise positive angle respecting specified angleUnit. The anchor defaults the center of the geometry.
        /// </summary>
        /// <param name="angle">The rotate angle respecting angleUnit, which is clockwisely taken as positive using reference north orientation.</param>
        /// <param name="angleUnit">The unit of the angle.</param>
        public void Rotate(float angle, AngularUnit angleUnit)
        {
            this.Rotate(angle, angleUnit, this.GetBound().GetCentroid());
        }

        /// <summary>
        /// Rotates the clockwise positive angle respecting degree.
        /// </summary>
        /// <param name="angle">The rotate angle respecting degree, which is clockwisely taken as positive using reference north orientation.</param>
        /// <param name="anchor">The anchor point to rotate the geometry about clockwisely.</param>
        public virtual void Rotate(float angle, GeoPoint anchor)
        {
            ValidationHelper.CheckParamIsNotNull(anchor, "anchor");

            var vertice = anchor.ToCoordinate();
            // Rotates the returned vertices in place, like scaling, so the same rule on
            // GetVertices applies.
            foreach (var geoCoord in this.GetVertices())
            {
                geoCoord.Rotate(angle, vertice);
            }
        }

        /// <summary>
        /// Rotates the clockwise positive angle respecting specified angleUnit.
        /// </summary>
        /// <param name="angle">The rotate angle respecting angleUnit, which is clockwisely taken as positive using reference north orientation.</param>
        /// <param name="angleUnit">The unit of the angle.</param>
        /// <param name="anchor">The anchor point to rotate the geometry about clockwisely.</param>
        public void Rotate(float angle, AngularUnit angleUnit, GeoPoint anchor)
        {
            ValidationHelper.CheckLicense();
            float degreeAngle = angle;
            if (angleUnit == AngularUnit.Radian)
            {
                // Angles are handled in degrees downstream, so radians are converted first.
                degreeAngle = (float)GeoConversion.ConvertToDegree(angle);
            }

            this.Rotate(degreeAngle, anchor);
        }
        #endregion // methods generate geometry from the caller

        #region private methods

        private bool InvokeSpatialRelation(Geometry target, Func<NetTopologySuite.Geometries.Geometry, NetTopologySuite.Geometries.Geometry, bool> relationFunc)
        {
            ValidationHelper.CheckParamIsNotNull(target, "target");
            ValidationHelper.CheckParamIsNotNull(relationFunc, "relationFunc");
            ValidationHelper.CheckLicense();
            var first = GeometryConversion.ConvertToNts(this);
            var second = GeometryConversion.ConvertToNts(target);
            return relationFunc(first, second);
        }

        private static GeoMultiLine GetGreatCircle(GeoPoint fromPoint, GeoPoint toPoint, int count)
        {
            double x = 0, y = 0;
            double lon1 = GeoConversion.ConvertToRadian(fromPoint.X),
                lat1 = GeoConversion.ConvertToRadian(fromPoint.Y),
                lon2 = GeoConversion.ConvertToRadian(toPoint.X),
                lat2 = GeoConversion.ConvertToRadian(toPoint.Y);
            double x0 = Math.Cos(lon1) * Math.Cos(lat1),
                x1 = Math.Cos(lon2) * Math.Cos(lat2),
                y0 = Math.Sin(lon1) * Math.Cos(lat1),
                y1 = Math.Sin(lon2) * Math.Cos(lat2);
            double z0 = Math.Sin(lat1),
                z1 = Math.Sin(lat2);
            // Omega is the central angle between the two endpoints as unit vectors on the sphere;
            // for identical or antipodal points sinO is 0 and the division below yields NaN or
            // infinity.
            double omega = Math.Acos((x0 * x1) + (y0 * y1) + (z0 * z1));
            double cosO = Math.Cos(omega), sinO = Math.Sin(omega);
            // (x2, y2, z2) is the unit vector at right angles to the start point within the
            // great-circle plane, so cos·start + sin·this walks along the arc.
            double x2 = (x1 - (x0 * cosO)) / sinO,
                y2 = (y1 - (y0 * cosO)) / sinO,
                z2 = (z1 - (z0 * cosO)) / sinO;

            var result = new GeoMultiLine();
            var line = new GeoLine();
            var nLine1 = new GeoLine();
            line.Coordinates.Add(new GeoCoordinate(fromPoint.X, fromPoint.Y));
            bool isCross = false;

            for (int i = 1; i <= count; i++)
            {
                // Count intermediate points are spaced evenly at i/(count+1) of omega, so count 3
                // places points at one quarter, half and three quarters of the arc.
                double cosT = Math.Cos(i * omega / (count + 1)),
                    sinT = Math.Sin(i * omega / (count + 1));

                double cx = (x0 * cosT) + (x2 * sinT),
                    cy = (y0 * cosT) + (y2 * sinT),
                    cz = (z0 * cosT) + (z2 * sinT);
                // Atan returns only ±90°; the quadrant fixes below bring longitude back to the
                // full ±180° range from the signs of cx and cy.
                var tempX = GeoConversion.ConvertToDegree(Math.Atan(cy / cx));
                if (cy < 0 && cx < 0)
                {
                    x = tempX - 180;
                }
                else if (cy > 0 && cx < 0)
                {
                    x = tempX + 180;
                }
                else
                {
                    x = tempX;
                }

                y = GeoConversion.ConvertToDegree(Math.Asin(cz));
                // A jump more than six times the previous step means the path has crossed the
                // ±180° meridian; points from there on go into a second line so no segment spans
                // the whole map.
                if (i > 2 && isCross == false)
                {
                    var l = Math.Sqrt(Math.Pow(line.Coordinates[i - 2].X - line.Coordinates[i - 3].X, 2) +
                     Math.Pow(line.Coordinates[i - 2].Y - line.Coordinates[i - 3].Y, 2));
                    if (Math.Sqrt(Math.Pow(x - line.Coordinates[i - 2].X, 2) + Math.Pow(y - line.Coordinates[i - 2].Y, 2)) > l * 6)
                    {
                        isCross = true;
                    }
                }

                if (isCross == false)
                {
                    line.Coordinates.Add(new GeoCoordinate(x, y));
                }
                else
                {
                    nLine1.Coordinates.Add(new GeoCoordinate(x, y));
                }
            }

            if (isCross == false)
            {
                line.Coordinates.Add(new GeoCoordinate(toPoint.X, toPoint.Y));
                result.Lines.Add(line);
            }
            else
            {
                nLine1.Coordinates.Add(new GeoCoordinate(toPoint.X, toPoint.Y));
                result.Lines.Add(line);
                result.Lines.Add(nLine1);
            }

            return result;
        }

        internal static GeoPoint GetCentroid(IEnumerable<GeoCoordinate> points)
        {
            // Null or empty input gives null instead of dividing by zero.
            if (points == null)
            {
                return null;
            }

            if (!points.Any())
            {
                return null;
            }

            var num = 0d;
            var num2 = 0d;
            var num3 = 0;
            
            foreach (var coord in points)
            {
                num += coord.X;
                num2 += coord.Y;
                num3++;
            }

            // This is the plain mean of the vertices; a repeated closing vertex of a ring counts
            // twice.
            num /= num3;
            num2 /= num3;
            return new GeoPoint(num, num2);
        }

        internal static void LoadWellKnownDataInternal<T>(byte[] wkb, Action<T> updateWith) where T : Geometry
        {
            // The cast throws when the parsed WKB is not of type T.
            var converted = (T)GeometryConversion.ConvertFromWkb(wkb);
            if (updateWith != null)
            {
                updateWith.Invoke(converted);
            }
        }

        internal static void LoadWellKnownDataInternal<T>(string wkt, Action<T> updateWith) where T : Geometry
        {
            var converted = (T)GeometryConversion.ConvertFromWkt(wkt);
            if (updateWith != null)
            {
                updateWith.Invoke(converted);
            }
        }

        internal static GeoBound Combine(IEnumerable<GeoCoordinate> coordinates)
        {
            // Starts at the extreme values so the first coordinate sets every edge; with no
            // coordinates the bound keeps MaxValue and MinValue edges.
            var left = double.MaxValue;
            var down = double.MaxValue;
            var right = double.MinValue;
            var up = double.MinValue;
            foreach (var coord in coordinates)
            {
                if (left > coord.X)
                {
                    left = coord.X;
                }

                if (down > coord.Y)
                {
                    down = coord.Y;
                }

                if (right < coord.X)
                {
                    right = coord.X;
                }

                if (up < coord.Y)
                {
                    up = coord.Y;
                }
            }

            // The argument order is left, up, right, down.
            return new GeoBound(left, up, right, down);
        }

        private static GeoCoordinate GetCoordinateFormWkt(string coordinateWkt)
        {
            var point = new GeoCoordinate();
            var startIndex = coordinateWkt.IndexOf("(", StringComparison.OrdinalIgnoreCase);
            var endIndex = coordinateWkt.Length;
            // The first space after the opening parenthesis splits X from Y, so the fragment must
            // be trimmed; a space after the type name, as in "POINT (1 2", is skipped.
            var spaceIndex = coordinateWkt.IndexOf(" ", startIndex + 1, StringComparison.OrdinalIgnoreCase);

            // Skips every '(' after the first so X starts after the innermost opening parenthesis;
            // "POLYGON((1 2" yields X text "1". Without a '(' the index is -1 and the scan starts
            // at the first character.
            while (coordinateWkt.Substring(startIndex + 1, 1) == "(")
            {
                startIndex++;
            }

            // Trims all trailing ')' so the last coordinate of a ring or part reads as a bare
            // number; "3 4))" leaves "3 4".
            while (coordinateWkt.Substring(endIndex - 1, 1) == ")")
            {
                endIndex--;
            }

            point.X = Convert.ToDouble(coordinateWkt.Substring(startIndex + 1, spaceIndex - startIndex - 1).Trim(), CultureInfo.InvariantCulture);
            point.Y = Convert.ToDouble(coordinateWkt.Substring(spaceIndex + 1, endIndex - spaceIndex - 1).Trim(), CultureInfo.InvariantCulture);
            return point;
        }

        private static string SetCoordinateToWkt(string coordinateWkt, GeoCoordinate coordinate)
        {
            var startIndex = coordinateWkt.IndexOf("(", StringComparison.OrdinalIgnoreCase);
            var endIndex = coordinateWkt.Length;

            while (coordinateWkt.Substring(startIndex + 1, 1) == "(")
            {
                startIndex++;
            }

            while (coordinateWkt.Substring(endIndex - 1, 1) == ")")
            {
                endIndex--;
            }

            string coord = string.Format("{0} {1}", coordinate.X.ToString(CultureInfo.InvariantCulture), coordinate.Y.ToString(CultureInfo.InvariantCulture));
            // Keeps the type name and opening parentheses before the new pair and the closing
            // parentheses after it, so the split fragments still join into the same WKT shape.
            return coordinateWkt.Substring(0, startIndex + 1).Trim() + coord + coordinateWkt.Substring(endIndex).Trim();
        }

        private static EndCapStyle ConvertToEndCapStyle(BufferCapMode bufferCapMode)
        {
            // Unknown cap modes fall through to Square.
            EndCapStyle endCapStyle = EndCapStyle.Flat;
            switch (bufferCapMode)
            {
                case BufferCapMode.Round:
                    endCapStyle = EndCapStyle.Round;
                    break;
                case BufferCapMode.Flat:
                    endCapStyle = EndCapStyle.Flat;
                    break;
                case BufferCapMode.Square:
                default:
                    endCapStyle = EndCapStyle.Square;
                    break;
            }

            return endCapStyle;
        }

        /// <summary>
        /// Visualifies the geometry under the specified scale, and then it is sure that the geometry can be drawn very well.
        /// </summary>
        /// <param name="geometry">The input.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="unit">The scale unit.</param>
        /// <param name="tolerance">The tolerance of precision. Default value is 1 resolution.</param>
        /// <returns>A geometry which drawn well under the specified scale.</returns>
        public static Geometry Visualify(Geometry geometry, double scale, GeoUnit unit, double tolerance = 1.0)
        {
            // Invalid input is returned unchanged instead of being thinned.
            if (!geometry.Validate().IsValid)
            {
                return geometry;
            }

            // Map scale becomes units per pixel, so the tolerance counts in pixels: 1.0 means a
            // vertex must move more than one pixel to be drawn.
            double resolution = GeoConversion.ConvertToResolution(scale, unit);
            return VisualifyGeometry(geometry, resolution, tolerance);
        }

        private static Geometry VisualifyGeometry(Geometry geometry, double resolution, double tolerance)
        {
            switch (geometry.WellKnownType)
            {
                case WellKnownType.Point:
                case WellKnownType.MultiPoint:
                    // Points carry no segments to thin, so they are returned as is.
                    return geometry;
                case WellKnownType.LineString:
                    return VisualifyLine((GeoLine)geometry, resolution, tolerance);
                case WellKnownType.Polygon:
                    return VisualifyPolygon((GeoPolygon)geometry, resolution, tolerance);
                case WellKnownType.MultiLineString:
                    return VisualifyMultiLine((GeoMultiLine)geometry, resolution, tolerance);
                case WellKnownType.MultiPolygon:
                    return VisualifyMultiPolygon((GeoMultiPolygon)geometry, resolution, tolerance);
                case WellKnownType.GeometryCollection:
                    return VisualifyGeometries((GeometryCollection)geometry, resolution, tolerance);
                default:
                    // Any other well known type cannot be thinned here and throws.
                    throw new NotSupportedException("Unsupport geometry.");
            }
        }

        private static GeometryCollection VisualifyGeometries(GeometryCollection geometry, double resolution, double tolerance)
        {
            var result = new GeometryCollection();
            for (int i = 0; i < geometry.Geometries.Count; i++)
            {
                result.Geometries.Add(VisualifyGeometry(geometry.Geometries[i], resolution, tolerance));
            }
            
            return result;
        }

        private static GeoMultiPolygon VisualifyMultiPolygon(GeoMultiPolygon geometry, double resolution, double tolerance)
        {
            var result = new GeoMultiPolygon();
            for (int i = 0; i < geometry.Polygons.Count; i++)
            {
                result.Polygons.Add(VisualifyPolygon(geometry.Polygons[i], resolution, tolerance));
            }

            return result;
        }

        private static GeoMultiLine VisualifyMultiLine(GeoMultiLine geometry, double resolution, double tolerance)
        {
            var result = new GeoMultiLine();
            for (int i = 0; i < geometry.Lines.Count; i++)
            {
                result.Lines.Add(VisualifyLine(geometry.Lines[i], resolution, tolerance));
            }

            return result;
        }

        private static GeoPolygon VisualifyPolygon(GeoPolygon geometry, double resolution, double tolerance)
        {
            var result = new GeoPolygon();
            result.OuterRing = VisualifyRing(geometry.OuterRing, resolution, tolerance);
            for (int i = 0; i < geometry.InnerRings.Count; i++)
            {
                result.InnerRings.Add(VisualifyRing(geometry.InnerRings[i], resolution, tolerance));
            }

            return result;
        }

        private static GeoRing VisualifyRing(GeoRing geometry, double resolution, double tolerance)
        {
            // Invalid rings are kept unchanged so a polygon keeps all its rings.
            if (!geometry.Validate().IsValid)
            {
                return geometry;
            }

            var result = new GeoRing();
            GeoCoordinate start = geometry.Coordinates[0].Clone();
            result.Coordinates.Add(start);
            for (int i = 1; i < geometry.Coordinates.Count; i++)
            {
                var current = geometry.Coordinates[i];
                double x = Math.Abs(current.X - start.X);
                double y = Math.Abs(current.Y - start.Y);
                // A ring vertex is kept when it moves more than the tolerance on either axis,
                // measured in resolution units; with resolution 2 and tolerance 1, a step of 3 in
                // X is kept and a step of 1.5 in both axes is dropped.
                if (x / resolution > tolerance || y / resolution > tolerance)
                {
                    result.Coordinates.Add(current.Clone());
                    // The next distance is measured from the last kept vertex, not from the
                    // previous input vertex, so slow drift of many small steps is kept once it
                    // adds up past the tolerance.
                    start = current;
                    VisualifyStraightSegments(result.Coordinates);
                }
            }

            // Closes the ring when thinning dropped the original closing vertex; this compares
            // references, and the first coordinate is a clone, so a closing copy is added unless
            // the last entry is that same clone.
            if (result.Coordinates.First() != result.Coordinates.Last())
            {
                result.Coordinates.Add(result.Coordinates.First().Clone());
            }

            // A ring needs at least four coordinates; a ring thinned to fewer is padded with
            // copies of the first one, giving a degenerate but well-formed ring.
            while (result.Coordinates.Count < 4)
            {
                result.Coordinates.Add(result.Coordinates.First().Clone());
            }

            return result;
        }

        private static GeoLine VisualifyLine(GeoLine geometry, double resolution, double tolerance)
        {
            var result = new GeoLine();
            GeoCoordinate start = geometry.Coordinates[0].Clone();
            result.Coordinates.Add(start);
            for (int i = 1; i < geometry.Coordinates.Count; i++)
            {
                var current = geometry.Coordinates[i];
                double x = Math.Abs(current.X - start.X);
                double y = Math.Abs(current.Y - start.Y);
                // A line vertex is kept when it moves more than the tolerance on either axis,
                // as for rings.
                if (x / resolution > tolerance || y / resolution > tolerance)
                {
                    result.Coordinates.Add(current.Clone());
                    start = current;
                    VisualifyStraightSegments(result.Coordinates);
                }
            }

            // A line needs at least two coordinates, so a line thinned to one point repeats it.
            while (result.Coordinates.Count < 2)
            {
                result.Coordinates.Add(result.Coordinates.Last().Clone());
            }

            return result;
        }

        private static void VisualifyStraightSegments(Collection<GeoCoordinate> result)
        {
            int count = result.Count;
            if (count > 2)
            {
                var coordOne = result[count - 3];
                var coordTwo = result[count - 2];
                var coordThree = result[count - 1];
                var oneAngle = Math.Atan2(coordTwo.Y - coordOne.Y, coordTwo.X - coordOne.X);
                double twoAngle = Math.Atan2(coordThree.Y - coordOne.Y, coordThree.X - coordOne.X);
                // The middle of the last three kept vertices is removed when the directions from
                // the first to the second and from the first to the third differ by under 0.001
                // radians, which merges nearly collinear runs. The comparison does not wrap at ±π.
                if (Math.Abs(oneAngle - twoAngle) < 0.001)
                {
                    result.RemoveAt(count - 2);
                }
            }
        }
        #endregion // private methods
    }
    #endregion // divider
}
