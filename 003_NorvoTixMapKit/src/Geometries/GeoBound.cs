/*
 * An axis-aligned rectangle stored as four doubles that acts both as an area geometry and as a
 * bounding box. Area, perimeter, buffer, WKT/WKB output, crossings and distance are handed to a
 * polygon built from the closed five-point ring that GetVertices yields. Containment,
 * disjointness, intersection and the intersection rectangle are computed straight from the edges
 * when the other geometry is also a GeoBound. Static factories build a bound that covers a set of
 * features or geometries, or one centred on a point and sized from a screen size and a resolution
 * or scale. Setters, Expand, FitSizeRatio, Translate and ScaleByCore change the fields in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    public class GeoBound : GeoAreaBase
    {
        /// <summary>
        /// How this bound relates to a target, as classified by GetRelationTo: Contained means this
        /// lies inside the target, and Containing means the target lies inside this.
        /// </summary>
        private enum SpatialRel
        {
            ApartFrom,
            Containing,
            Contained,
            Intersect
        }

        /// <summary>
        /// The four-argument constructor orders each min/max pair, but the property setters,
        /// UpdateWith and the in-place operations store values as they come.
        /// </summary>
        private double maxX;
        private double maxY;
        private double minX;
        private double minY;


        /// <summary>
        /// A zero-size bound at the origin; GetIntersection also returns this shape for bounds that
        /// do not overlap.
        /// </summary>
        public GeoBound()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Each pair is reordered, so corners may be passed in any order, e.g. (5, 0, 1, 3) gives
        /// minX 1 and maxX 5.
        /// </summary>
        public GeoBound(double minX, double minY, double maxX, double maxY)
        {
            this.minX = Math.Min(minX, maxX);
            this.minY = Math.Min(minY, maxY);
            this.maxX = Math.Max(minX, maxX);
            this.maxY = Math.Max(minY, maxY);
        }

        /// <summary>
        /// Any geometry type is accepted: the text is parsed and only its envelope is kept, so a
        /// polygon's WKT yields that polygon's bounding rectangle.
        /// </summary>
        public GeoBound(string wkt)
        {
            var bound = Geometry.ParseWkt(wkt).GetBound();
            minX = bound.MinX;
            minY = bound.MinY;
            maxX = bound.MaxX;
            maxY = bound.MaxY;
        }

        public GeoBound(byte[] wkb)
        {
            var bound = Geometry.ParseWkb(wkb).GetBound();
            minX = bound.MinX;
            minY = bound.MinY;
            maxX = bound.MaxX;
            maxY = bound.MaxY;
        }

        /// <summary>
        /// Each corner is a new coordinate on every call; "upper" is the larger Y value and "left"
        /// the smaller X value.
        /// </summary>
        public GeoCoordinate LowerLeft
        {
            get { return new GeoCoordinate(minX, minY); }
        }

        public GeoCoordinate LowerRight
        {
            get { return new GeoCoordinate(maxX, minY); }
        }

        public GeoCoordinate UpperLeft
        {
            get { return new GeoCoordinate(minX, maxY); }
        }

        public GeoCoordinate UpperRight
        {
            get { return new GeoCoordinate(maxX, maxY); }
        }

        public double MaxX
        {
            get { return maxX; }
            set { maxX = value; }
        }

        public double MaxY
        {
            get { return maxY; }
            set { maxY = value; }
        }

        public double MinX
        {
            get { return minX; }
            set { minX = value; }
        }

        public double MinY
        {
            get { return minY; }
            set { minY = value; }
        }

        /// <summary>
        /// Abs keeps Width and Height non-negative even if the setters have left a minimum larger
        /// than its maximum.
        /// </summary>
        public double Width
        {
            get { return Math.Abs(maxX - minX); }
        }

        public double Height
        {
            get { return Math.Abs(maxY - minY); }
        }

        /// <summary>
        /// Reporting Polygon matches the serializers below, which write the bound as a single
        /// rectangular polygon.
        /// </summary>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Polygon; }
        }

        public override Geometry Clone()
        {
            return new GeoBound(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// The ring runs upper-left, lower-left, lower-right, upper-right and repeats upper-left to
        /// close it, which is counter-clockwise when Y grows upward.
        /// </summary>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            yield return new GeoCoordinate(minX, maxY);
            yield return new GeoCoordinate(minX, minY);
            yield return new GeoCoordinate(maxX, minY);
            yield return new GeoCoordinate(maxX, maxY);
            yield return new GeoCoordinate(minX, maxY);
        }

        /// <summary>
        /// Replaces all four edges in place with the envelope of whatever geometry the bytes
        /// describe.
        /// </summary>
        public override void FromWkb(byte[] wkb)
        {
            GeoBound bound = GeometryConversion.ConvertFromWkb(wkb).GetBound();
            UpdateWith(bound);
        }

        public override void FromWkt(string wkt)
        {
            GeoBound bound = GeometryConversion.ConvertFromWkt(wkt).GetBound();
            UpdateWith(bound);
        }

        /// <summary>
        /// The circular direction is passed on to the polygon, which decides the ring order of the
        /// written text.
        /// </summary>
        public override string ToWkt(CircularDirection circularDirection)
        {
            return ToPolygons().First().ToWkt(circularDirection);
        }

        public override byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            return ToPolygons().First().ToWkb(byteOrder, circularDirection);
        }

        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            yield return new GeoPolygon(GetVertices());
        }

        /// <summary>
        /// Builds a new polygon on every call, so changing it never alters this bound.
        /// </summary>
        public GeoPolygon ToPolygon()
        {
            return new GeoPolygon(GetVertices());
        }

        /// <summary>
        /// Values are rounded to four decimals for display only, e.g. a minX of 1.234567 prints as
        /// 1.2346.
        /// </summary>
        public override string ToString()
        {
            return string.Format("GeoBound({0}, {1}, {2}, {3})",
                Math.Round(minX, 4),
                Math.Round(minY, 4),
                Math.Round(maxX, 4),
                Math.Round(maxY, 4));
        }

        public override GeoPoint GetCentroid()
        {
            // The centre is the midpoint of each pair, e.g. (0, 0, 10, 4) gives (5, 2).
            return new GeoPoint(((minX + maxX)*0.5), (minY + maxY)*0.5);
        }

        /// <summary>
        /// Returns a copy, so callers can expand or move the result without touching this bound.
        /// </summary>
        public override GeoBound GetBound()
        {
            return new GeoBound(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Lets a bound be passed where a polygon is expected; each conversion produces a fresh
        /// polygon.
        /// </summary>
        public static implicit operator GeoPolygon(GeoBound bound)
        {
            return bound.ToPolygons().First();
        }

        /// <summary>
        /// Units are forwarded unchanged, so degree-to-length handling is left to the polygon's own
        /// measurement code.
        /// </summary>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            return ToPolygons().First().GetArea(sourceUnit, targetUnit);
        }

        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            return ToPolygons().First().GetPerimeter(sourceUnit, targetUnit);
        }

        protected override GeoMultiPolygon GetBufferCore(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, BufferCapMode bufferCapMode)
        {
            return ToPolygons().First().GetBuffer(distance, distanceUnit, sourceUnit, bufferCapMode);
        }

        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return ToPolygons().First().GetSegments();
        }

        /// <summary>
        /// Grows this bound in place to the union of both envelopes and never shrinks it; e.g. (0,
        /// 0, 2, 2) expanded by (1, -1, 3, 1) becomes (0, -1, 3, 2). A GeoBound target is read
        /// directly, and any other geometry goes through GetBound.
        /// </summary>
        public void Expand(Geometry target)
        {
            GeoBound expandTarget = target is GeoBound
                ? (GeoBound)target
                : target.GetBound();

            minX = Math.Min(minX, expandTarget.MinX);
            minY = Math.Min(minY, expandTarget.MinY);
            maxX = Math.Max(maxX, expandTarget.MaxX);
            maxY = Math.Max(maxY, expandTarget.MaxY);
        }

        /// <summary>
        /// Each ratio is bound units per screen unit; taking the larger one means neither dimension
        /// shrinks. E.g. a 10 by 4 bound on a 100 by 100 screen gives ratios 0.1 and 0.04, so the
        /// multiplicator is 0.1 and the result is a 10 by 10 square about the same centre.
        /// </summary>
        public void FitSizeRatio(double screenWidth, double screenHeight)
        {
            // width/height is size in degree or meter (projected coordsys)
            // the bound is widened around its centre so that its aspect ratio matches the screen's
            // while still covering the whole original bound

            double multiplicator = Math.Max(Width/screenWidth, Height/screenHeight);
            double halfNewEnvelopeWidth = screenWidth*0.5*multiplicator;
            double halfNewEnvelopeHeight = screenHeight*0.5*multiplicator;
            // The centre must be read before the fields are overwritten below, because it is
            // derived from them.
            GeoPoint center = GetCentroid();

            // All four edges are set directly from the centre without reordering.
            minX = center.X - halfNewEnvelopeWidth;
            minY = center.Y - halfNewEnvelopeHeight;
            maxX = center.X + halfNewEnvelopeWidth;
            maxY = center.Y + halfNewEnvelopeHeight;
        }

        /// <summary>
        /// A null sequence yields null; features whose Geometry is null are skipped by the overload
        /// below.
        /// </summary>
        public static GeoBound CreateToInclude(IEnumerable<Feature> features)
        {
            return features != null
                ? CreateToInclude(features.Select(f => f.Geometry))
                : null;
        }

        /// <summary>
        /// Null items are ignored, and an empty or all-null sequence returns null rather than an
        /// empty bound.
        /// </summary>
        public static GeoBound CreateToInclude(IEnumerable<Geometry> geometries)
        {
            GeoBound result = null;

            if (geometries != null)
            {
                geometries.ForEach(geo =>
                {
                    if (geo == null)
                    {
                        return;
                    }

                    // The first non-null geometry's bound seeds the result, and expanding by that
                    // same geometry then leaves it unchanged; later items only enlarge it.
                    result = result ?? geo.GetBound();
                    result.Expand(geo);
                });
            }

            return result;
        }

        public static GeoBound Create(GeoPoint worldCenter, double worldScale, GeoUnit worldUnit, double screenWidth, double screenHeight)
        {
            return Create(new GeoCoordinate(worldCenter), worldScale, worldUnit, screenWidth, screenHeight);
        }

        /// <summary>
        /// The scale is first turned into a resolution for the given unit, then sized like the
        /// resolution overload.
        /// </summary>
        public static GeoBound Create(GeoCoordinate worldCenter, double worldScale, GeoUnit worldUnit, double screenWidth, double screenHeight)
        {
            double resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            return Create(worldCenter, resolution, screenWidth, screenHeight);
        }

        public static GeoBound Create(GeoPoint worldCenter, double resolution, double screenWidth, double screenHeight)
        {
            return Create(worldCenter.ToCoordinate(), resolution, screenWidth, screenHeight);
        }

        /// <summary>
        /// Half of the screen extent times the resolution is laid out on each side of the centre.
        /// E.g. centre (100, 50), resolution 2 and screen 800 by 600 give half-sizes 800 and 600,
        /// so the bound is (-700, -550, 900, 650).
        /// </summary>
        public static GeoBound Create(GeoCoordinate worldCenter, double resolution, double screenWidth, double screenHeight)
        {
            double halfEnvWidth = screenWidth * resolution / 2;
            double halfEnvHeight = screenHeight * resolution / 2;
            return new GeoBound(worldCenter.X - halfEnvWidth, worldCenter.Y - halfEnvHeight, worldCenter.X + halfEnvWidth, worldCenter.Y + halfEnvHeight);
        }

        /// <summary>
        /// Copies the four values as they are, without reordering them.
        /// </summary>
        private void UpdateWith(GeoBound newBound)
        {
            minX = newBound.MinX;
            minY = newBound.MinY;
            maxX = newBound.MaxX;
            maxY = newBound.MaxY;
        }

        #region Spatial analysis base methods

        /// <summary>
        /// For another GeoBound the edge test is inclusive, so equal bounds contain each other; any
        /// other geometry type is decided by the base class.
        /// </summary>
        public override bool Contains(Geometry target)
        {
            var isContained = false;
            var bound = target as GeoBound;
            if (bound == null)
            {
                isContained = base.Contains(target);
            }
            else
            {
                // check this.bound contains target
                if (MinX <= bound.MinX && MinY <= bound.MinY && MaxX >= bound.MaxX && MaxY >= bound.MaxY)
                {
                    isContained = true;
                }
            }

            return isContained;
        }

        /// <summary>
        /// The comparisons are strict, so bounds that only touch along an edge or a corner are not
        /// disjoint, which matches the inclusive Intersects test.
        /// </summary>
        public override bool Disjoints(Geometry target)
        {
            var targetBound = target as GeoBound;
            if (targetBound == null)
            {
                return base.Disjoints(target);
            }

            return DisjointInternal(targetBound);
        }

        private bool DisjointInternal(GeoBound targetEnv)
        {
            ValidationHelper.CheckParamIsNotNull(targetEnv, "targetEnv");
            return (MinX > targetEnv.MaxX) || (MaxX < targetEnv.MinX) || (MinY > targetEnv.MaxY) || (MaxY < targetEnv.MinY);
        }

        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            var poly = ToPolygons().First();
            return poly.GetCrossing(target);
        }

        /// <summary>
        /// Because targetBound is typed GeoBound, the call resolves to the private
        /// Intersects(GeoBound) overload rather than back to this method.
        /// </summary>
        public override bool Intersects(Geometry target)
        {
            var targetBound = target as GeoBound;
            if (targetBound != null)
            {
                return Intersects(targetBound);
            }
            return base.Intersects(target);
        }

        /// <summary>
        /// Overlap is decided by GetRelationTo. Disjoint bounds give a zero bound at the origin
        /// rather than null, and full containment returns a copy of the inner bound. Bounds that
        /// only touch count as a partial overlap: (0, 0, 1, 1) with (1, 0, 2, 1) yields the
        /// zero-width bound (1, 0, 1, 1).
        /// </summary>
        public virtual GeoBound GetIntersection(GeoBound target)
        {
            SpatialRel rel = GetRelationTo(target);
            switch (rel)
            {
                case SpatialRel.ApartFrom:
                    return new GeoBound();
                case SpatialRel.Containing:
                    return (GeoBound)target.Clone();
                case SpatialRel.Contained:
                    return (GeoBound)Clone();
                default:
                {
                    //intersect
                    return GetIntersectionBetweenTwoBounds(this, target);
                }
            }
        }

        /// <summary>
        /// Returns null rather than a point when the geometries intersect, touching included for a
        /// GeoBound target; otherwise the polygon form finds the point.
        /// </summary>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            if (Intersects(target))
            {
                return null;
            }

            var poly = ToPolygons().First();
            return poly.GetClosestPointTo(target, sourceUnit);
        }

        /// <summary>
        /// Intersecting geometries are at distance 0, which skips the polygon computation.
        /// </summary>
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            if (Intersects(target))
            {
                return 0; 
            }

            var poly = ToPolygons().First();
            return poly.GetDistanceTo(target, sourceUnit, targetUnit);
        }

        /// <summary>
        /// Only the upper-left and lower-right corners are moved, and the four edges are read back
        /// from them without reordering, so the new size follows from how each corner moves.
        /// </summary>
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            GeoPoint upperLeft = new GeoPoint(MinX, MaxY);
            GeoPoint lowerRight = new GeoPoint(MaxX, MinY);
            upperLeft.Translate(distance, distanceUnit, angle, sourceUnit);
            lowerRight.Translate(distance, distanceUnit, angle, sourceUnit);
            MinX = upperLeft.X;
            MaxY = upperLeft.Y;
            MaxX = lowerRight.X;
            MinY = lowerRight.Y;
        }

        /// <summary>
        /// Projected units convert the offset into the source's length unit. For degrees the
        /// longitude shift is computed at the MaxY latitude, and that one shift is applied to both
        /// X edges.
        /// </summary>
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            double lonOffset = 0;
            double latOffset = 0;
            if (sourceUnit != GeoUnit.Degree)
            {
                LengthUnit lengthUnit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);
                lonOffset = offsetX.ConvertLength(offsetUnit, lengthUnit);
                latOffset = offsetY.ConvertLength(offsetUnit, lengthUnit);
            }
            else
            {
                lonOffset = MeasurementUtils.GetLongitudeDiff(offsetX, offsetUnit, MaxY);
                latOffset = MeasurementUtils.GetLatitudeDiff(offsetY, offsetUnit);
            }

            // All four edges move by the same amounts, so width and height stay the same.
            MinX += lonOffset;
            MaxY += latOffset;
            MaxX += lonOffset;
            MinY += latOffset;
        }

        /// <summary>
        /// A zero angle returns this same instance, not a copy. Any other angle gives the same
        /// square whose side is the diagonal, which is large enough to hold the rectangle rotated
        /// about its centre; e.g. a 6 by 8 bound gives a 10 by 10 square.
        /// </summary>
        public GeoBound GetRotationToInclude(double angle)
        {
            if (angle == 0)
            {
                return this;
            }

            double diamater = Math.Sqrt(Math.Pow(Width, 2) + Math.Pow(Height, 2));
            double halfdiamater = diamater*0.5;
            GeoPoint centroid = GetCentroid();
            return new GeoBound(
                centroid.X - halfdiamater,
                centroid.Y - halfdiamater,
                centroid.X + halfdiamater,
                centroid.Y + halfdiamater);
        }

        /// <summary>
        /// Rotation acts on a polygon converted from this bound, so the bound itself is unchanged.
        /// The angle is first normalised by GetAngleInRange and then narrowed to float.
        /// </summary>
        public GeoPolygon GetRotation(double angle)
        {
            if (angle == 0)
            {
                return this;
            }

            GeoPoint centroid = GetCentroid();
            var poly = (GeoPolygon)this;
            poly.Rotate((float)GeoCommonHelper.GetAngleInRange(angle), centroid);
            return poly;
        }

        /// <summary>
        /// With no anchor the bound scales about its centre; e.g. (0, 0, 4, 2) scaled by 2 becomes
        /// (-2, -1, 6, 3).
        /// </summary>
        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            GeoPoint anchorPoint = anchor ?? GetCentroid();
            minX = (minX - anchorPoint.X)*multiplicator + anchorPoint.X;
            minY = (minY - anchorPoint.Y)*multiplicator + anchorPoint.Y;
            maxX = (maxX - anchorPoint.X)*multiplicator + anchorPoint.X;
            maxY = (maxY - anchorPoint.Y)*multiplicator + anchorPoint.Y;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// A null target gives false, and the inclusive comparisons make touching edges count as
        /// intersecting.
        /// </summary>
        private bool Intersects(GeoBound target)
        {
            return target != null && target.MinX <= maxX && target.MaxX >= minX && target.MinY <= maxY && target.MaxY >= minY;
        }

        /// <summary>
        /// Works with the upper-left (minX, maxY) and lower-right (maxX, minY) corners of both
        /// bounds.
        /// </summary>
        private SpatialRel GetRelationTo(GeoBound target)
        {
            ValidationHelper.CheckParamIsNotNull(target, "target");
            var intersect = SpatialRel.Intersect;

            double thisUpperLeftX = UpperLeft.X;
            double thisUpperLeftY = UpperLeft.Y;
            double thisLowerRightX = LowerRight.X;
            double thisLowerRightY = LowerRight.Y;
            double targetUpperLeftX = target.UpperLeft.X;
            double targetUpperLeftY = target.UpperLeft.Y;
            double targetLowerRightX = target.LowerRight.X;
            double targetLowerRightY = target.LowerRight.Y;

            // Apart only when the X or Y overlap interval is strictly empty, so bounds that share
            // an edge fall through to the area comparison.
            if (Math.Max(thisUpperLeftX, targetUpperLeftX) > Math.Min(thisLowerRightX, targetLowerRightX) ||
                Math.Max(thisLowerRightY, targetLowerRightY) > Math.Min(thisUpperLeftY, targetUpperLeftY))
            {
                intersect = SpatialRel.ApartFrom;
            }
            else
            {
                double intersectArea = (Math.Min(thisLowerRightX, targetLowerRightX) - Math.Max(thisUpperLeftX, targetUpperLeftX)) *
                        (Math.Min(thisUpperLeftY, targetUpperLeftY) - Math.Max(thisLowerRightY, targetLowerRightY));
                double thisArea = (thisLowerRightX - thisUpperLeftX) * (thisUpperLeftY - thisLowerRightY);
                double targetArea = (targetLowerRightX - targetUpperLeftX) * (targetUpperLeftY - targetLowerRightY);
                // Exact floating-point equality of the overlap area with each bound's own area
                // decides containment. This case is tested first, so two equal bounds come out as
                // Contained.
                if (thisArea == intersectArea)
                {
                    intersect = SpatialRel.Contained;
                }
                else if (targetArea == intersectArea)
                {
                    intersect = SpatialRel.Containing;
                }
                else
                {
                    intersect = SpatialRel.Intersect;
                }
            }

            return intersect;
        }

        /// <summary>
        /// Only called for a partial overlap. Each edge takes the target's value when it falls
        /// within the source's span, ends included, and the source's value otherwise.
        /// </summary>
        private static GeoBound GetIntersectionBetweenTwoBounds(GeoBound source, GeoBound target)
        {
            double minX = double.MinValue;
            double maxY = double.MinValue;
            double maxX = double.MaxValue;

            double targetUpperLeftX = target.UpperLeft.X;
            double targetUpperLeftY = target.UpperLeft.Y;
            double targetLowerRightX = target.LowerRight.X;
            double targetLowerRightY = target.LowerRight.Y;

            double thisUpperLeftX = source.UpperLeft.X;
            double thisUpperLeftY = source.UpperLeft.Y;
            double thisLowerRightX = source.LowerRight.X;
            double thisLowerRightY = source.LowerRight.Y;

            // E.g. source (0, 0, 4, 4) and target (2, -1, 6, 3): minX takes 2 and maxY takes 3
            // from the target, while the target's 6 and -1 fall outside the source, so maxX stays
            // 4 and the min Y stays 0, giving (2, 0, 4, 3).
            minX = (targetUpperLeftX >= thisUpperLeftX && targetUpperLeftX <= thisLowerRightX)
                       ? targetUpperLeftX
                       : thisUpperLeftX;

            maxY = (targetUpperLeftY >= thisLowerRightY && targetUpperLeftY <= thisUpperLeftY)
                       ? targetUpperLeftY
                       : thisUpperLeftY;

            maxX = (targetLowerRightX >= thisUpperLeftX && targetLowerRightX <= thisLowerRightX)
                       ? targetLowerRightX
                       : thisLowerRightX;

            double miny = (targetLowerRightY >= thisLowerRightY && targetLowerRightY <= thisUpperLeftY)
                              ? targetLowerRightY
                              : thisLowerRightY;

            // The ordering constructor makes sure that each minimum in the result is not larger
            // than its maximum.
            return new GeoBound(minX, miny, maxX, maxY);
        }
        #endregion
    }
}
