using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the GeoMultiPoint class.
    /// </summary>
    public class GeoMultiPoint : GeoPointBase
    {
        /// <summary>
        /// The points
        /// </summary>
        private Collection<GeoPoint> points;

        /// <summary>
        /// Initializes a new instance of the GeoMultiPoint class.
        /// </summary>
        public GeoMultiPoint()
            : this((IEnumerable<GeoPoint>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPoint class.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        public GeoMultiPoint(IEnumerable<GeoPoint> points)
        {
            // The collection is always created, even when no points are given, so Points is never
            // null and the type starts empty.
            this.points = new Collection<GeoPoint>();

            // A null enumeration yields an empty MultiPoint; null elements inside a non-null
            // enumeration are still added.
            if (points != null)
            {
                foreach (var p in points)
                {
                    this.points.Add(p);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPoint class using Well-Known-Text.
        /// </summary>
        /// <param name="wkt">
        /// The well-known-text.
        /// </param>
        public GeoMultiPoint(string wkt)
        {
            // The collection must exist before loading, because UpdateWith clears and refills it
            // rather than replacing it.
            this.points = new Collection<GeoPoint>();
            LoadWellKnownDataInternal<GeoMultiPoint>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Initializes a new instance of the GeoMultiPoint class using Well-Known-Binary.
        /// </summary>
        /// <param name="wkb">
        /// The well known binary.
        /// </param>
        public GeoMultiPoint(byte[] wkb)
        {
            this.points = new Collection<GeoPoint>();
            LoadWellKnownDataInternal<GeoMultiPoint>(wkb, this.UpdateWith);
        }

        /// <summary>
        /// Gets the Points collection.
        /// </summary>
        public Collection<GeoPoint> Points
        {
            get
            {
                return this.points;
            }
        }

        /// <summary>
        /// Returns a copy of the current GeoMultiPoint instance.
        /// </summary>
        /// <returns>
        /// The cloned Geometry.
        /// </returns>
        public override Geometry Clone()
        {
            // Each point is cloned so moving, rotating or scaling the copy leaves this instance's
            // points untouched.
            return new GeoMultiPoint(this.points.Select(p => (GeoPoint)p.Clone()));
        }

        /// <summary>
        /// Gets all of the vertices that comprise the current Geometry.
        /// </summary>
        /// <returns>
        /// An enumeration of GeoCoordinates.
        /// </returns>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            return this.points.Select(p => new GeoCoordinate(p)).Cast<GeoCoordinate>();
        }

        /// <summary>
        /// Gets a value indicating the type of Geometry represented by the current instance.
        /// </summary>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.MultiPoint; }
        }

        /// <summary>
        /// Creates Geometry from Well-Known-Binary.
        /// </summary>
        /// <param name="wkb">
        /// The well-known-binary.
        /// </param>
        public override void FromWkb(byte[] wkb)
        {
            LoadWellKnownDataInternal<GeoMultiPoint>(wkb, this.UpdateWith);
        }

        /// <summary>
        /// Creates Geometry from Well-Known-Text.
        /// </summary>
        /// <param name="wkt">
        /// The well-known-text.
        /// </param>
        public override void FromWkt(string wkt)
        {
            LoadWellKnownDataInternal<GeoMultiPoint>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Gets the geometric center.
        /// </summary>
        /// <returns>
        /// The <see cref="GeoPoint"/> representing the geometric center.
        /// </returns>
        public override GeoPoint GetCentroid()
        {
            // Returns null for an empty MultiPoint, so callers such as ScaleByCore can receive a
            // null centroid.
            return GetCentroid(this.points);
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
            if (this.points.Count == 0)
            {
                result.Error = "MultiPoint must have at least 1 Point.";
                result.IsValid = false;
            }
            else
            {
                // Only the first invalid point is reported; later invalid points are not checked
                // once one fails.
                ValidationResult r = points.Select(p => p.Validate()).FirstOrDefault(v => !v.IsValid);
                if (r != null)
                {
                    result = r;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the MultiPoint description in Well-Known-Text format.
        /// </summary>
        /// <returns>
        /// The well-known-text.
        /// </returns>
        public override string ToString()
        {
            // Each point's own text has its "Point" word stripped, so two points give
            // "MultiPoint((1 2), (3 4))"; this relies on no other part of a point's text
            // containing "Point".
            return "MultiPoint" + string.Format("({0})", string.Join(", ", this.points.Select(p => p.ToString()))).Replace("Point", string.Empty);
        }

        private void UpdateWith(GeoMultiPoint obj)
        {
            // Clearing first makes a reload replace the current points instead of appending to
            // them.
            this.points.Clear();
            obj.Points.ForEach(this.points.Add);
        }

        /// <summary>
        /// Gets the geometric center.
        /// </summary>
        /// <param name="points">
        /// The points.
        /// </param>
        /// <returns>
        /// The GeoPoint representing the geometric center.
        /// </returns>
        private static GeoPoint GetCentroid(IEnumerable<GeoPoint> points)
        {
            // Both null and empty input give a null centroid rather than a point at the origin.
            if (points == null)
            {
                return null;
            }

            if (!points.Any())
            {
                return null;
            }

            double x = 0;
            double y = 0;
            double z = 0;
            int zCount = 0;
            int count = 0;
            foreach (var p in points)
            {
                x += p.X;
                y += p.Y;
                // Points without an elevation (NaN Z) are left out of the Z average only, so X and
                // Y still average over all points. With Z values 10, NaN and 20, Z is 15 while X
                // and Y divide by 3.
                if (!double.IsNaN(p.Z))
                {
                    z += p.Z;
                    zCount++;
                }

                count++;
            }

            x /= count;
            y /= count;
            // If no point has a Z value, the centroid gets Z of 0, not NaN.
            z = zCount == 0 ? 0 : z / zCount;

            return new GeoPoint(x, y, z);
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
            foreach (var v in this.Points)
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
            foreach (var v in this.Points)
            {
                v.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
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
            ValidationHelper.CheckParamIsNotNull(target, "target");

            double distance = double.MaxValue;
            GeoPoint point = null;
            // An ellipse target is asked whether it intersects this MultiPoint, while other
            // targets are tested from this side; either way an intersection returns null instead
            // of a point.
            if (target is GeoEllipse)
            {
                if (target.Intersects(this))
                {
                    return point;
                }
            }
            else
            {
                if (this.Intersects(target))
                {
                    return point;
                }
            }

            foreach (var v in this.Points)
            {
                // Distances are compared in meters regardless of the caller's unit, since only the
                // ordering matters here.
                var d = v.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                // Strict less-than keeps the first point on ties; an empty MultiPoint returns
                // null.
                if (d < distance)
                {
                    distance = d;
                    point = v;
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
            // With no points the result stays double.MaxValue rather than zero.
            double distance = double.MaxValue;

            foreach (var p in this.Points)
            {
                var d = p.GetDistanceTo(target, sourceUnit, targetUnit);
                if (d < distance)
                {
                    distance = d;
                }
            }

            return distance;
        }

        /// <summary>
        /// Rotates this instance by the specified angle, in the counter-clockwise direction.
        /// </summary>
        /// <param name="angle">
        /// The angle.
        /// </param>
        /// <param name="anchor">
        /// The anchor.
        /// </param>
        public override void Rotate(float angle, GeoPoint anchor)
        {
            ValidationHelper.CheckParamIsNotNull(anchor, "anchor");

            // The angle is normalised once so every point rotates by the same value about the same
            // anchor.
            float degreeAngle = MeasurementUtils.GetDegreeAngleInRange(angle);
            foreach (var point in this.points)
            {
                point.Rotate(degreeAngle, anchor);
            }
        }

        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            // Without an anchor, points scale about their centroid; for an empty MultiPoint the
            // centroid is null, but the loop then has no points to scale.
            if (anchor == null)
            {
                anchor = this.GetCentroid();
            }

            this.Points.ForEach(v => v.ScaleBy(multiplicator, anchor));
        }
    }
}
