using System;
using System.Collections.Generic;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;
using Geometry = NorvoTix.MapKit.Geometries.Geometry;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents an object that project geometry to and from another spatial reference.
    /// </summary>
    public abstract class Projection : IStorable
    {
        #region Fields
        private SpatialReference sourceSpatialReference;
        private SpatialReference targetSpatialReference;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Projection"/> class.
        /// </summary>
        /// <param name="sourceSpatialReference">The source spatial reference.</param>
        /// <param name="targetSpatialReference">The target spatial reference.</param>
        protected Projection(SpatialReference sourceSpatialReference, SpatialReference targetSpatialReference)
        {
            this.sourceSpatialReference = sourceSpatialReference;
            this.targetSpatialReference = targetSpatialReference;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        ///  Gets or sets the source spatial reference.
        /// </summary>
        /// <value>The spatial reference.</value>
        public virtual SpatialReference SourceSpatialReference
        {
            get { return sourceSpatialReference; }
            set { sourceSpatialReference = value; }
        }

        /// <summary>
        /// Gets or sets the target spatial reference.
        /// </summary>
        /// <value>The spatial reference.</value>
        public virtual SpatialReference TargetSpatialReference
        {
            get { return targetSpatialReference; }
            set { targetSpatialReference = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Projection"/> can reproject.
        /// </summary>
        /// <value><c>true</c> if this instance can reproject; otherwise, <c>false</c>.</value>
        public virtual bool CanReproject { get { return true; } }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts the specified geometry from the local spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="geometry">The geometry to convert.</param>
        /// <returns>Geometry.</returns>
        public Geometry ConvertToSource(Geometry geometry)
        {
            return ConvertInternal(geometry, false);
        }

        /// <summary>
        /// Converts the specified geometry from the source spatial reference to the specified spatial reference.
        /// </summary>
        /// <param name="geometry">The geometry to convert.</param>
        /// <returns>Geometry.</returns>
        public Geometry ConvertToTarget(Geometry geometry)
        {
            return ConvertInternal(geometry, true);
        }

        /// <summary>
        /// Converts the specified feature from the local spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="feature">The feature to convert.</param>
        /// <returns>Feature.</returns>
        public Feature ConvertToSource(Feature feature)
        {
            Geometry dstGeometry = ConvertToSource(feature.Geometry);
            var fieldValues = new Dictionary<string, string>();
            // The field values go into a new dictionary so the returned feature does not share its
            // map with the input; duplicate keys would throw here.
            foreach (var fieldValue in feature.FieldValues)
            {
                fieldValues.Add(fieldValue.Key, fieldValue.Value);
            }
            return new Feature(dstGeometry, feature.Id, fieldValues);
        }

        /// <summary>
        /// Converts the specified bound from the source spatial reference to the specified spatial reference.
        /// </summary>
        /// <param name="bound">The bound to convert.</param>
        /// <returns>GeoBound.</returns>
        public GeoBound ConvertToTarget(GeoBound bound)
        {
            var resultBound = bound;
            if (CanReproject)
            {
                GeoCoordinate[] srcCoordinates;
                // The bound is reprojected as a cloud of sampled points, not just its two corners,
                // because straight edges in one reference can bow in another.
                GetEdgeCoordinatesFromRectangle(bound, 20, out srcCoordinates);
                var dstCoordinates = ConvertToTargetCore(srcCoordinates);
                resultBound = GetBound(dstCoordinates);
            }
            // GetBound builds a new bound without an Id, so the caller's Id is copied back; when
            // CanReproject is false the same bound is returned unchanged.
            resultBound.Id = bound.Id;
            return resultBound;
        }

        /// <summary>
        /// Converts the specified bound from the local spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="bound">The bound to convert.</param>
        /// <returns>GeoBound.</returns>
        public GeoBound ConvertToSource(GeoBound bound)
        {
            var resultBound = bound;
            if (CanReproject)
            {
                GeoCoordinate[] srcCoordinates;
                GetEdgeCoordinatesFromRectangle(bound, 20, out srcCoordinates);
                var dstCoordinates = ConvertToSourceCore(srcCoordinates);
                resultBound = GetBound(dstCoordinates);
            }
            // Same as the target direction: the Id is restored because GetBound makes a fresh
            // bound.
            resultBound.Id = bound.Id;
            return resultBound;
        }

        /// <summary>
        /// Converts the specified point from the source spatial reference to the specified spatial reference.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        /// <returns>GeoPoint.</returns>
        public GeoPoint ConvertToTarget(GeoPoint point)
        {
            // This goes through the public array overload, while ConvertToSource(GeoPoint) calls
            // the core method directly; both return only the first converted coordinate.
            return new GeoPoint(ConvertToTarget(new[] { new GeoCoordinate(point) })[0])
            {
                Id = point.Id
            };
        }

        /// <summary>
        /// Converts the specified point from the local spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        /// <returns>GeoPoint.</returns>
        public GeoPoint ConvertToSource(GeoPoint point)
        {
            return new GeoPoint(ConvertToSourceCore(new[] { new GeoCoordinate(point) })[0])
            {
                Id = point.Id
            };
        }

        /// <summary>
        /// Converts the specified coordinates from the source spatial reference to the specified spatial reference.
        /// </summary>
        /// <param name="coordinates">The coordinates to convert.</param>
        /// <returns>The converted coordinates.</returns>
        public GeoCoordinate[] ConvertToTarget(IEnumerable<GeoCoordinate> coordinates)
        {
            return ConvertToTargetCore(coordinates);
        }

        /// <summary>
        /// Converts the specified coordinates from the local spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="coordinates">The coordinates to convert.</param>
        /// <returns>The converted coordinates.</returns>
        public GeoCoordinate[] ConvertToSource(IEnumerable<GeoCoordinate> coordinates)
        {
            // Null input gives null back here, but ConvertToTarget passes null straight to
            // ConvertToTargetCore.
            if (coordinates == null)
            {
                return null;
            }
            return ConvertToSourceCore(coordinates);
        }

        /// <summary>
        /// Converts the specified feature from the source spatial reference to the specified spatial reference.
        /// </summary>
        /// <param name="feature">The feature to convert.</param>
        /// <returns>Feature.</returns>
        public Feature ConvertToTarget(Feature feature)
        {
            Geometry dstGeometry = ConvertToTarget(feature.Geometry);
            var fieldValues = new Dictionary<string, string>();
            // The new feature gets its own dictionary rather than the input's map.
            foreach (var fieldValue in feature.FieldValues)
            {
                fieldValues.Add(fieldValue.Key, fieldValue.Value);
            }
            return new Feature(dstGeometry, feature.Id, fieldValues);
        }

        /// <summary>
        /// isForward picks the public array overloads, so the source direction keeps their null
        /// check on the coordinates.
        /// </summary>
        private Geometry ConvertInternal(Geometry geometry, bool isForward)
        {
            Func<IEnumerable<GeoCoordinate>, GeoCoordinate[]> convertCoordinatesFunc = isForward
                ? (Func<IEnumerable<GeoCoordinate>, GeoCoordinate[]>)ConvertToTarget
                : ConvertToSource;
            return ConvertInternal(geometry, convertCoordinatesFunc);
        }

        /// <summary>
        /// Rebuilds each geometry from its reprojected vertices and recurses for multi-part and
        /// collection types, keeping the nesting of the input.
        /// </summary>
        private Geometry ConvertInternal(Geometry geometry, Func<IEnumerable<GeoCoordinate>, GeoCoordinate[]> convertCoordinatesFunc)
        {
            Geometry dstGeometry = null;
            switch (geometry.WellKnownType)
            {
                case WellKnownType.Point:
                    dstGeometry = new GeoPoint(convertCoordinatesFunc(geometry.GetVertices()).First());
                    break;
                case WellKnownType.LineString:
                    var lineString = new GeoLine();
                    convertCoordinatesFunc(((GeoLine)geometry).Coordinates).ForEach(item => lineString.Coordinates.Add(item));
                    dstGeometry = lineString;
                    break;
                case WellKnownType.Polygon:
                    // Only the first polygon from ToPolygons is converted; any further polygons it
                    // returns are not carried over.
                    var srcPolygon = ((GeoAreaBase)geometry).ToPolygons().First();
                    var polygon = new GeoPolygon();
                    polygon.OuterRing = new GeoRing(convertCoordinatesFunc(srcPolygon.OuterRing.Coordinates));
                    srcPolygon.InnerRings.ForEach(innerRing => polygon.InnerRings.Add(new GeoRing(convertCoordinatesFunc(innerRing.Coordinates))));
                    dstGeometry = polygon;
                    break;
                case WellKnownType.MultiPoint:
                    var multiPoint = new GeoMultiPoint();
                    convertCoordinatesFunc(geometry.GetVertices()).ForEach(item => multiPoint.Points.Add(new GeoPoint(item)));
                    dstGeometry = multiPoint;
                    break;
                case WellKnownType.MultiLineString:
                    var multiLine = new GeoMultiLine();
                    foreach (var geoLine in ((GeoMultiLine)geometry).Lines)
                    {
                        multiLine.Lines.Add((GeoLine)ConvertInternal(geoLine, convertCoordinatesFunc));
                    }
                    dstGeometry = multiLine;
                    break;
                case WellKnownType.MultiPolygon:
                    var multiPolygon = new GeoMultiPolygon();
                    foreach (var geoPolygon in ((GeoMultiPolygon)geometry).Polygons)
                    {
                        multiPolygon.Polygons.Add((GeoPolygon)ConvertInternal(geoPolygon, convertCoordinatesFunc));
                    }
                    dstGeometry = multiPolygon;
                    break;
                case WellKnownType.GeometryCollection:
                    var newGeometryCollection = new GeometryCollection();
                    foreach (var geo in ((GeometryCollection)geometry).Geometries)
                    {
                        newGeometryCollection.Geometries.Add(ConvertInternal(geo, convertCoordinatesFunc));
                    }
                    dstGeometry = newGeometryCollection;
                    break;
                // Unknown and unhandled types leave dstGeometry null, so the Id assignment below
                // throws NullReferenceException for them.
                case WellKnownType.Unknown:
                    break;
                default:
                    break;
            }
            dstGeometry.Id = geometry.Id;
            return dstGeometry;
        }

        /// <summary>
        /// An empty array leaves the extremes at their starting values, giving minX =
        /// double.MaxValue and maxX = double.MinValue, an inverted bound.
        /// </summary>
        private GeoBound GetBound(GeoCoordinate[] coordinates)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            for (int i = 0; i < coordinates.Length; i++)
            {
                var coordinate = coordinates[i];
                minX = minX < coordinate.X ? minX : coordinate.X;
                minY = minY < coordinate.Y ? minY : coordinate.Y;
                maxX = maxX > coordinate.X ? maxX : coordinate.X;
                maxY = maxY > coordinate.Y ? maxY : coordinate.Y;
            }
            return new GeoBound(
                minX,
                minY,
                maxX,
                maxY);
        }

        /// <summary>
        /// Samples a grid of points across the whole rectangle, corners and edges included, so a
        /// curved reprojection of the edges is still covered by the resulting bound. With 20 steps
        /// per side the loops visit 21 x values and 21 y values, 441 points in all.
        /// </summary>
        private static void GetEdgeCoordinatesFromRectangle(GeoBound bound, int pointCountBySide, out GeoCoordinate[] valueArray)
        {
            var list = new List<GeoCoordinate>();
            // The floor of 0.00000001 keeps a zero-width or zero-height bound from giving a zero
            // step, which would never advance the loop.
            var xStep = Math.Max(bound.Width / pointCountBySide, 0.00000001);
            var yStep = Math.Max(bound.Height / pointCountBySide, 0.00000001);

            // Each step is rounded to 8 decimals so accumulated floating error does not add or
            // drop the last column; the half-step limit makes the right edge itself get sampled
            // without a rounded step landing past it.
            for (var x = bound.UpperLeft.X; x < bound.LowerRight.X + xStep / 2; x = Math.Round(x + xStep, 8))
            {
                // Y runs downward from the upper edge, so this relies on UpperLeft.Y being greater
                // than or equal to LowerRight.Y.
                for (var y = bound.UpperLeft.Y; y > bound.LowerRight.Y - yStep / 2; y = Math.Round(y - yStep, 8))
                {
                    list.Add(new GeoCoordinate(x, y));
                }
            }

            valueArray = list.ToArray();
        }

        /// <summary>
        /// Initializes an object using the state parameter.
        /// </summary>
        /// <param name="state">The state that contains information used to initialize the object.</param>
        public virtual void LoadFromXml(XElement state)
        {
            // A missing element falls back to SRID 4326 for both references, so a loaded
            // projection always has a source and a target.
            SourceSpatialReference = StorageHelper.ReadStorable<SpatialReference>(state, "SourceSpatialReference", () => SpatialReference.ParseSrid(4326));
            TargetSpatialReference = StorageHelper.ReadStorable<SpatialReference>(state, "TargetSpatialReference", () => SpatialReference.ParseSrid(4326));
        }

        /// <summary>
        /// Saves the references as a state object.
        /// </summary>
        /// <returns>XElement.</returns>
        public virtual XElement SaveAsXml()
        {
            XElement root = StorageHelper.CreateObjectRoot(this, "Projection");
            StorageHelper.AppendStorable(root, "SourceSpatialReference", SourceSpatialReference);
            StorageHelper.AppendStorable(root, "TargetSpatialReference", TargetSpatialReference);

            return root;
        }

        /// <summary>
        /// Converts the specified coordinates from the source spatial reference to the target spatial reference.
        /// </summary>
        /// <param name="coordinates">The coordinates to be converted.</param>
        /// <returns>The converted coordinates.</returns>
        protected abstract GeoCoordinate[] ConvertToTargetCore(IEnumerable<GeoCoordinate> coordinates);

        /// <summary>
        /// Converts the specified coordinates from the target spatial reference to the source spatial reference.
        /// </summary>
        /// <param name="coordinates">The coordinates to be converted.</param>
        /// <returns>The converted coordinates.</returns>
        protected abstract GeoCoordinate[] ConvertToSourceCore(IEnumerable<GeoCoordinate> coordinates);
        #endregion Methods
    }
}
