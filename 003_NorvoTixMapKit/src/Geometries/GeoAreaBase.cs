using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Simplify;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the base class for areal spatial geometries, e.g. GeoPolygon, GeoMultipolygon, GeoRing, GeoBound, GeoEllipse and etc.
    /// </summary>
    public abstract class GeoAreaBase : Geometry
    {
        /// <summary>
        /// Gets the area of the areal spatial geometry in square meters, assuming that the length unit of geometry is in meters.
        /// If you have not setted the length unit of the coordinate system,
        /// please use the overrided GetArea method, in which a sourceUnit representing the length unit of geometry can be provided.
        /// </summary>
        /// <returns>The area of the area spatial geometry.</returns>
        public double GetArea()
        {
            // The geometry's coordinates are treated as meters whatever its real unit.
            return GetArea(GeoUnit.Meter, AreaUnit.SquareMeters);
        }

        /// <summary>
        /// Gets the area of the areal spatial geometry, in square kilometers for degrees and otherwise in the area unit matching the source unit.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <returns>The area of the areal spatial geometry.</returns>
        public double GetArea(GeoUnit sourceUnit)
        {
            // Degree input is reported in square kilometers, because no area unit matches a
            // degree.
            if (sourceUnit == GeoUnit.Degree)
            {
                return GetArea(sourceUnit, AreaUnit.SquareKilometers);
            }

            AreaUnit targetUnit = MeasurementUtils.ConvertToAreaUnit(sourceUnit);
            return GetArea(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Gets the area of the areal geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target area unit of the returning area.</param>
        /// <returns>The area of the areal spatial geometry.</returns>
        public double GetArea(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            // GeoAreaBase exposes three GetArea overloads, and each of them ends in this one core
            // call.
            return GetAreaCore(sourceUnit, targetUnit);
        }

        /// <summary>
        /// This method returns the geometric union of this area spatial geometry with another area spatial geometry, without altering the current geometry.
        /// </summary>
        /// <param name="target">The target geometry, which is the other input geometry.</param>
        public virtual GeoMultiPolygon Union(GeoAreaBase target)
        {
            // Both shapes are converted to the Topologies model so that its overlay operation can
            // run. The result is built fresh, so neither input is changed.
            NetTopologySuite.Geometries.Geometry thisGeometry = GeometryConversion.ConvertToNts(this);
            NetTopologySuite.Geometries.Geometry targetGeometry = GeometryConversion.ConvertToNts(target);
            var union = thisGeometry.Union(targetGeometry);

            NetTopologySuite.Geometries.GeometryCollection combinedGeometryCollection = union as NetTopologySuite.Geometries.GeometryCollection;
            GeoMultiPolygon geoMultiPolygon = null;
            // A collection result is flattened into one multipolygon that keeps only polygon
            // parts. Lines and points produced by the union are dropped.
            if (combinedGeometryCollection != null && !combinedGeometryCollection.IsEmpty)
            {
                geoMultiPolygon = new GeoMultiPolygon();
                foreach (NetTopologySuite.Geometries.Geometry t in combinedGeometryCollection.Geometries)
                {
                    if (!t.IsEmpty)
                    {
                        var returnGeometry = GeometryConversion.ConvertFromNts(t);

                        if (t is Polygon)
                        {
                            geoMultiPolygon.Polygons.Add((GeoPolygon) returnGeometry);
                        }
                        else if (t is MultiPolygon)
                        {
                            foreach (var polygon in ((GeoMultiPolygon) returnGeometry).Polygons)
                            {
                                geoMultiPolygon.Polygons.Add(polygon);
                            }
                        }
                    }
                }
                // A collection that held no polygon gives null, not an empty multipolygon.
                if (geoMultiPolygon.Polygons.Count == 0)
                {
                    geoMultiPolygon = null;
                }
            }
            else if (union != null && !union.IsEmpty && union is Polygon)
            {
                GeoPolygon returnGeometry = (GeoPolygon) GeometryConversion.ConvertFromNts(union);
                geoMultiPolygon = new GeoMultiPolygon();
                geoMultiPolygon.Polygons.Add(returnGeometry);
            }

            return geoMultiPolygon;
        }

        /// <summary>
        /// This method returns the intersection of this area spatial geometry with another area spatial geometry, without altering the current geometry.
        /// </summary>
        /// <param name="target">The target geometry, which is the other input geometry.</param>
        public virtual GeoMultiPolygon GetIntersection(GeoAreaBase target)
        {
            // Both shapes are converted to the Topologies model; neither input is changed.
            NetTopologySuite.Geometries.Geometry currentGeometry = GeometryConversion.ConvertToNts(this);
            NetTopologySuite.Geometries.Geometry targetGeometry = GeometryConversion.ConvertToNts(target);

            var intersectionGeometry = currentGeometry.Intersection(targetGeometry);

            NetTopologySuite.Geometries.GeometryCollection combinedGeometryCollection = intersectionGeometry as NetTopologySuite.Geometries.GeometryCollection;
            GeoMultiPolygon geoMultiPolygon = null;
            // If the shapes only touch, the parts can be lines or points, and those are skipped,
            // so the result can be null.
            if (combinedGeometryCollection != null && !combinedGeometryCollection.IsEmpty)
            {
                geoMultiPolygon = new GeoMultiPolygon();
                foreach (NetTopologySuite.Geometries.Geometry t in combinedGeometryCollection.Geometries)
                {
                    if (!t.IsEmpty)
                    {
                        var returnGeometry = GeometryConversion.ConvertFromNts(t);

                        if (t is Polygon)
                        {
                            geoMultiPolygon.Polygons.Add((GeoPolygon) returnGeometry);
                        }
                        else if (t is MultiPolygon)
                        {
                            foreach (var polygon in ((GeoMultiPolygon) returnGeometry).Polygons)
                            {
                                geoMultiPolygon.Polygons.Add(polygon);
                            }
                        }
                    }
                }
                if (geoMultiPolygon.Polygons.Count == 0)
                {
                    geoMultiPolygon = null;
                }
            }
            else if (intersectionGeometry != null && !intersectionGeometry.IsEmpty)
            {
                Geometry returnGeometry = GeometryConversion.ConvertFromNts(intersectionGeometry);

                if (intersectionGeometry is Polygon)
                {
                    geoMultiPolygon = new GeoMultiPolygon();
                    geoMultiPolygon.Polygons.Add((GeoPolygon) returnGeometry);
                }
                else if (intersectionGeometry is MultiPolygon)
                {
                    geoMultiPolygon = (GeoMultiPolygon) returnGeometry;
                }
            }
            return geoMultiPolygon;
        }

        /// <summary>
        /// Simplifies the geometry using the specified simplification algorithm.
        /// </summary>
        /// <param name="tolerance">The distance tolerance:it is the value used such that any vertices which have an effect less than this value are removed.</param>
        /// <param name="simplificationType">The simplification algorithm.</param>
        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            // A tolerance of zero or less fails this check before any conversion takes place.
            ValidationHelper.CheckNumberIsLargerThanZero(tolerance, "tolerance");

            NetTopologySuite.Geometries.Geometry simplifiedGeometry = GeometryConversion.ConvertToNts(this);

            NetTopologySuite.Geometries.Geometry v;

            // Any simplification type other than these two falls back to the topology-preserving
            // simplifier.
            if (simplificationType == SimplificationType.DouglasPeucker)
            {
                v = DouglasPeuckerSimplifier.Simplify(simplifiedGeometry, tolerance);
            }
            else if (simplificationType == SimplificationType.VisvalingamWhyatt)
            {
                v = VWSimplifier.Simplify(simplifiedGeometry, tolerance);
            }
            else
            {
                v = TopologyPreservingSimplifier.Simplify(simplifiedGeometry, tolerance);
            }

            // The result is always a multipolygon or null. A single polygon is wrapped so the
            // caller gets one shape type.
            GeoMultiPolygon returnMultipolygon = null;
            if (v != null && !v.IsEmpty)
            {
                if (v is Polygon || v is MultiPolygon)
                {
                    GeoAreaBase returnGeometry = (GeoAreaBase) GeometryConversion.ConvertFromNts(v);
                    if (returnGeometry is GeoPolygon)
                    {
                        returnMultipolygon = new GeoMultiPolygon();
                        returnMultipolygon.Polygons.Add((GeoPolygon) returnGeometry);
                    }
                    else if (returnGeometry is GeoMultiPolygon)
                    {
                        returnMultipolygon = (GeoMultiPolygon) returnGeometry;
                    }
                }
                else if (v is NetTopologySuite.Geometries.GeometryCollection)
                {
                    returnMultipolygon = new GeoMultiPolygon();
                    NetTopologySuite.Geometries.GeometryCollection geometryCollection = v as NetTopologySuite.Geometries.GeometryCollection;
                    AddPolygonsFromGeometryCollection(returnMultipolygon, geometryCollection);
                    // When simplification leaves no polygon, null is returned rather than an empty
                    // multipolygon.
                    if (returnMultipolygon.Polygons.Count == 0)
                    {
                        returnMultipolygon = null;
                    }
                }
            }

            return returnMultipolygon;
        }

        /// <summary>
        /// Gets the perimeter of the spatial geometry in meters, assuming that the length unit of geometry is in meters. 
        /// If you have not set the length unit of the coordinate system,
        /// please use the overrided GetPerimeter method, in which a sourceUnit representing the length unit of geometry can be provided.
        /// </summary>
        public double GetPerimeter()
        {
            // The geometry's coordinates are treated as meters whatever its real unit.
            return GetPerimeter(GeoUnit.Meter, LengthUnit.Meter);
        }

        /// <summary>
        /// Gets the perimeter of the spatial geometry, in kilometers for degrees and otherwise in the length unit matching the source unit.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        public double GetPerimeter(GeoUnit sourceUnit)
        {
            // Degree input is reported in kilometers, because no length unit matches a degree.
            if (sourceUnit == GeoUnit.Degree)
            {
                return GetPerimeter(sourceUnit, LengthUnit.Kilometer);
            }

            LengthUnit targetUnit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
            return GetPerimeter(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Gets the perimeter of the spatial geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target length unit of the returning perimeter.</param>
        /// <returns></returns>
        public double GetPerimeter(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            return GetPerimeterCore(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Gets the area of the areal spatial geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target area unit of the returning area.</param>
        /// <returns></returns>
        protected abstract double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit);

        /// <summary>
        /// Converts to polygon collection.
        /// </summary>
        public abstract IEnumerable<GeoPolygon> ToPolygons();

        /// <summary>
        /// Gets the perimeter of the spatial geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target length unit of the returning perimeter.</param>
        protected abstract double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit);

        /// <summary>
        /// Gets all the segments of this geographic area.
        /// </summary>
        /// <returns>A collection of GeoLines representing all the segments.</returns>
        public abstract IEnumerable<GeoLineSegment> GetSegments();

        /// <summary>
        /// Nested collections are walked recursively, so polygons at any depth are collected.
        /// </summary>
        private static void AddPolygonsFromGeometryCollection(GeoMultiPolygon returnMultipolygon,
            NetTopologySuite.Geometries.GeometryCollection geometryCollection)
        {
            foreach (NetTopologySuite.Geometries.Geometry t in geometryCollection.Geometries)
            {
                if (t is NetTopologySuite.Geometries.GeometryCollection)
                {
                    AddPolygonsFromGeometryCollection(returnMultipolygon, (NetTopologySuite.Geometries.GeometryCollection) t);
                }
                else if (t is Polygon)
                {
                    returnMultipolygon.Polygons.Add((GeoPolygon) GeometryConversion.ConvertFromNts(t));
                }
                else if (t is MultiPolygon)
                {
                    foreach (var polygon in ((GeoMultiPolygon) GeometryConversion.ConvertFromNts(t)).Polygons)
                    {
                        returnMultipolygon.Polygons.Add(polygon);
                    }
                }
                else if (t is LineString)
                {
                    GeoLine geoLine = (GeoLine) GeometryConversion.ConvertFromNts(t);
                    // A closed ring needs at least four coordinates with the first equal to the
                    // last. For example, a triangle is A, B, C, A. Shorter lines and open lines
                    // are dropped.
                    if (geoLine.Coordinates.Count > 3)
                    {
                        GeoCoordinate startCoordinate = geoLine.Coordinates.First();
                        GeoCoordinate endCoordinate = geoLine.Coordinates.Last();

                        if (startCoordinate.Equals(endCoordinate))
                        {
                            GeoPolygon geoPolygon = new GeoPolygon(new GeoRing(geoLine.Coordinates));
                            returnMultipolygon.Polygons.Add(geoPolygon);
                        }
                    }
                }
            }
        }
    }
}
