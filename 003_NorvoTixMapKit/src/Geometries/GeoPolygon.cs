using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a polygon shape containing only one outer ring, and 0 or more inner rings.
    /// </summary>
    public partial class GeoPolygon : GeoAreaBase
    {
        /// <summary>
        /// Hole collection.
        /// </summary>
        private Collection<GeoRing> innerRings;

        /// <summary>
        /// External ring.
        /// </summary>
        private GeoRing outerRing;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        public GeoPolygon()
            : this((GeoRing)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        /// <param name="verticesForOuterRing">The vertices for outer ring.</param>
        public GeoPolygon(IEnumerable<GeoCoordinate> verticesForOuterRing)
            : this(verticesForOuterRing, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        /// <param name="outerRing">The outer ring.</param>
        public GeoPolygon(GeoRing outerRing)
            : this(outerRing, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        /// <param name="outerRing">The vertices for outer ring.</param>
        /// <param name="innerRings">The vertices for inner rings.</param>
        public GeoPolygon(IEnumerable<GeoCoordinate> outerRing, IEnumerable<GeoRing> innerRings)
        {
            // A null vertex sequence gives an empty outer ring. Otherwise the vertices are placed
            // in a new ring owned by this polygon.
            this.outerRing = outerRing == null ? new GeoRing() : new GeoRing(outerRing);
            this.innerRings = new Collection<GeoRing>();
            // Inner ring instances are added as given, not copied, so later changes to them show
            // in this polygon.
            innerRings.ForEach(ir => this.innerRings.Add(ir));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        /// <param name="wkt">The wkt.</param>
        /// <exception cref="System.FormatException"></exception>
        public GeoPolygon(string wkt)
        {
            // Both rings exist before loading starts, so the load callback sees initialised
            // fields.
            this.outerRing = new GeoRing();
            this.innerRings = new Collection<GeoRing>();
            LoadWellKnownDataInternal<GeoPolygon>(wkt, UpdateWith);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoPolygon" /> class.
        /// </summary>
        /// <param name="wkb">The wkb.</param>
        public GeoPolygon(byte[] wkb)
        {
            this.outerRing = new GeoRing();
            this.innerRings = new Collection<GeoRing>();
            LoadWellKnownDataInternal<GeoPolygon>(wkb, UpdateWith);
        }

        /// <summary>
        /// Gets the inner polygon list if any.
        /// </summary>
        /// <value>The inner polygons.</value>
        public Collection<GeoRing> InnerRings
        {
            get
            {
                return this.innerRings;
            }
        }

        /// <summary>
        /// Gets or sets the outer polygon.
        /// </summary>
        /// <value>The outer polygon.</value>
        public GeoRing OuterRing
        {
            get
            {
                return this.outerRing;
            }
            
            set
            {
                this.outerRing = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public override bool IsEmpty
        {
            get
            {
                // Emptiness depends only on the outer ring, so a polygon with holes but an empty
                // outer ring counts as empty.
                return this.OuterRing.IsEmpty;
            }
        }

        /// <summary>
        /// Get the boundary of the geometry.
        /// </summary>
        public override GeoBound GetBound()
        {
            // Only the outer ring defines the bound. Inner rings never widen it.
            return this.outerRing.GetBound();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A deeply copied instance of this instance.</returns>
        public override Geometry Clone()
        {
            // The rings are cloned first and then handed to the constructor, which copies the
            // outer vertices into a new ring and keeps the cloned holes. No ring instance is
            // shared with the source.
            return new GeoPolygon(
                    (GeoRing)this.outerRing.Clone(),
                    this.innerRings.Select(r => (GeoRing)r.Clone()));
        }

        /// <summary>
        /// Converts to polygons.
        /// </summary>
        /// <returns>The polygons.</returns>
        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            // The instance itself is yielded, not a copy, so changes to the result change this
            // polygon.
            yield return this;
        }

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        /// <returns>The effective vertices.</returns>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // Vertices come outer ring first, then each hole in collection order.
            return this.OuterRing.GetVertices().Concat(this.innerRings.SelectMany(r => r.GetVertices()));
        }

        /// <summary>
        /// Gets the WellKnownType of the Geometry.
        /// </summary>
        /// <value>WellKnownType.</value>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Polygon; }
        }

        /// <summary>
        /// Loads from Well-known binary.
        /// </summary>
        /// <param name="wkb">Well-known binary.</param>
        public override void FromWkb(byte[] wkb)
        {
            LoadWellKnownDataInternal<GeoPolygon>(wkb, UpdateWith);
        }

        /// <summary>
        /// Loads from Well-known text.
        /// </summary>
        /// <param name="wkt">Well-known text.</param>
        public override void FromWkt(string wkt)
        {
            LoadWellKnownDataInternal<GeoPolygon>(wkt, UpdateWith);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>The result of validation.</returns>
        public override ValidationResult Validate()
        {
            var result = this.outerRing.Validate();
            if (result.IsValid && this.innerRings.Count > 0)
            {
                // Select is lazy, so validation stops at the first invalid hole and only that
                // result is reported. An invalid outer ring takes precedence, and holes are then
                // not checked at all.
                var invalidInnerRing = this.innerRings.Select(r => r.Validate()).FirstOrDefault(v => !v.IsValid);
                if (invalidInnerRing != null)
                {
                    result = invalidInnerRing;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the area according to the unit and asks the projection system to serve as the formula if any.
        /// </summary>
        /// <param name="sourceUnit">Source unit.</param>
        /// <param name="targetUnit">Target unit.</param>
        /// <returns>The area.</returns>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            double outerArea = 0.0;
            double innerRingArea = 0.0;
            // The translation below moves coordinates, so it runs on a deep copy, leaving this
            // instance unchanged by an area query.
            var polygon = (GeoPolygon)this.Clone();
            if (sourceUnit == GeoUnit.Degree)
            {
                // Degree input is shifted into one hemisphere before the ring areas are computed.
                // Projected units skip the shift.
                TranslateShapeToOneHemiSphere(polygon);
            }

            outerArea = polygon.OuterRing.GetArea(sourceUnit, targetUnit);
            foreach (var innerRing in polygon.InnerRings)
            {
                innerRingArea += innerRing.GetArea(sourceUnit, targetUnit);
            }

            // Hole areas are subtracted from the outer area. For example, an outer area of 100
            // with holes of 15 and 5 gives 80. A hole lying outside the outer ring would still be
            // subtracted.
            return outerArea - innerRingArea;
        }

        /// <summary>
        /// Gets the length of boundary of the geometry.
        /// </summary>
        /// <param name="sourceUnit">Source unit.</param>
        /// <param name="targetUnit">Target unit.</param>
        /// <returns>The perimeter.</returns>
        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double perimeter = 0.0;
            // The perimeter counts hole boundaries as well as the outer boundary.
            perimeter = this.OuterRing.GetPerimeter(sourceUnit, targetUnit);
            foreach (var innerRing in this.InnerRings)
            {
                perimeter += innerRing.GetPerimeter(sourceUnit, targetUnit);
            }

            return perimeter;
        }

        /// <summary>
        /// Gets the segments.
        /// </summary>
        /// <returns>Segments.</returns>
        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            // Segments keep the same order as the vertices: outer ring first, then each hole in
            // turn.
            foreach (var segment in this.outerRing.GetSegments())
            {
                yield return segment;
            }

            foreach (var innerRing in this.innerRings)
            {
                foreach (var segment in innerRing.GetSegments())
                {
                    yield return segment;
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The outer ring comes first, so the text lists it before the holes.
            var allRings = new GeoRing[] { this.outerRing }.Concat(this.innerRings);
            // Replace removes every "Ring" in the joined text, so each ring appears without its
            // type name inside Polygon(...).
            return string.Format("Polygon({0})", string.Join(", ", allRings.Select(r => r.ToString()))).Replace("Ring", string.Empty);
        }

        /// <summary>
        /// Converts to multiline.
        /// </summary>
        /// <returns>The multiline.</returns>
        public GeoMultiLine ToMultiLine()
        {
            var polyline = new GeoMultiLine();
            // The first line is always the outer ring, and the hole lines follow in collection
            // order.
            polyline.Lines.Add(new GeoLine(this.OuterRing.Coordinates));
            foreach (var innerRing in this.InnerRings)
            {
                polyline.Lines.Add(new GeoLine(innerRing.Coordinates));
            }

            return polyline;
        }

        private void UpdateWith(GeoPolygon polygon)
        {
            // The parsed rings are adopted, not copied.
            this.outerRing = polygon.OuterRing;
            this.innerRings.Clear();
            polygon.InnerRings.ForEach(this.innerRings.Add);
        }

        /// <summary>
        /// Translates the shape so that it lies in one hemisphere.
        /// </summary>
        /// <param name="targetPolygon">The target polygon.</param>
        private static void TranslateShapeToOneHemiSphere(GeoPolygon targetPolygon)
        {
            // Only the outer ring is scanned for the extremes. The shift found here is still
            // applied to every ring through Translate, so holes keep their position relative to
            // the outer ring.
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxY = double.MinValue;
            foreach (var point in targetPolygon.OuterRing.Coordinates)
            {
                if (point.X < minX)
                {
                    minX = point.X;
                }

                // Get the min and max value of Y.
                if (point.Y < minY)
                {
                    minY = point.Y;
                }

                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
            }

            // Any negative X moves the whole shape right by its magnitude. For example, minX = -10
            // shifts every X by +10, so the smallest X becomes 0.
            if (minX < 0.0)
            {
                targetPolygon.Translate(Math.Abs(minX), 0, LengthUnit.Meter, GeoUnit.Meter);
            }

            // Y is moved only when the shape straddles zero, and always by the smaller of the two
            // extents. With minY = -5 and maxY = 20 it moves up by 5, giving a range of 0 to 25.
            // With minY = -30 and maxY = 10 it moves down by 10, giving -40 to 0.
            if (minY < 0 && maxY > 0)
            {
                // When the two extents are equal, the else branch is taken and the shape moves up.
                if (Math.Abs(minY) > Math.Abs(maxY))
                {
                    targetPolygon.Translate(0, -maxY, LengthUnit.Meter, GeoUnit.Meter);
                }
                else
                {
                    targetPolygon.Translate(0, Math.Abs(minY), LengthUnit.Meter, GeoUnit.Meter);
                }
            }
        }

        /// <summary>
        /// Translates the shape by a specified distance.
        /// </summary>
        /// <param name="distance">The distance to translate.</param>
        /// <param name="distanceUnit">The length unit of distance to translate.</param>
        /// <param name="angle">The angel value to translate to.</param>
        /// <param name="sourceUnit">Source unit.</param>
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Every ring is moved by the same distance and angle, so the holes stay in place
            // relative to the outer ring.
            this.OuterRing.Translate(distance, distanceUnit, angle, sourceUnit);
            foreach (var innerRing in this.InnerRings)
            {
                innerRing.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        /// <summary>
        /// Translates the current shape of the polygon by a specified offset.
        /// </summary>
        /// <param name="offsetX">The X-value of the translation.</param>
        /// <param name="offsetY">The Y-value of the translation.</param>
        /// <param name="offsetUnit">The offset unit.</param>
        /// <param name="sourceUnit">Source unit.</param>
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            // Every ring receives the same offsets, which keeps the polygon's shape unchanged.
            this.OuterRing.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            foreach (var innerRing in this.InnerRings)
            {
                innerRing.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        /// <summary>
        /// Returns points that cross when calling apply between multilines and target.
        /// </summary>
        /// <param name="target">The target to crossing.</param>
        /// <returns>Returns points that cross when calling apply between multilines and target.</returns>
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            var ret = new Collection<GeoPoint>();

            // Each ring is treated as a line, outer ring first, then holes in order. Points from
            // all rings are appended without removing duplicates.
            var pcc = new GeoLine(this.OuterRing.Coordinates).GetCrossing(target);
            for (int i = 0; i < pcc.Count; i++)
            {
                ret.Add(pcc[i]);
            }

            for (int i = 0; i < this.InnerRings.Count; i++)
            {
                var hp = new GeoLine(this.InnerRings[i].Coordinates).GetCrossing(target);
                for (int j = 0; j < hp.Count; j++)
                {
                    ret.Add(hp[j]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the distance from current geometry to the target geometry.
        /// </summary>
        /// <param name="target">The target geometry.</param>
        /// <param name="sourceUnit">The geometric unit of sourceUnit.</param>
        /// <param name="distanceUnit">The unit of returned distance.</param>
        /// <returns>The distance between the current geometry and the target.</returns>
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit distanceUnit)
        {
            double minDis = double.MaxValue;
            // An intersecting target returns 0 at once. Otherwise the distance is the smallest one
            // from any ring boundary, taken as a line.
            if (this.Intersects(target))
            {
                return 0;
            }

            foreach (var polyline in this.ToMultiLine().Lines)
            {
                var dis = polyline.GetDistanceTo(target, sourceUnit, distanceUnit);
                if (dis < minDis)
                {
                    minDis = dis;
                }
            }

            return minDis;
        }

        /// <summary>
        /// Gets the closest point to the target on the current geometry.
        /// </summary>
        /// <param name="target">The geometry.</param>
        /// <param name="sourceUnit">Distance geo-unit.</param>
        /// <returns>Returns null if they intersects each other.</returns>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            double minDis = double.MaxValue;
            GeoPoint closest = null;
            // Null is returned when the geometries intersect, not a point on either shape.
            if (this.Intersects(target))
            {
                return closest;
            }

            foreach (var polyline in this.ToMultiLine().Lines)
            {
                // Rings are ranked by this distance, and the closest point is computed only for a
                // ring that improves the minimum. With no rings producing a distance below
                // MaxValue, the result stays null.
                var dis = polyline.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (dis < minDis)
                {
                    minDis = dis;
                    closest = polyline.GetClosestPointTo(target, sourceUnit);
                }
            }

            return closest;
        }
    }
}
