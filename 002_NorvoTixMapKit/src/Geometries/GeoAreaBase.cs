using System;
using System.Collections.Generic;
using System.Linq;

using NorvoTix.MapKit.Utilities;

using GeometryCollection = NorvoTix.MapKit.Topologies.GeometryCollection;
using Topology = NorvoTix.MapKit.Topologies;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the base class for all areal geometries.
    /// </summary>
    public abstract class GeoAreaBase : Geometry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeoAreaBase"/> class.
        /// </summary>
        protected GeoAreaBase()
            : base()
        {
        }

        #region Area

        /// <summary>
        /// Gets the area of the current geometry measured by meter based geometric units.
        /// </summary>
        /// <returns>The area.</returns>
        public double GetArea()
        {
            return GetArea(GeoUnit.Meter, AreaUnit.SquareMeters);
        }

        /// <summary>
        /// Gets the area of the current geometry measured by the specified geometric unit.
        /// </summary>
        /// <param name="sourceUnit">The geometric unit for measurement.</param>
        /// <returns>The area.</returns>
        public double GetArea(GeoUnit sourceUnit)
        {
            // Degree input has no square counterpart, so the area falls back to square kilometers;
            // other units map to their own square unit.
            if(sourceUnit == GeoUnit.Degree)
            {
                return GetArea(sourceUnit, AreaUnit.SquareKilometers);
            }
            return GetArea(sourceUnit, sourceUnit.ToSquareAreaUnit());
        }

        /// <summary>
        /// Gets the area of the current geometry with the specified source and target geometric areal units.
        /// </summary>
        /// <param name="sourceUnit">The geometric unit for measurement.</param>
        /// <param name="targetUnit">The unit that the result will be converted into.</param>
        /// <returns>The area.</returns>
        public double GetArea(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            return GetAreaCore(sourceUnit, targetUnit);
        }

        /// <summary>
        /// When overridden, gets the area of the current geometry with the specified source and target geometric units.
        /// </summary>
        /// <param name="sourceUnit">The geometric unit for measurement.</param>
        /// <param name="targetUnit">The unit that the result will be converted into.</param>
        /// <returns>The area.</returns>
        protected abstract double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit);

        #endregion

        #region API for interoperabilities

        /// <summary>
        /// Gets the all the polygons in current geometry.
        /// </summary>
        /// <returns>All the polygons.</returns>
        public abstract IEnumerable<GeoPolygon> ToPolygons();

        #endregion

        #region Union

        /// <summary>
        /// Gets that union geometry represents the union of two geometries.
        /// </summary>
        /// <param name="target">The geometry which takes part in the union with current object.</param>
        /// <returns>The geometry that union two geometries.</returns>
        public virtual GeoMultiPolygon Union(GeoAreaBase target)
        {
            // Both shapes go through the topology model, and the result is turned back into
            // polygons only; lines or points produced by the union are dropped.
            Topology.Geometry geometry = GeometryConversion.ToNts(this);
            Topology.Geometry targetGeometry = GeometryConversion.ToNts(target);

            Topology.Geometry unionGeometry = (Topology.Geometry)geometry.Union(targetGeometry);
            GeometryCollection geometryCollection = unionGeometry as GeometryCollection;

            GeoMultiPolygon geoUnionGeometry = null;
            // A collection result is flattened into one multipolygon, with multipolygon members
            // split into their polygons.
            if (geometryCollection != null && !geometryCollection.IsEmpty)
            {
                geoUnionGeometry = new GeoMultiPolygon();
                foreach (Topology.Geometry item in geometryCollection.Geometries)
                {
                    if (item.IsEmpty)
                    {
                        continue;
                    }

                    Geometry geoItem = GeometryConversion.FromNts(item);

                    if (item is Topology.Polygon)
                    {
                        geoUnionGeometry.Polygons.Add((GeoPolygon)geoItem);
                    }
                    else if (item is Topology.MultiPolygon)
                    {
                        GeoMultiPolygon geoItems = (GeoMultiPolygon)geoItem;
                        foreach (GeoPolygon geoValue in geoItems.Polygons)
                        {
                            geoUnionGeometry.Polygons.Add(geoValue);
                        }
                    }
                }

                // Null, not an empty multipolygon, means no area came out of the operation.
                if (geoUnionGeometry.Polygons.Count == 0)
                {
                    geoUnionGeometry = null;
                }
            }
            else if (unionGeometry != null && !unionGeometry.IsEmpty && unionGeometry is Topology.Polygon)
            {
                Geometry geoItem = GeometryConversion.FromNts(unionGeometry);
                geoUnionGeometry = new GeoMultiPolygon();
                geoUnionGeometry.Polygons.Add((GeoPolygon)geoItem);
            }

            return geoUnionGeometry;
        }

        #endregion

        #region Intersection

        /// <summary>
        /// Gets the intersection with other geometry.
        /// </summary>
        /// <param name="target">The target geometry to intersect.</param>
        /// <returns>The intersection geometry.</returns>
        public virtual GeoMultiPolygon GetIntersection(GeoAreaBase target)
        {
            Topology.Geometry geometry = GeometryConversion.ToNts(this);
            Topology.Geometry targetGeometry = GeometryConversion.ToNts(target);
            Topology.Geometry intersectionGeometry = (Topology.Geometry)geometry.Intersection((Topology.IGeometry)targetGeometry);
            GeometryCollection collection = intersectionGeometry as GeometryCollection;

            GeoMultiPolygon spatialIntersectionGeometry = null;

            // Same flattening as in Union: empty members are skipped and only polygonal members
            // are kept.
            if (collection != null && !collection.IsEmpty)
            {
                spatialIntersectionGeometry = new GeoMultiPolygon();
                foreach (Topology.Geometry item in collection.Geometries)
                {
                    if (item.IsEmpty)
                    {
                        continue;
                    }

                    Geometry geoItem = GeometryConversion.FromNts(item);

                    if (item is Topology.Polygon)
                    {
                        spatialIntersectionGeometry.Polygons.Add((GeoPolygon)geoItem);
                    }
                    else if (item is Topology.MultiPolygon)
                    {
                        GeoMultiPolygon geoItems = (GeoMultiPolygon)geoItem;
                        foreach (GeoPolygon geoValue in geoItems.Polygons)
                        {
                            spatialIntersectionGeometry.Polygons.Add(geoValue);
                        }
                    }
                }

                // An intersection that touches only along edges or points leaves no polygons and
                // gives null.
                if (spatialIntersectionGeometry.Polygons.Count == 0)
                {
                    spatialIntersectionGeometry = null;
                }
            }
            else if (intersectionGeometry != null && !intersectionGeometry.IsEmpty)
            {
                Geometry geoItem = GeometryConversion.FromNts(intersectionGeometry);

                // A multipolygon result is returned as converted; a line or point result falls
                // through both branches and gives null.
                if (intersectionGeometry is Topology.Polygon)
                {
                    spatialIntersectionGeometry = new GeoMultiPolygon();
                    spatialIntersectionGeometry.Polygons.Add((GeoPolygon)geoItem);
                }
                else if (intersectionGeometry is Topology.MultiPolygon)
                {
                    spatialIntersectionGeometry = (GeoMultiPolygon)geoItem;
                }
            }

            return spatialIntersectionGeometry;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Simplifies the geometry with specified tolerance.
        /// </summary>
        /// <param name="tolerance">The tolerance for geomety simplification. When the geometry is in geographical space (lon, lat degree),
        /// the value is in degree unit. Otherwise it is in meter unit.</param>
        /// <param name="simplificationType">The geometry simplification type.</param>
        /// <returns>Simplified geometry.</returns>
        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            // The tolerance must be positive; it is in degrees for geographic data and meters
            // otherwise.
            ValidationHelper.RequirePositive(tolerance, "tolerance");

            Topology.Geometry geometry = GeometryConversion.ToNts(this);
            Topology.IGeometry resultGeometry = null;

            if (simplificationType == SimplificationType.DouglasPeucker)
            {
                resultGeometry = Topology.DouglasPeuckerSimplifier.Simplify(geometry, tolerance);
            }
            else if (simplificationType == SimplificationType.VisvalingamWhyatt)
            {
                resultGeometry = Topology.VWSimplifier.Simplify(geometry, tolerance);
            }
            else
            {
                // Any type other than the two named ones uses the topology-preserving simplifier.
                resultGeometry = Topology.TopologyPreservingSimplifier.Simplify(geometry, tolerance);
            }

            GeoMultiPolygon geoResultGeometry = null;
            if (resultGeometry != null && !resultGeometry.IsEmpty)
            {
                if (resultGeometry is Topology.Polygon
                    || resultGeometry is Topology.MultiPolygon)
                {
                    GeoAreaBase geoItem = (GeoAreaBase)GeometryConversion.FromNts((Topology.Geometry)resultGeometry);
                    if (geoItem is GeoPolygon)
                    {
                        geoResultGeometry = new GeoMultiPolygon();
                        geoResultGeometry.Polygons.Add((GeoPolygon)geoItem);
                    }
                    else if (geoItem is GeoMultiPolygon)
                    {
                        geoResultGeometry = (GeoMultiPolygon)geoItem;
                    }
                }
                else if (resultGeometry is Topology.GeometryCollection)
                {
                    geoResultGeometry = new GeoMultiPolygon();
                    GeometryCollection collection = resultGeometry as GeometryCollection;
                    CollectPolygons(geoResultGeometry, collection);

                    // If nothing polygonal survives simplification the result is null, not an
                    // empty shape.
                    if (geoResultGeometry.Polygons.Count == 0)
                    {
                        geoResultGeometry = null;
                    }
                }
            }

            return geoResultGeometry;
        }

        /// <summary>
        /// Collects all polygons into polygon collection.
        /// </summary>
        /// <param name="polygons">The target collection of polygons.</param>
        /// <param name="collection">The geometry collection which will be extracted.</param>
        private static void CollectPolygons(GeoMultiPolygon polygons, GeometryCollection collection)
        {
            foreach (Topology.IGeometry geometry in collection.Geometries)
            {
                if (geometry is GeometryCollection)
                {
                    CollectPolygons(polygons, (GeometryCollection)geometry);
                }
                else if (geometry is Topology.Polygon)
                {
                    polygons.Polygons.Add((GeoPolygon)GeometryConversion.FromNts((Topology.Geometry)geometry));
                }
                else if (geometry is Topology.MultiPolygon)
                {
                    GeoMultiPolygon multiPOlygon = (GeoMultiPolygon)GeometryConversion.FromNts((Topology.Geometry)geometry);
                    foreach (GeoPolygon geoPolygon in multiPOlygon.Polygons)
                    {
                        polygons.Polygons.Add(geoPolygon);
                    }
                }
                else if (geometry is Topology.LineString)
                {
                    GeoLine geoLine = (GeoLine)GeometryConversion.FromNts((Topology.Geometry)geometry);
                    // A closed line needs more than three points to be a ring, e.g. A-B-C-A has
                    // four with first equal to last; anything shorter or open is dropped.
                    if (geoLine.Coordinates.Count > 3)
                    {
                        GeoCoordinate firstCoordinate = geoLine.Coordinates.First();
                        GeoCoordinate lastCoordinate = geoLine.Coordinates.Last();

                        if (firstCoordinate.Equals(lastCoordinate))
                        {
                            GeoRing geoRing = new GeoRing(geoLine.Coordinates);
                            GeoPolygon geoPolygon = new GeoPolygon(geoRing);
                            polygons.Polygons.Add(geoPolygon);
                        }
                    }
                }
            }

        }

        #endregion

        #region Segments

        /// <summary>
        /// Gets the collection of line segments.
        /// </summary>
        /// <returns>The collection of segments.</returns>
        public abstract IEnumerable<GeoLineSegment> GetSegments();

        #endregion

        #region Perimeter

        /// <summary>
        /// Gets the perimeter of the geometry.
        /// </summary>
        /// <returns>The perimeter.</returns>
        public double GetPerimeter()
        {
            return GetPerimeter(GeoUnit.Meter, LengthUnit.Meter);
        }

        /// <summary>
        /// Gets the perimeter of the geometry.
        /// </summary>
        /// <param name="sourceUnit">The geometric unit for measurement.</param>
        /// <returns>The perimeter.</returns>
        public double GetPerimeter(GeoUnit sourceUnit)
        {
            // As with area, degree input falls back to kilometers; other units measure in their
            // own length unit.
            if (sourceUnit == GeoUnit.Degree)
            {
                return GetPerimeter(sourceUnit, LengthUnit.Kilometer);
            }

            return GetPerimeter(sourceUnit, sourceUnit.ToLengthUnit());
        }

        /// <summary>
        /// Gets the perimeter of the geometry.
        /// </summary>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="targetUnit">The unit that the result will be converted into.</param>
        /// <returns>The perimeter.</returns>
        public double GetPerimeter(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            return GetPerimeterCore(sourceUnit, targetUnit);
        }

        /// <summary>
        /// When overridden, gets the perimeter of the geometry.
        /// </summary>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="targetUnit">The unit that the result will be converted into.</param>
        /// <returns>The perimeter.</returns>
        protected abstract double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit);

        #endregion
    }
}
