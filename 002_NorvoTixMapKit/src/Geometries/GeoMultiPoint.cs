/*
 * Holds an ordered, changeable list of point geometries and answers geometry queries by delegating
 * to each point. The constructors and FromWkt/FromWkb create or reuse the list. Fill from the base
 * class then hands a parsed instance to FillFrom, which swaps in that instance's points.
 * Translate, Rotate and ScaleByCore change the stored points in place. Distance and closest-point
 * queries take the minimum over the points. GetCentroid averages the coordinates through
 * GetAverage, and that centroid is also the default anchor for scaling.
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
    public class GeoMultiPoint : GeoPointBase
    {
        /// <summary>
        /// Backing list that Points returns as-is; it holds the caller's point objects rather than
        /// copies, so changes made to those points elsewhere show up here.
        /// </summary>
        Collection<GeoPoint> points;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPoint()
            : this(null)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPoint(IEnumerable<GeoPoint> points)
        {
            // The list is created even when the argument is null, which gives an empty multipoint
            // instead of a null list that later members would dereference.
            this.points = new Collection<GeoPoint>();

            if (points != null)
            {
                foreach (var p in points)
                    this.points.Add(p);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPoint(string wkt)
        {
            // Created before Fill runs because FillFrom clears and refills this list.
            this.points = new Collection<GeoPoint>();

            Fill<GeoMultiPoint>(wkt, FillFrom);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoMultiPoint(byte[] wkb)
        {
            this.points = new Collection<GeoPoint>();

            Fill<GeoMultiPoint>(wkb, FillFrom);
        }

        public Collection<GeoPoint> Points
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return points; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override Geometry Clone()
        {
            // Each point is cloned, so moving or scaling the copy leaves this instance's points
            // untouched.
            return new GeoMultiPoint(points.Select(p => (GeoPoint)p.Clone()));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // Select is deferred, so each enumeration builds fresh GeoCoordinate values from the
            // points as they are at that moment.
            return this.points.Select(p => new GeoCoordinate(p)).Cast<GeoCoordinate>();
        }

        public override WellKnownType WellKnownType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return WellKnownType.MultiPoint; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void FromWkb(byte[] wkb)
        {
            Fill<GeoMultiPoint>(wkb, FillFrom);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void FromWkt(string wkt)
        {
            Fill<GeoMultiPoint>(wkt, FillFrom);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoPoint GetCentroid()
        {
            return GetAverage(points);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate()
        {
            var result = new ValidationResult();

            if (points.Count == 0)
            {
                result.Error = "MultiPoint must have at least 1 Point.";
                result.IsValid = false;
            }
            else
            {
                // FirstOrDefault stops at the first failing point; with three points where the
                // second is invalid, the second point's result is returned and the third is never
                // validated.
                var firstInvalid = points.Select(p => p.Validate()).FirstOrDefault(v => !v.IsValid);
                if (firstInvalid != null)
                {
                    result = firstInvalid;
                }
            }

            return result;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Replace binds to the formatted list before the prefix is concatenated, so every
            // occurrence of Point inside the joined point texts is removed while the leading
            // MultiPoint stays intact.
            return "MultiPoint" + string.Format("({0})", string.Join(", ", this.points.Select(p => p.ToString()))).Replace("Point", string.Empty);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void FillFrom(GeoMultiPoint a)
        {
            // Clearing first makes repeated FromWkt or FromWkb calls replace the points instead of
            // appending to them.
            this.points.Clear();

            a.Points.ForEach(points.Add);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        static GeoPoint GetAverage(IEnumerable<GeoPoint> points)
        {
            // Null or empty input yields null, so GetCentroid of an empty multipoint returns null.
            if (points == null)
                return null;

            if (!points.Any())
                return null;

            double sumX = 0, sumY = 0, sumZ = 0;
            int countZ = 0, countAll = 0;

            foreach (var p in points)
            {
                sumX += p.X;
                sumY += p.Y;

                // Z is averaged only over points whose Z is not NaN and becomes 0 when none has
                // one; for (0,0,NaN) and (2,4,6) the result is (1,2,6).
                if (!double.IsNaN(p.Z))
                {
                    sumZ += p.Z;
                    countZ++;
                }

                countAll++;
            }

            sumX /= countAll;
            sumY /= countAll;
            sumZ = countZ == 0 ? 0 : sumZ / countZ;

            return new GeoPoint(sumX, sumY, sumZ);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            foreach (var p in Points)
            {
                p.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var p in Points)
            {
                p.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.ArgumentNullCheck(target, nameof(target));

            var distance = double.MaxValue;
            GeoPoint point = null;

            // For an ellipse the intersection test is asked of the target rather than of this
            // multipoint; in either branch an intersection returns null before any distance is
            // measured.
            if (target is GeoEllipse)
            {
                if (target.Intersects(this))
                {
                    return point;
                }
            }
            else
            {
                if (Intersects(target))
                {
                    return point;
                }
            }
            // Distances are compared in meters. Because the comparison is strict, the earlier
            // point wins a tie, and an empty list leaves the result null.
            foreach (var p in Points)
            {
                var dist = p.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (dist < distance)
                {
                    distance = dist;
                    point = p;
                }
            }
            return point;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Starts at double.MaxValue, which is what an empty multipoint returns.
            var distance = double.MaxValue;

            foreach (var point in Points)
            {
                var dist = point.GetDistanceTo(target, sourceUnit, targetUnit);
                if (dist < distance)
                {
                    distance = dist;
                }
            }

            return distance;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void Rotate(float angle, GeoPoint anchor)
        {
            ValidationHelper.ArgumentNullCheck(anchor, nameof(anchor));

            // The angle goes through MeasurementUtils.ToRadians once here, and the converted value
            // is handed to every point.
            var rotationAngle = MeasurementUtils.ToRadians(angle);

            foreach (var point in points)
            {
                point.Rotate(rotationAngle, anchor);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            // With no anchor given, points scale about the centroid computed before any point
            // moves; for an empty multipoint that centroid is null, but there are no points to
            // scale.
            var localAnchor = anchor ?? GetCentroid();

            Points.ForEach(v => v.ScaleBy(multiplicator, localAnchor));
        }
    }
}
