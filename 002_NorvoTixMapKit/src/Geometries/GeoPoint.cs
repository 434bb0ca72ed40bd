/*
 * Holds a mutable point with X, Y and Z coordinates, built directly or parsed from WKT or WKB by
 * base-class helpers that hand back a parsed point whose coordinates are copied into this
 * instance. It answers geometry queries in point terms: a tiny bound, itself as centroid and
 * single vertex, inclusive bound containment and exact-coordinate crossings. Distance requests
 * pass through GetDistanceToCore, which picks a private DistanceTo overload by the target's
 * runtime type name; these overloads call the public GetDistanceTo on each part, re-enter the
 * dispatch and keep the minimum. Translations, scaling and rotation overwrite X and Y in place and
 * leave Z as it was.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Utilities;
using System.Linq;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a single point
    /// </summary>
    public class GeoPoint : GeoPointBase
    {
        /// <summary>
        /// Half-width of the box GetBound builds around the point, so the bound has nonzero size;
        /// for (10, 20) it spans (9.999999, 19.999999) to (10.000001, 20.000001).
        /// </summary>
        private static readonly double E = 0.000001d;

        /// <summary>
        /// Init a point with Zero (0,0)
        /// </summary>
        public GeoPoint()
            : this(0.0d, 0.0d)
        {
        }

        /// <summary>
        /// Init a point from given coordinates
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public GeoPoint(double x, double y)
            : this(x, y, 0.0d)
        {
        }

        /// <summary>
        /// Init a point from given coordinate
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public GeoPoint(double x, double y, double z)
        {
            // The shorter constructors chain here, so new GeoPoint() is (0, 0, 0) and new
            // GeoPoint(x, y) has Z = 0.
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        /// Init a point using Well Known Text(WKT)
        /// </summary>
        /// <param name="wkt"></param>
        public GeoPoint(string wkt)
        {
            // FromWktCore parses the text and passes the parsed point to the callback; the fields
            // stay at their default 0 until the callback copies all three coordinates.
            FromWktCore(wkt, delegate(GeoPoint geometry)
                        {
                            _x = geometry.X;
                            _y = geometry.Y;
                            _z = geometry.Z;
                        });
        }

        /// <summary>
        /// Init a point using Well Known Binary(WKB)
        /// </summary>
        /// <param name="wkb"></param>
        public GeoPoint(byte[] wkb)
        {
            // Same pattern as the WKT constructor: the parsed point is only a carrier, and its X,
            // Y and Z are copied into this instance.
            FromWkbCore(wkb, geometry =>
                             {
                                 _x = geometry.X;
                                 _y = geometry.Y;
                                 _z = geometry.Z;
                             });
        }

        double _x;
        ///<summary>X coordinate</summary>
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        double _y;
        /// <summary>Y coordinate</summary>
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        double _z;
        /// <summary>Z coordinate</summary>
        public double Z
        {
            get { return _z; }
            set { _z = value; }
        }

        /// <summary>
        /// Determine weather the instance is empty or not
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                // A point always reports non-empty, including the default (0, 0, 0).
                return (false);
            }
        }

        /// <summary>
        /// Get the boundary of the point
        /// </summary>
        public override GeoBound GetBound()
        {
            // Uses E as half-width because a zero-size bound would have no area; Z takes no part.
            return new GeoBound(_x - E, _y - E, _x + E, _y + E);
        }

        /// <summary>
        /// Gets a clone of the geometry
        /// </summary>
        /// <returns></returns>
        public override Geometry Clone()
        {
            // Returns an independent copy with all three coordinates, so later changes to either
            // point do not affect the other.
            return (new GeoPoint(_x, _y, _z));
        }

        /// <summary>
        /// Get the geometry's centroid
        /// </summary>
        public override GeoPoint GetCentroid()
        {
            // A new point, not this instance, so moving the returned centroid leaves this point
            // where it is.
            return new GeoPoint(_x, _y, _z);
        }

        /// <summary>
        /// Gets an enumerator of the vertices (GeoCoordinates) of the Geometry.
        /// </summary>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // A point has exactly one vertex, built from this instance.
            yield return new GeoCoordinate(this);
        }

        /// <summary>Gets a value that represents the well known type of the instance</summary>
        public override WellKnownType WellKnownType
        {
            get
            {
                return WellKnownType.Point;
            }
        }

        /// <summary>Initializes a new geometry by using Well-known Binary(WKB)</summary>
        /// <param name="wkb"></param>
        public override void FromWkb(byte[] wkb)
        {
            // Re-initializes this existing instance, overwriting X, Y and Z, including a Z that
            // was set earlier.
            FromWkbCore(wkb, delegate(GeoPoint geometry)
                             {
                                 _x = geometry.X;
                                 _y = geometry.Y;
                                 _z = geometry.Z;
                             });
        }

        /// <summary>
        /// Initalizes a new gemoetry instance by using Well-known Text(WKT)
        /// </summary>
        /// <param name="wkt"></param>
        public override void FromWkt(string wkt)
        {
            // Like FromWkb, the parsed point's coordinates replace all three fields of this
            // instance.
            FromWktCore(wkt, delegate(GeoPoint geometry)
                             {
                                 _x = geometry.X;
                                 _y = geometry.Y;
                                 _z = geometry.Z;
                             });
        }

        /// <summary>
        /// Gets a coordinate of the Point
        /// </summary>
        public GeoCoordinate ToCoordinate()
        {
            return new GeoCoordinate(this);
        }

        /// <summary>
        /// Converts to string compatiable with WKT standard
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Z is omitted and X and Y are rounded to 4 decimals with Math.Round's default
            // midpoint handling, e.g. (1.23456, -2, 7) gives "Point(1.2346 -2)".
            return string.Format("Point({0} {1})", Math.Round(_x, 4), Math.Round(_y, 4));
        }

        /// <summary>
        /// Converts latitude and longitude coordinate to dms string.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string ToString(DecimalDegreeFormat format)
        {
            // Uses 4 decimals, matching the rounding in the parameterless ToString.
            return ToString(format, 4);
        }

        /// <summary>
        /// Converts latitude and longitude coordinate to dms string.
        /// </summary>
        /// <param name="format">The Decimal-degree format</param>
        /// <param name="decimals">The number of precision decimals</param>
        /// <returns></returns>
        public string ToString(DecimalDegreeFormat format, int decimals)
        {
            // X is formatted as longitude and Y as latitude; for a negative value the first
            // character of the formatted text is removed before W or S is appended, while zero and
            // positive values keep their text and get E or N.
            string lonString = new DecimalDegreeInfo(X).ToString(format, decimals);
            if (X >= 0) lonString += "E"; else lonString = lonString.Substring(1) + "W";
            string latString = new DecimalDegreeInfo(Y).ToString(format, decimals);
            if (Y >= 0) latString += "N"; else latString = latString.Substring(1) + "S";
            // Longitude comes first, then latitude, separated by one space.
            return string.Format(@"{0} {1}", lonString, latString);
        }

        /// <summary>
        /// Moves X and Y away from or toward the anchor by the multiplicator; a null anchor leaves
        /// the point unchanged and Z is never scaled. Example: X = 4, anchor X = 2, multiplicator 3
        /// gives (4 - 2) * 3 + 2 = 8.
        /// </summary>
        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            if (anchor == null)
            {
                return;
            }
            _x = ((_x - anchor.X) * multiplicator) + anchor.X;
            _y = ((_y - anchor.Y) * multiplicator) + anchor.Y;
        }

        /// <summary>
        /// Subtracts point_ "point2" of point "point1"
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static GeoPoint operator -(GeoPoint point1, GeoPoint point2)
        {
            // The difference is a 2D point: Z of the result is 0 whatever the operands' Z values.
            return new GeoPoint(point1.X - point2.X, point1.Y - point2.Y);
        }

        #region measurement

        /// <summary>
        /// Returns the great circle from 'this' to targetPoint, as a MultiLine
        /// </summary>
        public GeoMultiLine GetGreatCircle(GeoPoint targetPoint)
        {
            // Defaults to 1000 segments for the great-circle line.
            return GetGreatCircle(targetPoint, 1000);
        }

        /// <summary>
        /// Returns the great circle from 'this' to targetPoint, as a MultiLine
        /// Set the segment count explicitly
        /// </summary>
        public GeoMultiLine GetGreatCircle(GeoPoint targetPoint, int segmentCount)
        {
            // A null target is rejected here before the measurement helper is called.
            ValidationHelper.ArgumentNotNull(targetPoint, "targetPoint");
            return MeasurementUtils.GetGreatCircle(this, targetPoint, segmentCount);
        }

        #endregion

        #region Predicates

        /// <summary>
        /// For a GeoBound the test is inclusive on every edge, with UpperLeft giving minimum X and
        /// maximum Y and LowerRight giving maximum X and minimum Y; e.g. with UpperLeft (0, 10) and
        /// LowerRight (10, 0), (10, 5) is within but (11, 5) is not. Other targets go to the base
        /// implementation.
        /// </summary>
        public override bool Within(Geometry target)
        {
            bool result = true;
            if (target is GeoBound)
            {
                var bound = target as GeoBound;
                if (X < bound.UpperLeft.X)
                {
                    result = false;
                    return result;
                }
                if (X > bound.LowerRight.X)
                {
                    result = false;
                    return result;
                }
                if (Y > bound.UpperLeft.Y)
                {
                    result = false;
                    return result;
                }
                if (Y < bound.LowerRight.Y)
                {
                    result = false;
                    return result;
                }
            }
            else
            {
                result = base.Within(target);
            }
            return result;
        }

        /// <summary>
        /// Point targets match only on exact X and Y equality with no tolerance, and Z is ignored.
        /// </summary>
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            Collection<GeoPoint> result = new Collection<GeoPoint>();
            if (target is GeoPoint)
            {
                GeoPoint point = (target as GeoPoint);
                if (point.X == X && point.Y == Y)
                {
                    // The target instance is added, not this one, though both have the same X and
                    // Y.
                    result.Add(point);
                }
            }
            else if (target is GeoMultiPoint)
            {
                GeoMultiPoint mPoint = (target as GeoMultiPoint);
                for (int i = 0; i < mPoint.Points.Count; i++)
                {
                    if (mPoint.Points[i].X == X && mPoint.Points[i].Y == Y)
                    {
                        // This point is added once and the loop stops, so several equal points in
                        // the multipoint still produce a single crossing.
                        result.Add(this);
                        break;
                    }
                }
            }
            else
            {
                // Other geometry types answer the crossing from their own side, with this point as
                // the argument.
                result = target.GetCrossing(this);
            }
            return result;
        }

        #endregion Predicates

        #region Query

        /// <summary>
        /// Returns null when the target intersects this point; otherwise returns a new 2D copy of
        /// this point, dropping Z.
        /// </summary>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            if (target.Intersects(this))
            {
                return null;
            }
            GeoPoint result = new GeoPoint(X, Y);
            return result;
        }

        /// <summary>
        /// Any intersection, or a TopologyException thrown while testing for one, yields a distance
        /// of 0 before any measuring.
        /// </summary>
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            try
            {
                if (Intersects(target))
                {
                    return 0;
                }
            }
            catch (Topologies.TopologyException)
            {
                return 0;
            }
            // Matching is by exact type name, so a subclass of one of these types falls to the
            // default branch.
            switch (target.GetType().Name)
            {
                case "GeoPoint":
                    return this.DistanceTo((GeoPoint)target, targetUnit, sourceUnit);
                case "GeoMultiPoint":
                    return this.DistanceTo((GeoMultiPoint)target, targetUnit, sourceUnit);
                case "GeoLine":
                    return this.DistanceTo((GeoLine)target, targetUnit, sourceUnit);
                case "GeoMultiLine":
                    return this.DistanceTo((GeoMultiLine)target, targetUnit, sourceUnit);
                case "GeoRing":
                    return this.DistanceTo((GeoRing)target, targetUnit, sourceUnit);
                case "GeoPolygon":
                    return this.DistanceTo((GeoPolygon)target, targetUnit, sourceUnit);
                case "GeoMultiPolygon":
                    return this.DistanceTo((GeoMultiPolygon)target, targetUnit, sourceUnit);
                case "GeoBound":
                    return this.DistanceTo((GeoBound)target, targetUnit, sourceUnit);
                case "GeoEllipse":
                    // An ellipse measures from its own side, with the unit arguments in
                    // sourceUnit, targetUnit order, unlike the private overloads above, which take
                    // targetUnit first.
                    return ((GeoEllipse)target).GetDistanceTo(this, sourceUnit, targetUnit);
                default:
                    // Unmatched types, such as a subclass of a shape above, are measured by the base
                    // class; the public GetDistanceTo would route back into this method.
                    return base.GetDistanceToCore(target, sourceUnit, targetUnit);
            }
        }

        #endregion Query

        #region Affine Transformations

        /// <summary>
        /// CalculateDestinationPoint gives the position reached from X, Y by the distance along the
        /// angle; only X and Y are replaced.
        /// </summary>
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            GeoPoint newPoint = GeoCoordinateShared.CalculateDestinationPoint(X, Y, distance, distanceUnit, angle, sourceUnit);
            X = newPoint.X;
            Y = newPoint.Y;
        }

        /// <summary>
        /// The offsets are applied through ApplyOffset in offsetUnit; Z keeps its value.
        /// </summary>
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            GeoPoint newPoint = GeoCoordinateShared.ApplyOffset(X, Y, offsetX, offsetY, offsetUnit, sourceUnit);
            X = newPoint.X;
            Y = newPoint.Y;
        }

        /// <summary>
        /// Rotates X and Y around the anchor using planar distance and angle, x = d cos(r + a0) +
        /// anchor X and y = d sin(r + a0) + anchor Y, where a0 is the point's starting angle from
        /// the anchor; e.g. (1, 0) around (0, 0) with r = pi/2 ends near (0, 1). A null anchor is
        /// rejected and a point on the anchor is left as is.
        /// </summary>
        public override void Rotate(float angle, GeoPoint anchor)
        {
            ValidationHelper.ArgumentNotNull(anchor, "anchor");
            angle = MeasurementUtils.NormalizeAngle(angle);
            float normalizedAngle = MeasurementUtils.NormalizeAngle(angle);
            double radian = MeasurementUtils.AngleToRadian(normalizedAngle);
            double distance = DistanceTo(anchor);
            if (distance == 0)
            {
                return;
            }
            double deltaY = (Y - anchor.Y);
            double deltaX = (X - anchor.X);
            // When deltaX is 0 the slope is an infinity and Math.Atan returns plus or minus pi/2,
            // which is the correct vertical angle.
            double slope = deltaY / deltaX;
            double initAngle = Math.Atan(slope);
            // Math.Atan only returns angles in (-pi/2, pi/2), so points left of the anchor get pi
            // added; e.g. (-1, 1) around (0, 0) gives atan(-1) = -pi/4, corrected to 3pi/4.
            if (initAngle <= 0 || Y < anchor.Y)
            {
                if (X < anchor.X)
                    initAngle = Math.PI + initAngle;
            }
            double x = (distance * Math.Cos(radian + initAngle)) + anchor.X;
            double y = (distance * Math.Sin(radian + initAngle)) + anchor.Y;
            X = x;
            Y = y;
        }

        #endregion Affine Transformations

        #region Private

        /// <summary>
        /// The ring is wrapped as a polygon's outer ring so it takes the polygon path, including
        /// the intersection check that can return 0.
        /// </summary>
        private double DistanceTo(GeoRing ring, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            return GetDistanceTo(new GeoPolygon { OuterRing = ring }, sourceUnit, targetUnit);
        }

        /// <summary>
        /// Keeps the smallest distance over all polygons; with no polygons, Double.MaxValue is
        /// returned.
        /// </summary>
        private double DistanceTo(GeoMultiPolygon multiPolygon, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double minDistance = Double.MaxValue;
            double distance = 0;
            foreach (GeoPolygon polygon in multiPolygon.Polygons)
            {
                distance = GetDistanceTo(polygon, sourceUnit, targetUnit);
                if (distance < minDistance)
                {
                    minDistance = distance;
                }
            }

            return minDistance;
        }

        /// <summary>
        /// Keeps the smallest distance to any member point; an empty multipoint gives
        /// Double.MaxValue.
        /// </summary>
        private double DistanceTo(GeoMultiPoint mPoint, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double minDistance = Double.MaxValue;
            double distance = 0;
            foreach (GeoPoint point in mPoint.Points)
            {
                distance = GetDistanceTo(point, sourceUnit, targetUnit);
                if (distance < minDistance)
                {
                    minDistance = distance;
                }
            }

            return minDistance;
        }

        /// <summary>
        /// Keeps the smallest distance to any member line; with no lines the result is
        /// Double.MaxValue.
        /// </summary>
        private double DistanceTo(GeoMultiLine multiline, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double minDistance = Double.MaxValue;
            double distance = 0;
            foreach (GeoLine line in multiline.Lines)
            {
                distance = GetDistanceTo(line, sourceUnit, targetUnit);
                if (distance < minDistance)
                {
                    minDistance = distance;
                }
            }

            return minDistance;
        }

        /// <summary>
        /// Degree inputs are measured per segment directly in the target unit; other units are
        /// measured planar in the source unit, and only the minimum is converted afterwards. With
        /// no segments the starting Double.MaxValue is what is returned or converted.
        /// </summary>
        private double DistanceTo(GeoLine line, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double minDistance = Double.MaxValue;
            double distance = 0;
            foreach (GeoLineSegment segment in line.GetSegments())
            {
                if (sourceUnit == GeoUnit.Degree)
                {
                    distance = segment.GetDistanceTo(this, sourceUnit, targetUnit);
                }
                else
                {
                    distance = segment.GetDistanceTo(this);
                }
                if (distance < minDistance)
                {
                    minDistance = distance;
                }
            }
            if (sourceUnit != GeoUnit.Degree)
            {
                // Converting once after the loop keeps every comparison in the same unit; e.g. a
                // minimum of 1500 in metres becomes 1.5 when kilometres are requested.
                LengthUnit sourceLengthUnit = MeasurementUtils.ConvertToLengthUnit(sourceUnit);
                minDistance = GeoConversion.ConvertLength(minDistance, sourceLengthUnit, targetUnit);
            }
            return minDistance;
        }

        private double DistanceTo(GeoBound bound, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            // Only the first polygon produced by the bound is measured.
            double distance = GetDistanceTo(bound.ToPolygons().First(), sourceUnit, targetUnit);
            return distance;
        }

        private double DistanceTo(GeoPoint point, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double distance = 0.0d;
            if (sourceUnit == GeoUnit.Degree)
            {
                GeoPoint p1 = this;
                GeoPoint p2 = point;
                // Degree inputs use the distance over the earth in the target unit, rather than
                // planar distance.
                distance = MeasurementUtils.GetDegreeDistanceFromPoints(p1, p2, targetUnit);
            }
            else
            {
                // Non-degree inputs use planar distance in the source unit, then convert it; e.g.
                // (0, 0) to (3, 4) is 5 source units before conversion.
                LengthUnit sourceLengthUnit = MeasurementUtils.ConvertToLengthUnit(sourceUnit);
                distance = DistanceTo(point);
                distance = GeoConversion.ConvertLength(distance, sourceLengthUnit, targetUnit);
            }
            return distance;
        }

        /// <summary>
        /// The polygon's rings are measured as lines and the smallest distance wins; a point inside
        /// the polygon has already returned 0 through the intersection check in GetDistanceToCore.
        /// </summary>
        private double DistanceTo(GeoPolygon polygon, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double distance = 0.0d;
            double minDistance = Double.MaxValue;
            GeoMultiLine mlRing = polygon.ToMultiLine();
            foreach (GeoLine ring in mlRing.Lines)
            {
                distance = GetDistanceTo(ring, sourceUnit, targetUnit);
                if (distance < minDistance)
                {
                    minDistance = distance;
                }
            }

            return minDistance;
        }

        private double DistanceTo(GeoPoint point)
        {
            // Planar Euclidean distance over X and Y only, ignoring Z; e.g. (0, 0) to (3, 4) gives
            // 5.
            return Math.Sqrt(Math.Pow(X - point.X, 2) + Math.Pow(Y - point.Y, 2));
        }

        #endregion Private
    }
}
