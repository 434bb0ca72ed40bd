using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the GeoMultiPolygon class.
    /// </summary>
    public class GeoMultiPolygon : GeoAreaBase
    {
        /// <summary>
        /// The polygons.
        /// </summary>
        private Collection<GeoPolygon> polygons;

        /// <summary>
        /// Initializes a new instance of the GeoMultiPolygon class.
        /// </summary>
        public GeoMultiPolygon()
            : this((IEnumerable<GeoPolygon>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPolygon class.
        /// </summary>
        /// <param name="polygons">
        /// The polygons.
        /// </param>
        public GeoMultiPolygon(IEnumerable<GeoPolygon> polygons)
        {
            // The collection is always created, so Polygons is never null; a null argument gives
            // an empty MultiPolygon.
            this.polygons = new Collection<GeoPolygon>();

            if (polygons != null)
            {
                foreach (var p in polygons)
                {
                    this.polygons.Add(p);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPolygon class using a Well-Known-Text.
        /// </summary>
        /// <param name="wkt">
        /// The well-known-text.
        /// </param>
        public GeoMultiPolygon(string wkt)
        {
            // The collection must exist before loading, because UpdateWith clears and refills it
            // in place.
            this.polygons = new Collection<GeoPolygon>();
            LoadWellKnownDataInternal<GeoMultiPolygon>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPolygon class using Well-Known-Binary.
        /// </summary>
        /// <param name="wkb">
        /// The well known binary.
        /// </param>
        public GeoMultiPolygon(byte[] wkb)
        {
            this.polygons = new Collection<GeoPolygon>();
            LoadWellKnownDataInternal<GeoMultiPolygon>(wkb, this.UpdateWith);
        }

        /// <summary>
        /// Gets the Polygons collection.
        /// </summary>
        public Collection<GeoPolygon> Polygons
        {
            get
            {
                return this.polygons;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current geometry is empty.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // All returns true for an empty collection, so a MultiPolygon with no polygons
                // counts as empty.
                return this.polygons.All(p => p.IsEmpty);
            }
        }

        /// <summary>
        /// Returns a copy of the current GeoMultiPolygon instance.
        /// </summary>
        /// <returns>
        /// The cloned Geometry.
        /// </returns>
        public override Geometry Clone()
        {
            // Polygons are cloned one by one so transforming the copy leaves this instance's
            // polygons untouched.
            return new GeoMultiPolygon(this.polygons.Select(p=>(GeoPolygon)p.Clone()));
        }

        /// <summary>
        /// Returns the Polygons within the current geometry.
        /// </summary>
        /// <returns>
        /// An enumeration of Polygon.
        /// </returns>
        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            // Returns the live collection, so changes made through the result change this
            // geometry.
            return this.Polygons;
        }

        /// <summary>
        /// Gets all of the vertices that comprise the current Geometry.
        /// </summary>
        /// <returns>
        /// An enumeration of GeoCoordinates.
        /// </returns>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // Vertices come from each polygon in collection order, one polygon after another.
            return this.polygons.SelectMany(g => g.GetVertices());
        }

        /// <summary>
        /// Gets a value indicating the type of Geometry represented by the current instance.
        /// </summary>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.MultiPolygon; }
        }

        /// <summary>
        /// Creates Geometry from Well-Known-Binary.
        /// </summary>
        /// <param name="wkb">
        /// The well-known-binary.
        /// </param>
        public override void FromWkb(byte[] wkb)
        {
            LoadWellKnownDataInternal<GeoMultiPolygon>(wkb, this.UpdateWith);
        }

        /// <summary>
        /// Creates Geometry from Well-Known-Text.
        /// </summary>
        /// <param name="wkt">
        /// The well-known-text.
        /// </param>
        public override void FromWkt(string wkt)
        {
            LoadWellKnownDataInternal<GeoMultiPolygon>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Gets the bounding box for the current Geometry.
        /// </summary>
        /// <returns>
        /// A <see cref="GeoBound"/> representing the bounding box.
        /// </returns>
        public override GeoBound GetBound()
        {
            // Only outer-ring coordinates are combined; inner rings sit inside their outer ring
            // and cannot widen the box.
            return Geometry.Combine(this.polygons.Select(p => p.OuterRing).SelectMany(r => r.Coordinates));
        }

        /// <summary>
        /// Determines whether the current Geometry is valid.
        /// </summary>
        /// <returns>
        /// The ValidationResult.
        /// </returns>
        public override ValidationResult Validate()
        {
            ValidationResult result = new ValidationResult();
            if (this.polygons.Count == 0)
            {
                result.Error = "MultiPolygon must have at least 1 Polygon.";
                result.IsValid = false;
            }
            else
            {
                // Only the first invalid polygon is reported; later ones are not checked once one
                // fails.
                ValidationResult r = polygons.Select(p => p.Validate()).FirstOrDefault(v => !v.IsValid);
                if (r != null)
                {
                    result = r;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the area using a specified unit of measure.
        /// </summary>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        /// <param name="targetUnit">
        /// The target Unit.
        /// </param>
        /// <returns>
        /// The area in specific unit.
        /// </returns>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            // Areas are summed per polygon, so overlapping polygons have their shared area counted
            // twice.
            double sum = 0;

            foreach (var p in this.Polygons)
            {
                sum += p.GetArea(sourceUnit, targetUnit);
            }

            return sum;
        }

        /// <summary>
        /// Gets the perimeter.
        /// </summary>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        /// <param name="targetUnit">
        /// The target Unit.
        /// </param>
        /// <returns>
        /// The perimeter in specific unit.
        /// </returns>
        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Perimeters are summed per polygon, including whatever each polygon's own perimeter
            // counts.
            double sum = 0;

            foreach (var p in this.Polygons)
            {
                sum += p.GetPerimeter(sourceUnit, targetUnit);
            }

            return sum;
        }

        /// <summary>
        /// Gets the segments.
        /// </summary>
        /// <returns>
        /// The enumeration of GeoLineSegment.
        /// </returns>
        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return this.Polygons.SelectMany(p => p.GetSegments());
        }

        /// <summary>
        /// Returns Polygon description in Well-Known-Text format.
        /// </summary>
        /// <returns>
        /// The well-known-text.
        /// </returns>
        public override string ToString()
        {
            // Each polygon's own text has its "Polygon" word stripped so it nests inside the
            // MultiPolygon text; this relies on no other part of a polygon's text containing
            // "Polygon".
            return "MultiPolygon" + string.Format("({0})", string.Join(", ", this.polygons.Select(p => p.ToString()))).Replace("Polygon", string.Empty);
        }

        private void UpdateWith(GeoMultiPolygon obj)
        {
            // Clearing first makes a reload replace the current polygons instead of appending to
            // them.
            this.polygons.Clear();
            obj.Polygons.ForEach(this.polygons.Add);
        }

        /// <summary>
        /// Translates the specific distance along a direction.
        /// </summary>
        /// <param name="distance">
        /// The distance.
        /// </param>
        /// <param name="distanceUnit">
        /// The distance Unit.
        /// </param>
        /// <param name="angle">
        /// The angle.
        /// </param>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        public override void Translate(
            double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            foreach (var v in this.Polygons)
            {
                v.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        /// <summary>
        /// Moves the Geometry horizontally and vertically by specific offset values.
        /// </summary>
        /// <param name="offsetX">
        /// The longitudinal offset.
        /// </param>
        /// <param name="offsetY">
        /// The latitudinal offset.
        /// </param>
        /// <param name="offsetUnit">
        /// The offset Unit.
        /// </param>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var v in this.Polygons)
            {
                v.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        /// <summary>
        /// Determines whether the polygon contains the specified geometry.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <returns>
        /// true if the Polygon contains the specific Geometry, false otherwise.
        /// </returns>
        public override bool Contains(Geometry target)
        {
            // The target must lie wholly inside one polygon; a target spread across two polygons
            // counts as not contained.
            bool result = false;
            foreach (var p in this.Polygons)
            {
                if (p.Contains(target))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the crossing points between the current geometry and the target.
        /// </summary>
        /// <param name="target">
        /// The geometry.
        /// </param>
        /// <returns>
        /// An Enumeration of GeoPoints.
        /// </returns>
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            Collection<GeoPoint> points = new Collection<GeoPoint>();
            // Crossings are gathered per polygon without removing duplicates, so a point where two
            // polygons touch can appear twice.
            this.Polygons.SelectMany(p => p.GetCrossing(target)).ForEach(points.Add);

            return points;
        }

        /// <summary>
        /// Gets the point on the current Geometry that is closest to the global position of the target.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        /// <returns>
        /// The closest <see cref="GeoPoint"/>, or null for intersecting geometry.
        /// </returns>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            double distance = double.MaxValue;
            GeoPoint point = null;

            // Any intersection returns null instead of a closest point.
            if (this.Intersects(target))
            {
                return point;
            }

            foreach (var v in this.Polygons)
            {
                // Distances are compared in meters regardless of the caller's unit, since only the
                // ordering matters.
                var d = v.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (d < distance)
                {
                    distance = d;
                    // The closest point is worked out only for a polygon that beats the best
                    // distance so far, and ties keep the earlier polygon.
                    point = v.GetClosestPointTo(target, sourceUnit);
                }
            }

            return point;
        }

        /// <summary>
        /// Gets the distance from the Geometry to the target.
        /// </summary>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="sourceUnit">
        /// The source Unit.
        /// </param>
        /// <param name="targetUnit">
        /// The target Unit.
        /// </param>
        /// <returns>
        /// The distance from the Geometry to target in specific unit.
        /// </returns>
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double distance = double.MaxValue;

            // An intersecting target is reported as zero distance before any per-polygon distance
            // is worked out.
            if (this.Intersects(target))
            {
                return 0;
            }

            // With no polygons and no intersection the result stays double.MaxValue.
            foreach (var p in this.Polygons)
            {
                var d = p.GetDistanceTo(target, sourceUnit, targetUnit);
                if (d < distance)
                {
                    distance = d;
                }
            }

            return distance;
        }
    }
}
