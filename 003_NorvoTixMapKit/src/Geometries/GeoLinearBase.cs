using System;
using System.Collections.Generic;
using NetTopologySuite.Simplify;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the base class for linear spatial geometries, e.g. GeoLine and GeoMultiLine.
    /// </summary>
    public abstract class GeoLinearBase : Geometry
    {
        /// <summary>
        /// Gets the length of the linear geometry in meters, assuming that the length unit of geometry is in meters.
        /// </summary>
        /// <returns>The length of the linear geometry.</returns>
        public double GetLength()
        {
            return GetLength(GeoUnit.Meter, LengthUnit.Meter);
        }

        /// <summary>
        /// Gets the length of the linear geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target length unit of the returning length.</param>
        /// <returns>The length of the linear geometry.</returns>
        public double GetLength(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            ValidationHelper.CheckLicense();
            return GetLengthCore(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Core method to get the length of the linear geometry.
        /// </summary>
        /// <param name="sourceUnit">The source geometry length unit.</param>
        /// <param name="targetUnit">The target length unit of the returning length.</param>
        /// <returns>The length of the linear geometry.</returns>
        protected abstract double GetLengthCore(GeoUnit sourceUnit, LengthUnit targetUnit);

        /// <summary>
        /// Gets all the segments of this linear geometry.
        /// </summary>
        /// <returns>The segments, in the order of the vertices.</returns>
        public abstract IEnumerable<GeoLineSegment> GetSegments();

        /// <summary>
        /// Returns the part of the geometry between two percentages of its length.
        /// </summary>
        /// <param name="startDistancePercentage">The percentage of the length where the part begins.</param>
        /// <param name="distancePercentage">The percentage of the length that the part covers.</param>
        /// <param name="startPointMode">Whether the length is measured from the first or the last vertex.</param>
        /// <returns>The part of the geometry.</returns>
        public abstract GeoLinearBase GetSegmentation(float startDistancePercentage, float distancePercentage, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Returns the part of the geometry from its start to a percentage of its length.
        /// </summary>
        /// <param name="distancePercentage">The percentage of the length that the part covers.</param>
        /// <param name="startPointMode">Whether the length is measured from the first or the last vertex.</param>
        /// <returns>The part of the geometry.</returns>
        public abstract GeoLinearBase GetSegmentation(float distancePercentage, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Returns the part of the geometry between two distances along it.
        /// </summary>
        /// <param name="startingDistance">The distance along the geometry where the part begins.</param>
        /// <param name="distance">The length of the part.</param>
        /// <param name="distanceUnit">The unit of both distances.</param>
        /// <param name="sourceUnit">The unit of the geometry's coordinates.</param>
        /// <param name="startPointMode">Whether the distances are measured from the first or the last vertex.</param>
        /// <returns>The part of the geometry.</returns>
        public abstract GeoLinearBase GetSegmentation(double startingDistance, double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Returns the part of the geometry from its start, or to its end, up to a point.
        /// </summary>
        /// <param name="endPoint">The point where the part ends (or begins in Last mode).</param>
        /// <param name="startPointMode">Whether the part starts at the first or ends at the last vertex.</param>
        /// <returns>The part of the geometry.</returns>
        public abstract GeoLinearBase GetSegmentation(GeoPoint endPoint, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Returns the part of the geometry between the points closest to two points.
        /// </summary>
        /// <param name="startPoint">The point where the part begins.</param>
        /// <param name="endPoint">The point where the part ends.</param>
        /// <returns>The part of the geometry.</returns>
        public abstract GeoLinearBase GetSegmentation(GeoPoint startPoint, GeoPoint endPoint);

        /// <summary>
        /// Returns the point at a distance along the geometry.
        /// </summary>
        /// <param name="distance">The distance along the geometry.</param>
        /// <param name="distanceUnit">The unit of the distance.</param>
        /// <param name="sourceUnit">The unit of the geometry's coordinates.</param>
        /// <param name="startPointMode">Whether the distance is measured from the first or the last vertex.</param>
        /// <returns>The point.</returns>
        public abstract GeoPoint GetPoint(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Returns the point at a percentage of the length of the geometry.
        /// </summary>
        /// <param name="distancePercentage">The percentage of the length.</param>
        /// <param name="startPointMode">Whether the length is measured from the first or the last vertex.</param>
        /// <returns>The point.</returns>
        public abstract GeoPoint GetPoint(float distancePercentage, StartPointMode startPointMode = StartPointMode.First);

        /// <summary>
        /// Simplifies the geometry using the specified simplification algorithm.
        /// </summary>
        /// <param name="tolerance">The distance tolerance: vertices which have an effect less than this value are removed.</param>
        /// <param name="simplificationType">The simplification algorithm.</param>
        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            ValidationHelper.CheckNumberIsLargerThanZero(tolerance, "tolerance");

            NetTopologySuite.Geometries.Geometry source = GeometryConversion.ConvertToNts(this);
            NetTopologySuite.Geometries.Geometry simplified;

            // As for areas, any type other than these two uses the topology-preserving simplifier.
            if (simplificationType == SimplificationType.DouglasPeucker)
            {
                simplified = DouglasPeuckerSimplifier.Simplify(source, tolerance);
            }
            else if (simplificationType == SimplificationType.VisvalingamWhyatt)
            {
                simplified = VWSimplifier.Simplify(source, tolerance);
            }
            else
            {
                simplified = TopologyPreservingSimplifier.Simplify(source, tolerance);
            }

            // An empty result gives null.
            return GeometryConversion.ConvertFromNts(simplified);
        }

        /// <summary>
        /// Loads the geometry of type T parsed from well known text into this instance.
        /// </summary>
        protected static void FromWkt<T>(string wkt, Action<T> updateWith) where T : Geometry
        {
            LoadWellKnownDataInternal(wkt, updateWith);
        }

        /// <summary>
        /// Loads the geometry of type T parsed from well known binary into this instance.
        /// </summary>
        protected static void FromWkb<T>(byte[] wkb, Action<T> updateWith) where T : Geometry
        {
            LoadWellKnownDataInternal(wkb, updateWith);
        }

        /// <summary>
        /// Returns the centre of the bounding box of the coordinates.
        /// </summary>
        protected static GeoPoint FindMinimumBoundingBox(IEnumerable<GeoCoordinate> coordinates)
        {
            return Combine(coordinates).GetCentroid();
        }

        /// <summary>
        /// Returns whether a point lies on the segment between two coordinates: the distances
        /// from the point to both ends add up to the segment length, within rounding.
        /// </summary>
        protected static bool IsBetween(GeoCoordinate first, GeoCoordinate second, GeoPoint point)
        {
            double length = first.GetDistanceTo(second);
            double detour = Math.Sqrt(Math.Pow(point.X - first.X, 2) + Math.Pow(point.Y - first.Y, 2))
                + Math.Sqrt(Math.Pow(point.X - second.X, 2) + Math.Pow(point.Y - second.Y, 2));
            return detour - length <= 1e-9 * (1 + length);
        }
    }
}
