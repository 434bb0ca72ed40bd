using System;
using System.Collections.Generic;
using System.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a circle given by its center and radius, in the units of its coordinates.
    /// Topology, text and binary forms use the polygon from ToPolygon.
    /// </summary>
    public class GeoEllipse : GeoAreaBase
    {
        /// <summary>
        /// Number of vertices of the polygon that stands for the circle, one every 5 degrees.
        /// </summary>
        private static readonly int vertexCount = 72;

        private GeoPoint center;
        private double radius;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoEllipse" /> class.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius, in the units of the center's coordinates.</param>
        public GeoEllipse(GeoPoint center, double radius)
        {
            ValidationHelper.CheckParamIsNotNull(center, "center");
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(radius, "radius");
            this.center = center;
            this.radius = radius;
        }

        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Polygon; }
        }

        /// <summary>
        /// Returns the polygon whose vertices lie on the circle, counterclockwise from east.
        /// </summary>
        public GeoPolygon ToPolygon()
        {
            var ring = new GeoRing();
            for (int i = 0; i < vertexCount; i++)
            {
                double angle = 2 * Math.PI * i / vertexCount;
                ring.Coordinates.Add(new GeoCoordinate(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)));
            }

            ring.Coordinates.Add(ring.Coordinates[0].Clone());
            return new GeoPolygon(ring);
        }

        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            yield return this.ToPolygon();
        }

        public override void FromWkt(string wkt)
        {
            // A circle is written as a polygon, so it is read back as the circle centred in the
            // parsed shape's bound and as wide as its larger side; a circle written by ToWkt comes
            // back unchanged.
            this.UpdateWith(GeometryConversion.ConvertFromWkt(wkt).GetBound());
        }

        public override string ToWkt(CircularDirection circularDirection)
        {
            return this.ToPolygon().ToWkt(circularDirection);
        }

        public override byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            return this.ToPolygon().ToWkb(byteOrder, circularDirection);
        }

        public override Geometry Clone()
        {
            return new GeoEllipse(new GeoPoint(center.X, center.Y), radius);
        }

        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            return this.ToPolygon().GetVertices();
        }

        public override GeoPoint GetCentroid()
        {
            return new GeoPoint(center.X, center.Y);
        }

        public override GeoBound GetBound()
        {
            return new GeoBound(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
        }

        public override string ToString()
        {
            return string.Format("Ellipse({0} {1}, {2})", Math.Round(center.X, 4), Math.Round(center.Y, 4), Math.Round(radius, 4));
        }

        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return this.ToPolygon().GetSegments();
        }

        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            this.center.Translate(distance, distanceUnit, angle, sourceUnit);
        }

        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            this.center.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
        }

        /// <summary>
        /// Planar units give πr² exactly; degrees use the polygon on the sphere.
        /// </summary>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                return this.ToPolygon().GetArea(sourceUnit, targetUnit);
            }

            return GeoConversion.ConvertArea(Math.PI * radius * radius, MeasurementUtils.ConvertToAreaUnit(sourceUnit), targetUnit);
        }

        /// <summary>
        /// Planar units give 2πr exactly; degrees use the polygon on the sphere.
        /// </summary>
        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                return this.ToPolygon().GetPerimeter(sourceUnit, targetUnit);
            }

            return GeoConversion.ConvertLength(2 * Math.PI * radius, MeasurementUtils.ConvertToDistanceUnit(sourceUnit), targetUnit);
        }

        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            return this.ToPolygon().GetDistanceTo(target, sourceUnit, targetUnit);
        }

        private void UpdateWith(GeoBound bound)
        {
            this.center = bound.GetCentroid();
            this.radius = Math.Max(bound.Width, bound.Height) / 2;
        }
    }
}
