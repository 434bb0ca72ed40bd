/*
 * Models a mutable planar point with X, Y and an optional Z, and supplies the point-specific
 * operations the Geometry base class expects. Coordinates are set by constructors or properties,
 * or filled from WKT or WKB through Geometry.LoadWellKnownDataInternal, which hands a parsed point
 * back to UpdateWith. Distance requests enter GetDistanceToCore, which returns zero on
 * intersection and otherwise picks a helper by the target's exact type name. Most helpers reduce a
 * multi-part shape to the minimum distance over its parts by calling back into GetDistanceTo.
 * Translation, rotation and scaling overwrite X and Y in place and leave Z untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Geometries;


namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a two-dimensional location in a planar space.
    /// </summary>
    /// <remarks>
    /// Equivalent to the Well Known Text (WKT) "POINT".
    /// </remarks>
    public class GeoPoint : GeoPointBase
    {
        /// <summary>
        /// Half-width of the box GetBound builds, so a single point still yields a bound with
        /// nonzero width and height.
        /// </summary>
        private static readonly double tolerance = 0.000001;

        /// <summary>
        /// Backing fields for X, Y and Z; constructors without a z argument leave Z at 0.
        /// </summary>
        private double x;
        private double y;
        private double z;

        #region Constructors

        public GeoPoint()
            : this(0, 0)
        {
        }

        public GeoPoint(double x, double y)
            : this(x, y, 0)
        {
        }

        /// <summary>
        /// Copies only X and Y from the coordinate, so Z becomes 0.
        /// </summary>
        public GeoPoint(GeoCoordinate coordinate)
            : this(coordinate.X, coordinate.Y)
        {
        }

        public GeoPoint(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public GeoPoint(string wkt)
        {
            // Parses the WKT and copies the parsed point's X, Y and Z into this instance through
            // the UpdateWith callback.
            Geometry.LoadWellKnownDataInternal<GeoPoint>(wkt, UpdateWith);
        }

        public GeoPoint(byte[] wkb)
        {
            Geometry.LoadWellKnownDataInternal<GeoPoint>(wkb, UpdateWith);
        }

        #endregion

        #region Public Properties

        public double X
        {
            get { return this.x; }
            set { this.x = value; }
        }

        public double Y
        {
            get { return this.y; }
            set { this.y = value; }
        }

        public double Z
        {
            get { return this.z; }
            set { this.z = value; }
        }

        public override bool IsEmpty
        {
            // A point always carries coordinates, so it is never empty, even at the origin from
            // the parameterless constructor.
            get { return false; }
        }



        #endregion

        #region Public Methods

        public override GeoBound GetBound()
        {
            // Example: the point (10, 20) gives the values 9.999999, 19.999999, 10.000001 and
            // 20.000001.
            return new GeoBound(x - tolerance, y - tolerance, x + tolerance, y + tolerance);
        }

        public override Geometry Clone()
        {
            // Returns a new instance with the same X, Y and Z, so later changes to either point do
            // not affect the other.
            return new GeoPoint(x, y, z);
        }

        public override GeoPoint GetCentroid()
        {
            return new GeoPoint(x, y, z);
        }


        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // A point has exactly one vertex, built from this point.
            yield return new GeoCoordinate(this);
        }

        #endregion

        #region Implementation of Geometry

        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Point; }
        }

        public override void FromWkb(byte[] wkb)
        {
            // Overwrites this point's coordinates in place from the parsed WKB.
            Geometry.LoadWellKnownDataInternal<GeoPoint>(wkb, UpdateWith);
        }

        public override void FromWkt(string wkt)
        {
            Geometry.LoadWellKnownDataInternal<GeoPoint>(wkt, UpdateWith);
        }

        public GeoCoordinate ToCoordinate()
        {
            return new GeoCoordinate(this);
        }

        public override string ToString()
        {
            // Rounds to four decimals and omits Z; for example (1.234567, 2, 5) prints as
            // "Point(1.2346 2)".
            return string.Format("Point({0} {1})", Math.Round(x, 4), Math.Round(y, 4));
        }

        public string ToString(DecimalDegreeFormat format)
        {
            // Defaults to four decimals, the same precision as the parameterless ToString.
            return ToString(format, 4);
        }

        public string ToString(DecimalDegreeFormat format, int decimals)
        {
            string longitude = new DecimalDegreeInfo(X).ToString(format, decimals);
            if (X >= 0)
            {
                longitude += "E";
            }
            else
            {
                // For negative X the first character of the formatted text is dropped and W is
                // appended; X equal to 0 counts as east.
                longitude = longitude.Substring(1) + "W";
            }

            string latitude = new DecimalDegreeInfo(Y).ToString(format, decimals);
            if (Y >= 0)
            {
                latitude += "N";
            }
            else
            {
                // Same rule for latitude: negative Y drops the first character and gets S, while Y
                // equal to 0 counts as north.
                latitude = latitude.Substring(1) + "S";
            }

            return string.Format("{0} {1}", longitude, latitude);
        }

        private void UpdateWith(GeoPoint obj)
        {
            // Callback for LoadWellKnownDataInternal; copies all three coordinates from the parsed
            // point.
            this.x = obj.X;
            this.y = obj.Y;
            this.z = obj.Z;
        }

        public static GeoPoint operator -(GeoPoint point1, GeoPoint point2)
        {
            // Subtracts X and Y component by component and drops Z, so the result's Z is 0; (5, 7)
            // minus (2, 3) gives (3, 4).
            return new GeoPoint(point1.X - point2.X, point1.Y - point2.Y);
        }

        /// <summary>
        /// Gets the great circle based on the current point as a start point and target point as end point, default generates the line which contains 1000 segments
        /// </summary>
        /// <param name="targetPoint">The target point.</param>
        public GeoMultiLine GetGreatCircle(GeoPoint targetPoint)
        {
            return GetGreatCircle(targetPoint, 1000);
        }

        /// <summary>
        /// Gets the great circle based on the current point as a start point and target point as end point
        /// </summary>
        /// <param name="targetPoint">The target point.</param>
        /// <param name="segmentCount">The segment count, if the distance between start point and end very close, may not work correctly.</param>
        public GeoMultiLine GetGreatCircle(GeoPoint targetPoint, int segmentCount)
        {
            // Rejects a null target before any great-circle computation.
            ValidationHelper.CheckParamIsNotNull(targetPoint, "targetPoint");
            return MeasurementUtils.GetGreatCircle(this, targetPoint, segmentCount);
        }



        #region geopoint relationship methods

        public override bool Within(Geometry target)
        {
            var within = true;
            if (target is GeoBound)
            {
                var bound = target as GeoBound;
                // Treats UpperLeft.X and LowerRight.X as the x range and LowerRight.Y and
                // UpperLeft.Y as the y range, boundaries included; with corners (0, 10) and (10,
                // 0), the point (10, 5) is within and (11, 5) is not.
                if (X < bound.UpperLeft.X || X > bound.LowerRight.X || Y > bound.UpperLeft.Y || Y < bound.LowerRight.Y)
                {
                    within = false;
                }
            }
            else
            {
                // Targets other than a bound use the base class test.
                within = base.Within(target);
            }

            return within;
        }

        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            Collection<GeoPoint> crossings = new Collection<GeoPoint>();
            GeoPoint anotherPoint = target as GeoPoint;
            // Coordinates are compared with exact equality and no tolerance, and Z is ignored.
            if (anotherPoint != null && anotherPoint.X == this.X && anotherPoint.Y == this.Y)
            {
                crossings.Add(anotherPoint);
            }
            else
            {
                // A single point that does not match skips both branches below and yields an empty
                // collection.
                var multiPoint = target as GeoMultiPoint;
                if (multiPoint != null)
                {
                    for (int i = 0; i < multiPoint.Points.Count; i++)
                    {
                        if (multiPoint.Points[i].X == this.X && multiPoint.Points[i].Y == this.Y)
                        {
                            // This point is added once, even when several members of the
                            // multipoint match.
                            crossings.Add(this);
                            break;
                        }
                    }
                }
                else if (anotherPoint == null)
                {
                    // For non-point targets, the crossing is computed from the target's side with
                    // this point as the argument.
                    crossings = target.GetCrossing(this);
                }
            }

            return crossings;
        }

        #endregion

        #region local operations



        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            // Returns null when the target intersects this point; otherwise a new point with this
            // X and Y, with Z dropped.
            if (target.Intersects(this))
            {
                return null;
            }

            return new GeoPoint(X, Y);
        }

        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double returnValue;
            try
            {
                // Touching or overlapping shapes are at distance 0, so the helpers below only
                // handle a point lying outside the target.
                if (Intersects(target))
                {
                    returnValue = 0.0;
                    return returnValue;
                }
            }
            catch (NetTopologySuite.Geometries.TopologyException)
            {
                // A NetTopologySuite TopologyException raised during the intersection test is also
                // reported as distance 0.
                returnValue = 0.0;
                return returnValue;
            }

            // Dispatches on the exact runtime type name, so a subclass of any listed type goes to
            // the default branch.
            switch (target.GetType().Name)
            {
                case "GeoPoint":
                    returnValue = GetDistanceToPointShape((GeoPoint)target, targetUnit, sourceUnit);
                    break;
                case "GeoMultiPoint":
                    returnValue = GetDistanceToMultiPoint((GeoMultiPoint)target, targetUnit, sourceUnit);
                    break;
                case "GeoLine":
                    returnValue = GetDistanceToLineShape((GeoLine)target, targetUnit, sourceUnit);
                    break;
                case "GeoMultiLine":
                    returnValue = GetDistanceToMultiLine((GeoMultiLine)target, targetUnit, sourceUnit);
                    break;
                case "GeoRing":
                    returnValue = GetDistanceToRingShape((GeoRing)target, targetUnit, sourceUnit);
                    break;
                case "GeoPolygon":
                    returnValue = GetDistanceToPolygon((GeoPolygon)target, targetUnit, sourceUnit);
                    break;
                case "GeoMultiPolygon":
                    returnValue = GetDistanceToMultiPolygonShape((GeoMultiPolygon)target, targetUnit, sourceUnit);
                    break;
                case "GeoBound":
                    returnValue = GetDistanceToRectangle((GeoBound)target, targetUnit, sourceUnit);
                    break;
                case "GeoEllipse":
                    // Ellipse distance is computed by the ellipse itself, with this point as its
                    // target.
                    returnValue = ((GeoEllipse)target).GetDistanceTo(this, sourceUnit, targetUnit);
                    break;
                default:
                    // Any other type, such as a subclass of a shape above, is measured by the base
                    // class; calling the public GetDistanceTo would come back here without end.
                    returnValue = base.GetDistanceToCore(target, sourceUnit, targetUnit);
                    break;
            }

            return returnValue;
        }

        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Only X and Y are replaced; Z keeps its value.
            GeoPoint targetPoint = GeoCoordinateShared.TranslatePointByDegree(X, Y, distance, distanceUnit, angle, sourceUnit);
            X = targetPoint.X;
            Y = targetPoint.Y;
        }

        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            GeoPoint targetPoint = GeoCoordinateShared.TranslatePointByOffset(X, Y, offsetX, offsetY, offsetUnit, sourceUnit);
            X = targetPoint.X;
            Y = targetPoint.Y;
        }


        public override void Rotate(float angle, GeoPoint anchor)
        {
            ValidationHelper.CheckParamIsNotNull(anchor, "anchor");

            // Normalizes the angle before it is converted to radians.
            angle = MeasurementUtils.GetDegreeAngleInRange(angle);
            double radian = MeasurementUtils.ConvertDegreesToRadians(MeasurementUtils.GetDegreeAngleInRange(angle));
            // Rotation radius is the planar distance to the anchor; a point lying on the anchor
            // stays where it is.
            double distInner = GetDistanceBetweenTwoPoints(anchor);
            if (distInner != 0)
            {
                // Atan only returns values from -π/2 to π/2, so the branch below adds π when the
                // point lies left of the anchor; when X equals anchor.X the division gives an
                // infinity and Atan returns ±π/2.
                double startangle = Math.Atan((Y - anchor.Y) / (X - anchor.X));
                if (startangle > 0 && Y >= anchor.Y || (startangle <= 0 && X >= anchor.X))
                {
                    // 第一和第四象限
                }
                else
                {
                    // 第二和第三象限
                    startangle = Math.PI + startangle;

                }

                // Example: the point (-1, 0) about the origin gives a start angle of π, and with a
                // radian of π/2 the new point is (0, -1).
                double newX = distInner * Math.Cos(radian + startangle) + anchor.X;
                double newY = distInner * Math.Sin(radian + startangle) + anchor.Y;
                X = newX;
                Y = newY;
            }
        }

        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            // A null anchor leaves the point unchanged, and Z is never scaled.
            if (anchor != null)
            {
                // Example: multiplicator 2 with anchor (1, 1) moves (3, 2) to (5, 3).
                x = (x - anchor.X) * multiplicator + anchor.X;
                y = (y - anchor.Y) * multiplicator + anchor.Y;
            }
        }


        private double GetDistanceToRingShape(GeoRing target, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            // The ring is wrapped as the outer ring of a new polygon and measured as a polygon.
            return GetDistanceTo(new GeoPolygon() { OuterRing = target }, sourceUnit, targetUnit);
        }

        private double GetDistanceToMultiPolygonShape(GeoMultiPolygon target, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            // Starts at double.MaxValue, so a multipolygon with no polygons returns MaxValue; the
            // other minimum helpers below follow the same rule.
            double returnValue = double.MaxValue;
            double distance = 0.0;
            foreach (var item in target.Polygons)
            {
                distance = GetDistanceTo(item, sourceUnit, targetUnit);
                if (distance < returnValue)
                {
                    returnValue = distance;
                }
            }

            return returnValue;
        }

        private double GetDistanceToMultiPoint(GeoMultiPoint target, LengthUnit distanceUnit, GeoUnit sourceUnit)
        {
            double returnValue = double.MaxValue;
            double distance = 0.0;
            foreach (var point in target.Points)
            {
                distance = GetDistanceTo(point, sourceUnit, distanceUnit);

                if (distance < returnValue)
                {
                    returnValue = distance;
                }
            }

            return returnValue;
        }

        private double GetDistanceToMultiLine(GeoMultiLine targetShape, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double returnValue = double.MaxValue;
            double distance = 0.0;
            foreach (var item in targetShape.Lines)
            {
                distance = GetDistanceTo(item, sourceUnit, targetUnit);
                if (distance < returnValue)
                {
                    returnValue = distance;
                }
            }

            return returnValue;
        }

        private double GetDistanceToLineShape(GeoLine targetShape, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double returnValue = double.MaxValue;
            double distance = 0.0;

            // Takes the minimum distance over the line's individual segments.
            foreach (var line in targetShape.GetSegments())
            {
                distance = line.GetDistanceTo(this, sourceUnit, targetUnit);

                // Degree input is measured by the segment directly in targetUnit; other units take
                // the raw planar distance, which is converted once after the loop.
                if (sourceUnit == GeoUnit.Degree)
                {
                    distance = line.GetDistanceTo(this, sourceUnit, targetUnit);
                }
                else
                {
                    distance = line.GetDistanceTo(this);
                }


                if (distance < returnValue)
                {
                    returnValue = distance;
                }
            }

            //if point and line are all in the degree, the unit will change the target's one as it is KM, so need to ignore to calculate in this way.
            if (sourceUnit != GeoUnit.Degree)
            {
                // Converts the planar minimum from the source unit to targetUnit in one step.
                LengthUnit sourceLengthUnit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
                returnValue = GeoConversion.ConvertLength(returnValue, sourceLengthUnit, targetUnit);
            }
            return returnValue;
        }

        private double GetDistanceToRectangle(GeoBound target, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            // The bound is measured as the first polygon returned by ToPolygons.
            return GetDistanceTo(target.ToPolygons().First(), sourceUnit, targetUnit);
        }

        private double GetDistanceToPointShape(GeoPoint target, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double returnDist = 0;
            if (sourceUnit == GeoUnit.Degree)
            {
                // Degree coordinates are treated as longitude and latitude and measured by
                // MeasurementUtils directly in targetUnit.
                returnDist = MeasurementUtils.GetDistanceOfLonLats(this, target, targetUnit);
            }
            else
            {
                LengthUnit sourceLengthUnit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
                // For other units, the planar distance is taken in the source unit and then
                // converted to targetUnit.
                returnDist = GetDistanceBetweenTwoPoints(target);
                returnDist = GeoConversion.ConvertLength(returnDist, sourceLengthUnit, targetUnit);
            }
            return returnDist;
        }

        private double GetDistanceToPolygon(GeoPolygon target, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double distance = 0.0;

            double returnValue = double.MaxValue;

            // Measures only to the polygon's boundary lines; a point inside the polygon has
            // already returned 0 from the intersection test in GetDistanceToCore when reached from
            // there.
            GeoMultiLine lines = target.ToMultiLine();
            foreach (var item in lines.Lines)
            {
                distance = GetDistanceTo(item, sourceUnit, targetUnit);
                if (distance < returnValue)
                {
                    returnValue = distance;
                }
            }
            return returnValue;
        }

        private double GetDistanceBetweenTwoPoints(GeoPoint target)
        {
            // Plain Euclidean distance on X and Y with Z ignored; (0, 0) to (3, 4) gives 5.
            return Math.Sqrt(Math.Pow(X - target.X, 2) + Math.Pow(Y - target.Y, 2));
        }

        #endregion

        #endregion
    }
}
