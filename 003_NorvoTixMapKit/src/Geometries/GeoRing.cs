using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a closed ring of vertices, the boundary of a polygon; the first vertex is
    /// repeated as the last one.
    /// </summary>
    /// <remarks>
    /// Equivalent to the Well Known Text (WKT) "LINEARRING"; its well known binary is that of a
    /// polygon with this one ring.
    /// </remarks>
    public class GeoRing : GeoAreaBase, IEnumerable<GeoCoordinate>
    {
        private Collection<GeoCoordinate> coordinates;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoRing" /> class.
        /// </summary>
        public GeoRing()
            : this((IEnumerable<GeoCoordinate>)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoRing" /> class.
        /// </summary>
        /// <param name="coordinates">The vertices; a null sequence gives an empty ring.</param>
        public GeoRing(IEnumerable<GeoCoordinate> coordinates)
        {
            // The coordinate instances are added as given, not copied.
            this.coordinates = new Collection<GeoCoordinate>();
            if (coordinates != null)
            {
                coordinates.ForEach(this.coordinates.Add);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoRing" /> class.
        /// </summary>
        /// <param name="wkt">The well known text of a linear ring.</param>
        public GeoRing(string wkt)
        {
            this.coordinates = new Collection<GeoCoordinate>();
            LoadWellKnownDataInternal<GeoRing>(wkt, this.UpdateWith);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoRing" /> class.
        /// </summary>
        /// <param name="wkb">The well known binary of a polygon; its outer ring is taken.</param>
        public GeoRing(byte[] wkb)
        {
            this.coordinates = new Collection<GeoCoordinate>();
            this.FromWkb(wkb);
        }

        /// <summary>
        /// Gets the vertices of the ring.
        /// </summary>
        public Collection<GeoCoordinate> Coordinates
        {
            get { return this.coordinates; }
        }

        /// <summary>
        /// Gets the WellKnownType of the Geometry; a ring is written as a polygon.
        /// </summary>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Polygon; }
        }

        public override void FromWkt(string wkt)
        {
            LoadWellKnownDataInternal<GeoRing>(wkt, this.UpdateWith);
        }

        public override void FromWkb(byte[] wkb)
        {
            LoadWellKnownDataInternal<GeoPolygon>(wkb, p => this.UpdateWith(p.OuterRing));
        }

        public override byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            return new GeoPolygon(this).ToWkb(byteOrder, circularDirection);
        }

        public override Geometry Clone()
        {
            return new GeoRing(this.coordinates.Select(c => c.Clone()));
        }

        /// <summary>
        /// Gets the vertices; they are the ring's own coordinates, so editing them edits the ring.
        /// </summary>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            return this.coordinates;
        }

        public override ValidationResult Validate()
        {
            var result = new ValidationResult();
            if (this.coordinates.Count < 4)
            {
                result.IsValid = false;
                result.Error = "LinearRing must have at least 4 points.";
            }
            else if (this.coordinates.First() != this.coordinates.Last())
            {
                result.IsValid = false;
                result.Error = "The first and the last point of a LinearRing must be the same.";
            }

            return result;
        }

        public override string ToString()
        {
            return string.Format("Ring({0})", string.Join(", ", this.coordinates.Select(c => string.Format("{0} {1}", Math.Round(c.X, 4), Math.Round(c.Y, 4)))));
        }

        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            yield return new GeoPolygon(this);
        }

        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            for (int i = 1; i < this.coordinates.Count; i++)
            {
                yield return new GeoLineSegment(this.coordinates[i - 1].X, this.coordinates[i - 1].Y, this.coordinates[i].X, this.coordinates[i].Y);
            }
        }

        /// <summary>
        /// Gets the direction in which the vertices run, with Y pointing up.
        /// </summary>
        public CircularDirection GetCircularDirection()
        {
            return GetSignedArea(this.coordinates) < 0 ? CircularDirection.Clockwise : CircularDirection.Counterclockwise;
        }

        /// <summary>
        /// Returns whether the ring's vertices must be reversed to run in the given direction;
        /// Default keeps every ring as it is.
        /// </summary>
        public static bool NeedReverseForDirection(GeoRing ring, CircularDirection circularDirection)
        {
            return circularDirection != CircularDirection.Default && ring.GetCircularDirection() != circularDirection;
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

        public IEnumerator<GeoCoordinate> GetEnumerator()
        {
            return this.coordinates.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Planar units use the shoelace formula. For degrees the ring is taken on a sphere of the
        /// earth's radius: the area is R² times half the absolute sum of
        /// (lon2 - lon1) * (2 + sin lat1 + sin lat2) over the edges, in radians.
        /// </summary>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                double sum = 0;
                for (int i = 1; i < this.coordinates.Count; i++)
                {
                    sum += GeoConversion.ConvertToRadian(this.coordinates[i].X - this.coordinates[i - 1].X)
                        * (2 + Math.Sin(GeoConversion.ConvertToRadian(this.coordinates[i - 1].Y)) + Math.Sin(GeoConversion.ConvertToRadian(this.coordinates[i].Y)));
                }

                double squareKilometers = Math.Abs(sum) / 2 * MeasurementUtils.EarthRadius * MeasurementUtils.EarthRadius;
                return GeoConversion.ConvertArea(squareKilometers, AreaUnit.SquareKilometers, targetUnit);
            }

            return GeoConversion.ConvertArea(Math.Abs(GetSignedArea(this.coordinates)), MeasurementUtils.ConvertToAreaUnit(sourceUnit), targetUnit);
        }

        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            double perimeter = 0;
            for (int i = 1; i < this.coordinates.Count; i++)
            {
                perimeter += this.coordinates[i - 1].GetDistanceTo(this.coordinates[i], sourceUnit, targetUnit);
            }

            return perimeter;
        }

        private void UpdateWith(GeoRing ring)
        {
            this.coordinates.Clear();
            ring.Coordinates.ForEach(this.coordinates.Add);
        }

        /// <summary>
        /// Shoelace formula: positive when the vertices run counterclockwise.
        /// </summary>
        private static double GetSignedArea(IList<GeoCoordinate> coordinates)
        {
            double sum = 0;
            for (int i = 1; i < coordinates.Count; i++)
            {
                sum += (coordinates[i - 1].X * coordinates[i].Y) - (coordinates[i].X * coordinates[i - 1].Y);
            }

            return sum / 2;
        }
    }
}
