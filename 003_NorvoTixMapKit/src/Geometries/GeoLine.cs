using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a line made of two or more vertices.
    /// </summary>
    /// <remarks>
    /// Equivalent to the Well Known Text (WKT) "LINESTRING".
    /// </remarks>
    public class GeoLine : GeoLinearBase
    {
        private Collection<GeoCoordinate> coordinates;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLine" /> class.
        /// </summary>
        public GeoLine()
            : this((IEnumerable<GeoCoordinate>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLine" /> class.
        /// </summary>
        /// <param name="coordinates">The vertices; a null sequence gives an empty line.</param>
        public GeoLine(IEnumerable<GeoCoordinate> coordinates)
        {
            // The coordinate instances are added as given, not copied.
            this.coordinates = new Collection<GeoCoordinate>();
            if (coordinates != null)
            {
                coordinates.ForEach(this.coordinates.Add);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLine" /> class.
        /// </summary>
        /// <param name="wkt">The well known text.</param>
        public GeoLine(string wkt)
        {
            this.coordinates = new Collection<GeoCoordinate>();
            FromWkt<GeoLine>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLine" /> class.
        /// </summary>
        /// <param name="wkb">The well known binary.</param>
        public GeoLine(byte[] wkb)
        {
            this.coordinates = new Collection<GeoCoordinate>();
            FromWkb<GeoLine>(wkb, this.UpdateWith);
        }

        /// <summary>
        /// Gets the vertices of the line.
        /// </summary>
        public Collection<GeoCoordinate> Coordinates
        {
            get { return this.coordinates; }
        }

        /// <summary>
        /// Gets the WellKnownType of the Geometry.
        /// </summary>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.LineString; }
        }

        public override void FromWkt(string wkt)
        {
            FromWkt<GeoLine>(wkt, this.UpdateWith);
        }

        public override void FromWkb(byte[] wkb)
        {
            FromWkb<GeoLine>(wkb, this.UpdateWith);
        }

        public override Geometry Clone()
        {
            return new GeoLine(this.coordinates.Select(c => c.Clone()));
        }

        /// <summary>
        /// Gets the vertices; they are the line's own coordinates, so editing them edits the line.
        /// </summary>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            return this.coordinates;
        }

        public override ValidationResult Validate()
        {
            var result = new ValidationResult();
            if (this.coordinates.Count < 2)
            {
                result.IsValid = false;
                result.Error = "LineString must have at least 2 points.";
            }

            return result;
        }

        public override string ToString()
        {
            return string.Format("LineString({0})", string.Join(", ", this.coordinates.Select(c => string.Format("{0} {1}", Math.Round(c.X, 4), Math.Round(c.Y, 4)))));
        }

        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            for (int i = 1; i < this.coordinates.Count; i++)
            {
                yield return new GeoLineSegment(this.coordinates[i - 1].X, this.coordinates[i - 1].Y, this.coordinates[i].X, this.coordinates[i].Y);
            }
        }

        protected override double GetLengthCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double length = 0;
            for (int i = 1; i < this.coordinates.Count; i++)
            {
                length += this.coordinates[i - 1].GetDistanceTo(this.coordinates[i], sourceUnit, targetUnit);
            }

            return length;
        }

        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();
            this.coordinates.ForEach(c => c.Translate(distance, distanceUnit, angle, sourceUnit));
        }

        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckLicense();
            this.coordinates.ForEach(c => c.Translate(offsetX, offsetY, offsetUnit, sourceUnit));
        }

        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckGeometryIsValid(target, "target");

            // As for GeoMultiLine: a point on the line is its own closest point, and any other
            // intersecting target has none.
            if (target.Intersects(this))
            {
                return target is GeoPoint ? new GeoPoint(((GeoPoint)target).X, ((GeoPoint)target).Y) : null;
            }

            GeoPoint closest = null;
            double nearest = double.MaxValue;
            // The nearest place is at a vertex of the target or at a vertex of this line.
            foreach (var vertex in target.GetVertices())
            {
                var onLine = this.GetClosestPointToPoint(new GeoPoint(vertex));
                var distance = onLine.GetDistanceTo(new GeoPoint(vertex), sourceUnit, LengthUnit.Meter);
                if (distance < nearest)
                {
                    nearest = distance;
                    closest = onLine;
                }
            }

            foreach (var vertex in this.coordinates)
            {
                var distance = new GeoPoint(vertex).GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (distance < nearest)
                {
                    nearest = distance;
                    closest = new GeoPoint(vertex);
                }
            }

            return closest;
        }

        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            if (sourceUnit != GeoUnit.Degree)
            {
                return base.GetDistanceToCore(target, sourceUnit, targetUnit);
            }

            if (target.Intersects(this))
            {
                return 0;
            }

            // Two shapes that do not meet are nearest at a vertex of one of them, so measuring
            // from every vertex of each to the other covers the minimum.
            double nearest = double.MaxValue;
            foreach (var vertex in target.GetVertices())
            {
                var point = new GeoPoint(vertex);
                foreach (var segment in this.GetSegments())
                {
                    nearest = Math.Min(nearest, segment.GetDistanceTo(point, sourceUnit, targetUnit));
                }
            }

            if (!(target is GeoPoint))
            {
                foreach (var vertex in this.coordinates)
                {
                    nearest = Math.Min(nearest, new GeoPoint(vertex).GetDistanceTo(target, sourceUnit, targetUnit));
                }
            }

            return nearest;
        }

        public override GeoLinearBase GetSegmentation(float startDistancePercentage, float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            var length = this.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            return this.GetSegmentation(length * startDistancePercentage / 100.0, length * distancePercentage / 100.0, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
        }

        public override GeoLinearBase GetSegmentation(float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            return this.GetSegmentation(0, distancePercentage, startPointMode);
        }

        /// <summary>
        /// Returns the part of the line between two distances along it, with its vertices in
        /// walking order; null when the part does not reach the line.
        /// </summary>
        public override GeoLinearBase GetSegmentation(double startingDistance, double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First)
        {
            var walk = this.GetWalk(startPointMode);
            var endingDistance = startingDistance + distance;
            var result = new GeoLine();
            var walked = 0d;
            for (int i = 1; i < walk.Count && walked < endingDistance; i++)
            {
                var segmentLength = walk[i - 1].GetDistanceTo(walk[i], sourceUnit, distanceUnit);
                if (result.Coordinates.Count == 0 && startingDistance < walked + segmentLength)
                {
                    result.Coordinates.Add(Interpolate(walk[i - 1], walk[i], startingDistance - walked, segmentLength));
                }

                if (result.Coordinates.Count > 0)
                {
                    result.Coordinates.Add(endingDistance < walked + segmentLength
                        ? Interpolate(walk[i - 1], walk[i], endingDistance - walked, segmentLength)
                        : walk[i].Clone());
                }

                walked += segmentLength;
            }

            return result.Coordinates.Count < 2 ? null : result;
        }

        public override GeoLinearBase GetSegmentation(GeoPoint endPoint, StartPointMode startPointMode = StartPointMode.First)
        {
            // First mode runs from the first vertex to endPoint, Last mode from endPoint to the
            // last vertex.
            if (startPointMode == StartPointMode.First)
            {
                return this.GetSegmentation(new GeoPoint(this.coordinates[0]), endPoint);
            }

            return this.GetSegmentation(endPoint, new GeoPoint(this.coordinates[this.coordinates.Count - 1]));
        }

        public override GeoLinearBase GetSegmentation(GeoPoint startPoint, GeoPoint endPoint)
        {
            // Both points are moved onto the line and measured from its first vertex, so they
            // may be given in either order.
            var startDistance = this.GetDistanceFromStartToPoint(this.GetClosestPointToPoint(startPoint));
            var endDistance = this.GetDistanceFromStartToPoint(this.GetClosestPointToPoint(endPoint));
            return this.GetSegmentation(Math.Min(startDistance, endDistance), Math.Abs(endDistance - startDistance), LengthUnit.Meter, GeoUnit.Meter, StartPointMode.First);
        }

        /// <summary>
        /// Returns the point at a distance along the line; a distance past the end gives the last
        /// vertex of the walk.
        /// </summary>
        public override GeoPoint GetPoint(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First)
        {
            var walk = this.GetWalk(startPointMode);
            var walked = 0d;
            for (int i = 1; i < walk.Count; i++)
            {
                var segmentLength = walk[i - 1].GetDistanceTo(walk[i], sourceUnit, distanceUnit);
                if (distance <= walked + segmentLength)
                {
                    return new GeoPoint(Interpolate(walk[i - 1], walk[i], distance - walked, segmentLength));
                }

                walked += segmentLength;
            }

            return new GeoPoint(walk[walk.Count - 1]);
        }

        public override GeoPoint GetPoint(float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            ValidationHelper.CheckPercentageValueIsValid(distancePercentage, "distancePercentage");
            var length = this.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            return this.GetPoint(length * distancePercentage / 100.0, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
        }

        private void UpdateWith(GeoLine line)
        {
            this.coordinates.Clear();
            line.Coordinates.ForEach(this.coordinates.Add);
        }

        private List<GeoCoordinate> GetWalk(StartPointMode startPointMode)
        {
            var walk = this.coordinates.ToList();
            if (startPointMode == StartPointMode.Last)
            {
                walk.Reverse();
            }

            return walk;
        }

        private GeoPoint GetClosestPointToPoint(GeoPoint point)
        {
            return this.GetSegments().Select(s => s.GetClosestPointTo(point))
                .OrderBy(p => Math.Sqrt(Math.Pow(p.X - point.X, 2) + Math.Pow(p.Y - point.Y, 2))).First();
        }

        /// <summary>
        /// Measures the planar distance along the line from its first vertex to a point on it.
        /// </summary>
        private double GetDistanceFromStartToPoint(GeoPoint point)
        {
            var length = 0d;
            for (int i = 1; i < this.coordinates.Count; i++)
            {
                if (IsBetween(this.coordinates[i - 1], this.coordinates[i], point))
                {
                    return length + this.coordinates[i - 1].GetDistanceTo(new GeoCoordinate(point.X, point.Y));
                }

                length += this.coordinates[i - 1].GetDistanceTo(this.coordinates[i]);
            }

            return length;
        }

        private static GeoCoordinate Interpolate(GeoCoordinate from, GeoCoordinate to, double distance, double segmentLength)
        {
            // The vertices are interpolated linearly, also for degrees, where the segment is
            // short against the earth.
            var ratio = segmentLength == 0 ? 0 : Math.Max(0, Math.Min(1, distance / segmentLength));
            return new GeoCoordinate(from.X + (to.X - from.X) * ratio, from.Y + (to.Y - from.Y) * ratio);
        }
    }
}
