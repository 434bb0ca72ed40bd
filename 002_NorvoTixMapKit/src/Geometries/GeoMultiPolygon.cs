/*
 * Represents an area as a list of polygons and answers area, length, bound and spatial queries by
 * combining the answers of each polygon. Polygons reach the list through the constructors, or
 * through Fill, which parses text or binary input and calls FillFrom to replace the contents. Area
 * and perimeter are sums, while vertices, segments and crossing points are concatenations.
 * Contains needs one polygon to hold the target. Distance and closest-point queries first test for
 * intersection and otherwise use the nearest polygon. Transforms move each polygon in place.
 */
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents an area made of a collection of polygons.
    /// </summary>
    public class GeoMultiPolygon : GeoAreaBase
    {
        /// <summary>
        /// Backing list returned as-is by Polygons and ToPolygons; it stores the passed polygon
        /// objects themselves, so edits made through either path change this multipolygon.
        /// </summary>
        Collection<GeoPolygon> polygons;

        /// <summary>
        /// Constructor
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPolygon()
            : this((IEnumerable<GeoPolygon>)null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="polygons">Polygons the multipolygon contains</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPolygon(IEnumerable<GeoPolygon> polygons)
        {
            // Created even when the argument is null, which gives an empty multipolygon.
            this.polygons = new Collection<GeoPolygon>();

            if (polygons != null)
            {
                foreach (var p in polygons)
                    this.polygons.Add(p);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wkt">A well-known text representation of multipolygon</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPolygon(string wkt)
        {
            // Must exist before Fill runs, since FillFrom clears and refills it.
            this.polygons = new Collection<GeoPolygon>();

            Fill<GeoMultiPolygon>(wkt, FillFrom);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wkb">A well-known binary representation of multipolygon</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPolygon(byte[] wkb)
        {
            this.polygons = new Collection<GeoPolygon>();

            Fill<GeoMultiPolygon>(wkb, FillFrom);
        }

        /// <summary>
        /// A collection of <see cref="GeoPolygon"/> the multipolygon contains.
        /// </summary>
        public Collection<GeoPolygon> Polygons
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return polygons; }
        }

        /// <summary>
        /// Indicates whether the multipolygon is empty.
        /// </summary>
        public override bool IsEmpty
        {
            // All returns true for an empty sequence, so a multipolygon with no polygons counts as
            // empty, as does one whose every polygon is empty.
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return polygons.All(p => p.IsEmpty); }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override Geometry Clone()
        {
            // Each polygon is cloned, so transforming the copy leaves this instance unchanged.
            return new GeoMultiPolygon(polygons.Select(p => (GeoPolygon)p.Clone()));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoPolygon> ToPolygons() { return Polygons; }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // Vertices of every polygon are concatenated lazily in list order, so a corner shared
            // by two polygons appears once for each.
            return this.Polygons.SelectMany(g => g.GetVertices());
        }

        public override WellKnownType WellKnownType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return WellKnownType.MultiPolygon; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void FromWkb(byte[] wkb)
        {
            Fill<GeoMultiPolygon>(wkb, FillFrom);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void FromWkt(string wkt)
        {
            Fill<GeoMultiPolygon>(wkt, FillFrom);
        }

        /// <summary>
        /// Gets the bounding box around the object.
        /// </summary>
        /// <returns>bounding box around the object</returns>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoBound GetBound()
        {
            // Only outer-ring coordinates feed the bound and inner rings are not read; an empty
            // multipolygon passes an empty sequence to the base GetBound.
            return GetBound(Polygons.Select(p => p.OuterRing).SelectMany(r => r.Coordinates));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate()
        {
            var result = new ValidationResult();

            if (polygons.Count == 0)
            {
                result.Error = "MultiPolygon must have at least 1 Polygon.";
                result.IsValid = false;
            }
            else
            {
                // FirstOrDefault stops at the first invalid polygon and returns its result, so
                // polygons after it are not validated.
                var firstInvalid = polygons.Select(p => p.Validate()).FirstOrDefault(v => !v.IsValid);
                if (firstInvalid != null)
                    result = firstInvalid;

            }
            return result;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            var area = 0.0;
            // Areas are summed per polygon, so no polygons gives 0; polygons of 2 and 3 units give
            // 5 in the target unit.
            foreach (var polygon in polygons)
            {
                area += polygon.GetArea(sourceUnit, targetUnit);
            }
            return area;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Perimeters are summed the same way, with each term being whatever
            // GeoPolygon.GetPerimeter reports for that polygon.
            var length = 0.0;
            foreach (var polygon in polygons)
            {
                length += polygon.GetPerimeter(sourceUnit, targetUnit);
            }
            return length;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return this.Polygons.SelectMany(p => p.GetSegments());
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Replace applies to the joined polygon texts before the prefix is added, so Polygon
            // is stripped from them while the leading MultiPolygon survives.
            return "MultiPolygon" + string.Format("({0})", string.Join(", ", this.Polygons.Select(p => p.ToString()))).Replace("Polygon", string.Empty);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void FillFrom(GeoMultiPolygon a)
        {
            // Clearing first makes repeated FromWkt or FromWkb calls replace the polygons instead
            // of appending to them.
            this.polygons.Clear();

            a.Polygons.ForEach(polygons.Add);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Every polygon is moved in place with the same parameters.
            foreach (var p in Polygons)
            {
                p.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var p in Polygons)
            {
                p.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override bool Contains(Geometry target)
        {
            var result = false;

            // Returns true as soon as one polygon contains the whole target; a target split across
            // two polygons, with neither holding all of it, yields false.
            foreach (var p in Polygons)
            {
                if (p.Contains(target))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            var points = new Collection<GeoPoint>();

            // Crossings are gathered polygon by polygon in list order; a point reported by more
            // than one polygon is kept each time.
            Polygons.SelectMany(p => p.GetCrossing(target)).ForEach(points.Add);

            return points;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            var distance = double.MaxValue;
            GeoPoint point = null;

            // An intersecting target makes the result null before any distance is computed.
            if (Intersects(target)) return point;

            foreach (var item in Polygons)
            {
                // Distances are compared in meters. The polygon's own GetClosestPointTo runs only
                // when that polygon becomes the new nearest, so the kept point comes from the
                // nearest polygon.
                var dist = item.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (dist < distance)
                {
                    distance = dist;
                    point = item.GetClosestPointTo(target, sourceUnit);
                }
            }
            return point;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            var distance = double.MaxValue;

            // Intersection returns 0 at once; otherwise the minimum over the polygons is returned,
            // or double.MaxValue when there are none.
            if (Intersects(target)) return 0;

            foreach (var item in Polygons)
            {
                var dist = item.GetDistanceTo(target, sourceUnit, targetUnit);
                if (dist < distance)
                {
                    distance = dist;
                }
            }

            return distance;
        }
    }
}
