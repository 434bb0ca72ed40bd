using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the bounds of a world environment in mathematics. A bound is a collection of two geographical points.
    /// </summary>
    public class GeoBound : GeoAreaBase
    {
        /// <summary>
        /// The minimum boundary in the X-axis coordinate points.
        /// </summary>
        private double minX;

        /// <summary>
        /// The minimum boundary in the Y-axis coordinate points.
        /// </summary>
        private double minY;

        /// <summary>
        /// The maximum boundary in the X-axis coordinate points.
        /// </summary>
        private double maxX;

        /// <summary>
        /// The maximum boundary in the Y-axis coordinate points.
        /// </summary>
        private double maxY;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBound" /> class.
        /// </summary>
        /// <remarks>
        /// This constructor will return an instance with its value is empty, which could let the following fromWkt and
        /// fromWkb call to initialize the value.
        /// </remarks>
        public GeoBound()
            : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBound" /> class.
        /// </summary>
        /// <param name="minX">The minimum X-axis coordinate point.</param>
        /// <param name="minY">The minimum Y-axis coordinate point.</param>
        /// <param name="maxX">The maximum X-axis coordinate point.</param>
        /// <param name="maxY">The maximum Y-axis coordinate point.</param>
        /// <example>
        /// This example demonstrates how to create a new <see cref="GeoBound" /> instance.
        /// <code>
        /// GeoBound bound = new GeoBound(-10, -10, 10, 10);
        /// </code>
        /// </example>
        public GeoBound(double minX, double minY, double maxX, double maxY)
        {
            // Min and Max normalise the corners, so passing them in either order still gives minX
            // <= maxX and minY <= maxY. For example, (10, 10, -10, -10) becomes (-10, -10, 10,
            // 10). Only constructors enforce this; the property setters assign the fields as
            // given.
            this.minX = Math.Min(minX, maxX);
            this.minY = Math.Min(minY, maxY);
            this.maxX = Math.Max(minX, maxX);
            this.maxY = Math.Max(minY, maxY);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBound" /> class.
        /// </summary>
        /// <param name="wkt">The well-known text representation of a <see cref="GeoBound" />.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="wkt" /> is a null reference.</exception>
        /// <example>
        /// This example demonstrates how to create a new <see cref="GeoBound" /> instance.
        /// <code>
        /// GeoBound bound = new GeoBound(&quot;BOX (-10 -10, 10 10)&quot;);
        /// </code>
        /// </example>
        public GeoBound(string wkt)
        {
            // Any parsed geometry is reduced to its bounding box, so a non-box input gives that
            // geometry's extent.
            var bound = ParseWkt(wkt).GetBound();
            minX = bound.MinX;
            minY = bound.MinY;
            maxX = bound.MaxX;
            maxY = bound.MaxY;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBound" /> class.
        /// </summary>
        /// <param name="wkb">The well-known binary representation of a <see cref="GeoBound" />.</param>
        /// <exception cref="System.ArgumentException">If the <paramref name="wkb" /> does not represent an geographic envelope.</exception>
        /// <exception cref="System.ArgumentNullException">The <paramref name="wkb" /> is a null reference.</exception>
        public GeoBound(byte[] wkb)
        {
            // As with text input, the parsed geometry is reduced to its envelope before the
            // corners are copied.
            var geom = ParseWkb(wkb).GetBound();
            minX = geom.MinX;
            minY = geom.MinY;
            maxX = geom.MaxX;
            maxY = geom.MaxY;
        }

        /// <summary>
        /// Gets the lower left coordinate of the bound.
        /// </summary>
        public GeoCoordinate LowerLeft
        {
            get { return new GeoCoordinate(this.minX, this.minY); }
        }

        /// <summary>
        /// Gets the lower right coordinate of the bound.
        /// </summary>
        public GeoCoordinate LowerRight
        {
            get { return new GeoCoordinate(this.maxX, this.minY); }
        }

        /// <summary>
        /// Gets the upper left coordinate of the bound.
        /// </summary>
        public GeoCoordinate UpperLeft
        {
            get { return new GeoCoordinate(this.minX, this.maxY); }
        }

        /// <summary>
        /// Gets the upper right coordinate of the bound.
        /// </summary>
        public GeoCoordinate UpperRight
        {
            get { return new GeoCoordinate(this.maxX, this.maxY); }
        }

        /// <summary>
        /// Gets and sets the maximum X coordinate boundary of the bound.
        /// </summary>
        public double MaxX
        {
            get
            {
                return this.maxX;
            }

            set
            {
                // The setter does not reorder the values, so assigning a MaxX below MinX leaves an
                // inverted bound. Width and Height still report a positive size through Math.Abs.
                this.maxX = value;
            }
        }

        /// <summary>
        /// Gets and sets the maximum Y coordinate boundary of the bound.
        /// </summary>
        public double MaxY
        {
            get
            {
                return this.maxY;
            }

            set
            {
                this.maxY = value;
            }
        }

        /// <summary>
        /// Gets and sets the minimum X coordinate boundary of the bound.
        /// </summary>
        public double MinX
        {
            get
            {
                return this.minX;
            }

            set
            {
                this.minX = value;
            }
        }

        /// <summary>
        /// Gets and sets the minimum Y coordinate boundary of the bound.
        /// </summary>
        public double MinY
        {
            get
            {
                return this.minY;
            }

            set
            {
                this.minY = value;
            }
        }

        /// <summary>
        /// Gets the width of the bound.
        /// </summary>
        public double Width
        {
            // Math.Abs keeps the width non-negative even when the setters have left minX above
            // maxX.
            get { return Math.Abs(this.maxX - this.minX); }
        }

        /// <summary>
        /// Gets the height of the bound.
        /// </summary>
        public double Height
        {
            get { return Math.Abs(this.maxY - this.minY); }
        }

        /// <summary>
        /// Gets the well known type of this geometry.
        /// </summary>
        /// <value>
        ///     <see cref="WellKnownType.Polygon" />.
        /// </value>
        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.Polygon; }
        }

        /// <summary>
        /// Creates a clone of this geometry.
        /// </summary>
        /// <returns>A <see cref="Geometry" /> instance.</returns>
        public override Geometry Clone()
        {
            // The clone goes through the normalising constructor, so an inverted bound comes back
            // with its corners reordered.
            return new GeoBound(this.minX, this.minY, this.maxX, this.maxY);
        }

        /// <summary>
        /// Creates a vertices enumerator for all defined geographic coordinate, and every loop returns
        /// a <see cref="GeoCoordinate" /> instance.
        /// </summary>
        /// <returns>The enumerable vertices of this geometry.</returns>
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // This yields a closed ring of five points: upper-left, lower-left, lower-right,
            // upper-right, then upper-left again. The repeated first point closes the polygon
            // built from it. Changing the order changes the ring direction seen by polygon code.
            yield return new GeoCoordinate(this.minX, this.maxY);
            yield return new GeoCoordinate(this.minX, this.minY);
            yield return new GeoCoordinate(this.maxX, this.minY);
            yield return new GeoCoordinate(this.maxX, this.maxY);
            yield return new GeoCoordinate(this.minX, this.maxY);
        }

        /// <summary>
        /// Initializes this geometry instance from the well-known binary.
        /// </summary>
        /// <param name="wkb">The well-known binary to be deserialized from.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="wkb" />.<see cref="System.Array.Length" /> is 0.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// If the <paramref name="wkb" /> is invalid well-known binary representation.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// If the <paramref name="wkb" /> does not represent an geographic envelope.
        /// </exception>
        public override void FromWkb(byte[] wkb)
        {
            // Parsing goes through the same conversion helper and envelope step as the
            // constructors. Only the four values are copied into this instance.
            var temp = GeometryConversion.ParseWkb(wkb);
            var convert = temp.GetBound();
            this.fromEnvelopeObject(convert);
        }

        /// <summary>
        /// Initializes this geometry instance from the well-known text.
        /// </summary>
        /// <param name="wkt">The well-known text to be deserialized from.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="wkt" /> is a null reference.</exception>
        /// <exception cref="System.ArgumentException">
        /// If the <paramref name="wkt" /> is an invalid well-known text representation.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// If the <paramref name="wkt" /> does not represent an geographic envelope.
        /// </exception>
        public override void FromWkt(string wkt)
        {
            var temp = GeometryConversion.ParseWkt(wkt);
            var convert = temp.GetBound();
            this.fromEnvelopeObject(convert);
        }

        /// <summary>
        /// Converts this geometry to a string that represents the current object in the well-known text format.
        /// </summary>
        /// <param name="circularDirection">
        /// The direction of the geometry, <see cref="CircularDirection.Clockwise" /> is enumerate as ESRI's ring definition,
        /// while the other one enumerate as Simple Feature's (OGIS) definition.
        /// </param>
        /// <returns>The current geometry in well-known text format.</returns>
        public override string ToWkt(CircularDirection circularDirection)
        {
            // Text output goes through the polygon form, so it is written as a polygon and not in
            // the BOX form the constructor accepts. This matches WellKnownType reporting Polygon.
            return this.ToPolygons().First().ToWkt(circularDirection);
        }

        /// <summary>
        /// Converts this geometry to a byte array that represents the spatial geometry in the well-known
        /// binary format.
        /// </summary>
        /// <param name="byteOrder">The <see cref="EndianByteOrder" /> of the well-known binary.</param>
        /// <param name="circularDirection">
        /// The direction of the geometry, <see cref="CircularDirection.Clockwise" /> is enumerate as ESRI's ring definition,
        /// while the other one enumerate as Simple Feature's (OGIS) definition.
        /// </param>
        /// <returns>The array of byte that represents this geometry. </returns>
        /// <exception cref="System.ArgumentException">
        /// The <paramref name="byteOrder" /> parameter is not defined in <see cref="EndianByteOrder" /> enumerations.
        /// </exception>
        public override Byte[] ToWkb(EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            // Binary output likewise writes the five-point polygon ring.
            return this.ToPolygons().First().ToWkb(byteOrder, circularDirection);
        }

        /// <summary>
        /// Converts this geometry to the geographic polygon.
        /// </summary>
        /// <returns>The geographic polygon converted from this instance.</returns>
        public override IEnumerable<GeoPolygon> ToPolygons()
        {
            yield return new GeoPolygon(this.GetVertices());
        }

        /// <summary>
        /// Converts this geometry to the geographic polygon.
        /// </summary>
        /// <returns>The geographic polygon converted from this instance.</returns>
        public GeoPolygon ToPolygon()
        {
            return new GeoPolygon(this.GetVertices());
        }

        /// <summary>
        /// Returns a string that represents the current bound.
        /// </summary>
        /// <returns>String representation of the current bound.</returns>
        public override string ToString()
        {
            // Rounding to four decimals applies only to this display string. The stored values
            // keep full precision.
            return string.Format(
                "GeoBound({0}, {1}, {2}, {3})",
                Math.Round(this.minX, 4),
                Math.Round(this.minY, 4),
                Math.Round(this.maxX, 4),
                Math.Round(this.maxY, 4));
        }

        /// <summary>
        /// Gets a <see cref="GeoPoint" /> representing the geographic centroid of this instance.
        /// </summary>
        /// <returns>The centroid of this geometry.</returns>
        public override GeoPoint GetCentroid()
        {
            // The centroid is the midpoint of each axis. For example, X -10..10 and Y 0..4 give
            // (0, 2).
            return new GeoPoint((this.minX + this.maxX) * 0.5, (this.minY + this.maxY) * 0.5);
        }

        /// <summary>
        /// Gets a <see cref="GeoBound" /> specifies the minimum bounding box of this geometry.
        /// </summary>
        /// <returns>The geographic bounding box of this geometry.</returns>
        public override GeoBound GetBound()
        {
            // A new instance is returned, so callers may change it without affecting this bound.
            return new GeoBound(this.minX, this.minY, this.maxX, this.maxY);
        }

        /// <summary>
        /// Converts the <see cref="GeoBound" /> to <see cref="GeoPolygon" />.
        /// </summary>
        /// <param name="bound">A <see cref="GeoBound" > to convert from.</see></param>
        /// <returns>A new <see cref="GeoPolygon" /> instance.</returns>
        public static implicit operator GeoPolygon(GeoBound bound)
        {
            // Each conversion builds a new polygon, so changing the result never changes the
            // bound.
            return bound.ToPolygons().First();
        }

        /// <summary>
        /// Gets the geographic areas against specified unit.
        /// </summary>
        /// <param name="sourceUnit">The mapping unit of the point coordinates.</param>
        /// <param name="targetUnit">The specified areas unit of the result.</param>
        /// <returns>The geographic areas of this geometry.</returns>
        protected override double GetAreaCore(GeoUnit sourceUnit, AreaUnit targetUnit)
        {
            // Area, perimeter, buffer and segments are all delegated to the equivalent polygon, so
            // they follow the polygon rules for the given units.
            return this.ToPolygons().First().GetArea(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Gets the geographic perimeters against specified unit.
        /// </summary>
        /// <param name="sourceUnit">The mapping unit of the point coordinates.</param>
        /// <param name="targetUnit">The specified length unit of the result.</param>
        /// <returns>The geographic perimeter of this geometry.</returns>
        protected override double GetPerimeterCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            return this.ToPolygons().First().GetPerimeter(sourceUnit, targetUnit);
        }

        /// <summary>
        /// Gets the bounded area of this geometry against distance, distance unit and source unit.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="distanceUnit">The unit of the <paramref name="distance" />.</param>
        /// <param name="sourceUnit">The source unit.</param>
        /// <param name="bufferCapMode">The cap mode while producing the buffer.</param>
        /// <returns>The "width" expand of the current bound.</returns>
        protected override GeoMultiPolygon GetBufferCore(
            double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, BufferCapMode bufferCapMode)
        {
            return this.ToPolygons().First().GetBuffer(distance, distanceUnit, sourceUnit, bufferCapMode);
        }

        /// <summary>
        /// Gets the enumerable representation of <see cref="GeoLineSegment" />.
        /// </summary>
        /// <returns>The segments of this geometry.</returns>
        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return this.ToPolygons().First().GetSegments();
        }

        /// <summary>
        /// Expand the current bound to include the specified target.
        /// </summary>
        /// <param name="target">Another target to be include.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target" /> is a null reference.</exception>
        public void Expand(Geometry target)
        {
            // A GeoBound target is used directly instead of through GetBound, which for a bound
            // would only allocate a copy. The target is read and never modified.
            var other = target is GeoBound ? (GeoBound)target : target.GetBound();

            // Each side only moves outward. Expanding by a bound already inside leaves this
            // instance unchanged.
            this.minX = Math.Min(this.minX, other.MinX);
            this.minY = Math.Min(this.minY, other.MinY);

            this.maxX = Math.Max(this.maxX, other.MaxX);
            this.maxY = Math.Max(this.maxY, other.MaxY);
        }

        /// <summary>
        /// Fix the range to specified ratio.
        /// </summary>
        /// <param name="screenWidth">The width of the screen.</param>
        /// <param name="screenHeight">The height of the screen.</param>
        public void FitSizeRatio(double screenWidth, double screenHeight)
        {
            // The larger of the two world-per-pixel ratios is used, so the result keeps the
            // screen's aspect ratio and still covers the whole original extent. For example, a 100
            // by 50 extent on an 800 by 600 screen gives a ratio of max(0.125, 0.083) = 0.125,
            // which yields 100 by 75 around the same centre. A zero screen dimension makes the
            // ratio infinite.
            var ratio = Math.Max(this.Width / screenWidth, this.Height / screenHeight);
            var halfScreenWidth = (screenWidth * 0.5) * ratio;
            var halfScreenHeight = (screenHeight * 0.5) * ratio;
            // The centroid is taken before any field is overwritten, because it is computed from
            // the current fields.
            var centroid = this.GetCentroid();
            this.minX = centroid.X - halfScreenWidth;
            this.minY = centroid.Y - halfScreenHeight;
            this.maxX = centroid.X + halfScreenWidth;
            this.maxY = centroid.Y + halfScreenHeight;
        }

        /// <summary>
        /// Creates the smallest possible <see cref="GeoBound" /> instance which could include all defined geometries.
        /// </summary>
        /// <param name="features">The collection of features whose geometry toum up.</param>
        /// <returns>A <see cref="GeoBound" /> instance.</returns>
        public static GeoBound CreateToInclude(IEnumerable<Feature> features)
        {
            // A null feature sequence is passed on as null, which leads to a null result.
            return CreateToInclude(features?.Select(f => f.Geometry));
        }

        /// <summary>
        /// Creates the smallest possible <see cref="GeoBound" /> instance which could include all defined geometries.
        /// </summary>
        /// <param name="geometries">The geometries to include.</param>
        /// <returns>A <see cref="GeoBound" /> instance.</returns>
        public static GeoBound CreateToInclude(IEnumerable<Geometry> geometries)
        {
            // The result stays null when the sequence is null, is empty, or holds only null
            // entries. Callers must handle a null bound.
            GeoBound result = null;
            geometries?.ForEach(
                geo =>
                {
                    if (geo == null)
                    {
                        return;
                    }

                    // The first non-null geometry seeds the result with its own bound. For a
                    // GeoBound, GetBound returns a new instance, so expanding the result never
                    // changes the input geometries. The Expand call on the seed itself changes
                    // nothing.
                    result = result ?? geo.GetBound();
                    result.Expand(geo);
                });
            return result;
        }

        /// <summary>
        /// Creates the <see cref="GeoBound" /> instance with the specified center, scale, scale unit and screen environment.
        /// </summary>
        /// <param name="worldCenter">The center of the world coordinate in <see cref="GeoPoint" /> mapping unit.</param>
        /// <param name="worldScale">
        /// The current scale of this <see cref="GeoEnvironment.World" /> environment, the meaning of this scale is
        /// actually the same as ARC/INFO UTILITIES (GRID).
        /// </param>
        /// <param name="worldUnit">The mapping unit, which is used to formatting the scalar units of the <paramref name="worldScale" />.</param>
        /// <param name="screenWidth">The width of the screen, in pixel size.</param>
        /// <param name="screenHeight">The height of the screen, in pixel size.</param>
        /// <returns>
        /// A new <see cref="GeoBound" /> instance whose bounds are calculated by the <paramref name="worldCenter" />,
        /// <paramref name="worldScale" />, <paramref name="worldUnit" />, <paramref name="screenWidth" />, and
        /// <paramref name="screenHeight" />.
        /// </returns>
        public static GeoBound Create(GeoPoint worldCenter, double worldScale, GeoUnit worldUnit, double screenWidth, double screenHeight)
        {
            return Create(new GeoCoordinate(worldCenter), worldScale, worldUnit, screenWidth, screenHeight);
        }

        /// <summary>
        /// Creates the <see cref="GeoBound" /> instance with the specified center, scale, scale unit and screen environment.
        /// </summary>
        /// <param name="worldCenter">The center of the world coordinate in <see cref="GeoCoordinate" /> mapping unit.</param>
        /// <param name="worldScale">
        /// The current scale of this <see cref="GeoEnvironment.World" /> environment, the meaning of this scale is
        /// actually the same as ARC/INFO UTILITIES (GRID).
        /// </param>
        /// <param name="worldUnit">The mapping unit, which is used to formatting the scalar units of the <paramref name="worldScale" />.</param>
        /// <param name="screenWidth">The width of the screen, in pixel size.</param>
        /// <param name="screenHeight">The height of the screen, in pixel size.</param>
        /// <returns>
        /// A new <see cref="GeoBound" /> instance whose bounds are calculated by the <paramref name="worldCenter" />,
        /// <paramref name="worldScale" />, <paramref name="worldUnit" />, <paramref name="screenWidth" />, and
        /// <paramref name="screenHeight" />.
        /// </returns>
        public static GeoBound Create(GeoCoordinate worldCenter, double worldScale, GeoUnit worldUnit, double screenWidth, double screenHeight)
        {
            // The scale is first converted to a resolution in world units per pixel, which is what
            // the resolution-based overload expects.
            var resolution = GeoConversion.ConvertToResolution(worldScale, worldUnit);
            var result = Create(worldCenter, resolution, screenWidth, screenHeight);
            return result;
        }

        /// <summary>
        /// Creates the <see cref="GeoBound" /> instance with the specified center, scale, scale unit and screen environment.
        /// </summary>
        /// <param name="worldCenter">The center of the world coordinate in <see cref="GeoPoint" /> mapping unit.</param>
        /// <param name="resolution">The current resolution of this <see cref="GeoEnvironment.World" /> environment.</param>
        /// <param name="screenWidth">The width of the screen, in pixel size.</param>
        /// <param name="screenHeight">The height of the screen, in pixel size.</param>
        /// <returns>
        /// A new <see cref="GeoBound" /> instance whose bounds are calculated by the <paramref name="worldCenter" />,
        /// <paramref name="resolution" />, <paramref name="screenWidth" />, and <paramref name="screenHeight" />.
        /// </returns>
        public static GeoBound Create(GeoPoint worldCenter, double resolution, double screenWidth, double screenHeight)
        {
            return Create(worldCenter.ToCoordinate(), resolution, screenWidth, screenHeight);
        }

        /// <summary>
        /// Creates the <see cref="GeoBound" /> instance with the specified center, scale, scale unit and screen environment.
        /// </summary>
        /// <param name="worldCenter">The center of the world coordinate in <see cref="GeoCoordinate" /> mapping unit.</param>
        /// <param name="resolution">The current resolution of this <see cref="GeoEnvironment.World" /> environment.</param>
        /// <param name="screenWidth">The width of the screen, in pixel size.</param>
        /// <param name="screenHeight">The height of the screen, in pixel size.</param>
        /// <returns>
        /// A new <see cref="GeoBound" /> instance whose bounds are calculated by the <paramref name="worldCenter" />,
        /// <paramref name="resolution" />, <paramref name="screenWidth" />, and <paramref name="screenHeight" />.
        /// </returns>
        public static GeoBound Create(GeoCoordinate worldCenter, double resolution, double screenWidth, double screenHeight)
        {
            // Half the screen span in world units is placed on each side of the centre. For
            // example, 800 pixels at a resolution of 0.5 gives 200 units each way, so X spans
            // centre minus 200 to centre plus 200.
            double halfScreenWidth = (screenWidth * resolution) / 2;
            double halfScreenHeight = (screenHeight * resolution) / 2;

            var result = new GeoBound(
                worldCenter.X - halfScreenWidth, worldCenter.Y - halfScreenHeight, worldCenter.X + halfScreenWidth, worldCenter.Y + halfScreenHeight);
            return result;
        }

        /// <summary>
        /// Initializes instance of <see cref="GeoBound"/> from a given <paramref name="envelope"/>.
        /// </summary>
        /// <param name="envelope">The input envelope to create from.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void fromEnvelopeObject(GeoBound envelope)
        {
            // The four values are copied, so later changes to the parsed envelope do not affect
            // this instance.
            this.minX = envelope.MinX;
            this.minY = envelope.MinY;
            this.maxX = envelope.MaxX;
            this.maxY = envelope.MaxY;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Contains(Geometry target)
        {
            bool result = false;
            var bound = target as GeoBound;
            // Non-bound targets fall back to the general geometry test. Only bound-to-bound checks
            // use the coordinate comparison.
            if (bound == null)
            {
                result = base.Contains(target);
            }
            else
            {
                // The comparisons are inclusive, so a bound contains an identical bound and one
                // sharing its edges.
                if (this.MinX <= bound.MinX &&
                    this.MinY <= bound.MinY &&
                    this.MaxX >= bound.MaxX &&
                    this.MaxY >= bound.MaxY)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Do not intersects must equal not location one of bellowed:
        /// Interior, Boundary, Exterior
        /// </summary>
        /// <param name="target">The other geometry to test with.</param>
        /// <returns>Return true if apart from the other geometry, otherwise returns false.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target"/> is a null reference.</exception>
        public override bool Disjoints(Geometry target)
        {
            bool result = true;
            var bound = target as GeoBound;
            if (bound == null)
            {
                result = base.Disjoints(target);
            }
            else
            {
                result = this.disjoints(bound);
            }

            return result;
        }

        /// <summary>
        /// Determines whether disjointed with the specified <see cref="GeoBound" />.
        /// </summary>
        /// <param name="bound">Another bound area to test with.</param>
        /// <returns>Returns true if apart from the specified <see cref="GeoBound" />, otherwise returns false.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="bound" /> is <c>Null</c>.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool disjoints(GeoBound bound)
        {
            ValidationHelper.NotNull(bound, "targetEnv");

            // The comparisons are strict, so this is the exact complement of the inclusive
            // intersects test. Touching bounds are not disjoint.
            bool result = MinX > bound.MaxX ||
                          MaxX < bound.MinX ||
                          MinY > bound.MaxY ||
                          MaxY < bound.MinY;
            return result;
        }

        /// <summary>
        /// Returns the Crossing parts between the current and target geometry.
        /// </summary>
        /// <param name="target">The other geometry to test with.</param>
        /// <returns>
        /// An array of both border intersecting point with the passing geometry. </returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target"/> is a null reference.</exception>
        /// <example>
        /// This example demonstrates how to get crossing points between two geometries.
        /// <code>
        /// GeoBound inBound = new GeoBound(&quot;BOX (0 0, 10 10)&quot;);
        /// GeoBound outBound = new GeoBound(&quot;BOX (5 5, 20 20)&quot;);
        /// var intersects = inBound.GetCrossing(outBound);
        /// </code>
        /// The <b>intersects</b> in the examples is an <see cref="Collection{T}" /> of <see cref="GeoPoint" />.
        /// </example>
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            return this.ToPolygons().First().GetCrossing(target);
        }

        /// <summary>
        /// Determines whether both envelopes are intersects (Boundary and Interior are not disjoint).
        /// </summary>
        /// <param name="target">The other geometry to test with.</param>
        /// <returns>Returns true if intersects with target geometry, otherwise returns false.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target"/> is a null reference.</exception>
        /// <example>
        /// This example demonstrates how to determines whether two geometries intersects.
        /// <code>
        /// GeoBound inBound = new GeoBound(&quot;BOX (0 0, 10 10)&quot;);
        /// GeoBound outBound = new GeoBound(&quot;BOX (5 5, 20 20)&quot;);
        /// bool result = inBound.Intersects(outBound);
        /// // result is true.
        /// </code>
        /// </example>
        public override bool Intersects(Geometry target)
        {
            // A bound target takes the fast coordinate test. Any other geometry uses the general
            // implementation.
            var env = target as GeoBound;
            if (env != null)
            {
                return this.intersects(env);
            }

            return base.Intersects(target);
        }

        /// <summary>
        /// Gets the minimum bounded rectangle that intersects with current instance.
        /// </summary>
        /// <param name="target">The other envelope to test with.</param>
        /// <returns>
        /// If indeed not intersects, then return an empty <see cref="GeoBound" />, otherwise return the intersecting
        /// <see cref="GeoBound" /> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="target" /> is <c>Null</c>.
        /// </exception>
        public virtual GeoBound GetIntersection(GeoBound target)
        {
            // The relation is classified first so that full containment returns a copy of the
            // inner bound, and only a partial overlap goes through edge clipping.
            switch (this.getSpatialRelationWith(target))
            {
                // Disjoint bounds produce the zero bound at the origin, not null. Callers cannot
                // tell it apart from a real zero-size intersection at (0, 0).
                case SpatialRel.ApartFrom: return new GeoBound();
                // A clone is returned so the caller never gets a shared reference to either input.
                case SpatialRel.Containing: return (GeoBound)target.Clone();
                case SpatialRel.Contained: return (GeoBound)this.Clone();
                case SpatialRel.Intersect:
                default: return getPossibleIntersection(this, target);
            }
        }

        /// <summary>
        /// Returns the closest point to the passed geometry, unless the passed geometry intersects this geometry.
        /// </summary>
        /// <param name="target">The geometry against which to calculate the minimum distance.</param>
        /// <param name="sourceUnit">The mapping unit of the point coordinates.</param>
        /// <returns>Null if intersects, otherwise the closest point.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target" /> is a null reference.</exception>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            // Intersecting geometries have no single closest point, so null is returned before any
            // polygon is built.
            if (this.Intersects(target))
                return null;
            return this.ToPolygons().First().GetClosestPointTo(target, sourceUnit);
        }

        /// <summary>
        /// Returns the shortest distance from current instance to passed geometry. If the other geometry is a point, the nearest edge.
        /// </summary>
        /// <param name="target">The geometry to measure the distance closely.</param>
        /// <param name="sourceUnit">The mapping unit of the point coordinates.</param>
        /// <param name="targetUnit">The specified length unit of the result.</param>
        /// <returns>Returns the shortest distance from current geometry to passed geometry in the specified unit.</returns>
        /// <exception cref="System.ArgumentNullException">The <paramref name="target" /> is a null reference.</exception>
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Any intersection, including edge contact, counts as a distance of zero, which skips
            // building the polygon.
            if (this.Intersects(target))
                return 0;
            return this.ToPolygons().First().GetDistanceTo(target, sourceUnit, targetUnit);
        }

        /// <summary>
        /// Translates current instance with the specified data by <see cref="LengthUnit"/>.
        /// </summary>
        /// <param name="distance">The offset to apply.</param>
        /// <param name="distanceUnit">The mapping unit of the <paramref name="distance"/>.</param>
        /// <param name="angle">The degree based angle for the calculate.</param>
        /// <param name="sourceUnit">The mapping unit of the geometry coordinates.</param>
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Despite the variable names, these are the upper-left (MinX, MaxY) and lower-right
            // (MaxX, MinY) corners. Both are moved by the same distance and angle, and the four
            // edges are then read back from them.
            var minXminY = new GeoPoint(MinX, MaxY);
            var maxXmaxY = new GeoPoint(MaxX, MinY);
            minXminY.Translate(distance, distanceUnit, angle, sourceUnit);
            maxXmaxY.Translate(distance, distanceUnit, angle, sourceUnit);

            // The corner assignments go back to the edges they came from, so the edge pairing must
            // stay matched to how the two points were built.
            MinX = minXminY.X;
            MaxY = minXminY.Y;

            MaxX = maxXmaxY.X;
            MinY = maxXmaxY.Y;
        }

        /// <summary>
        /// Translates current instance with the specified data by <see cref="LengthUnit"/>.
        /// </summary>
        /// <param name="offsetX">The offset value, the X-coordinate.</param>
        /// <param name="offsetY">The offset value, the Y-coordinate.</param>
        /// <param name="offsetUnit">The mapping unit of the <paramref name="offsetX"/> and <paramref name="offsetY"/>.</param>
        /// <param name="sourceUnit">The mapping unit of the geometry coordinates.</param>
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            double tempOffsetX = 0, tempOffsetY = 0;
            // For projected units the offsets are a plain length conversion into the coordinate
            // unit. Degrees need a latitude-aware conversion instead.
            if (sourceUnit != GeoUnit.Degree)
            {
                var mapping = MeasurementUtils.ToLengthUnit(sourceUnit);
                tempOffsetX = GeoConversion.ConvertLength(offsetX, offsetUnit, mapping);
                tempOffsetY = GeoConversion.ConvertLength(offsetY, offsetUnit, mapping);
            }
            else
            {
                // Only the X offset passes a latitude, taken from MaxY, because a degree of
                // longitude spans a different length at different latitudes. The Y conversion
                // takes no latitude.
                tempOffsetX = MeasurementUtils.CalcPixelsToDegree(offsetX, offsetUnit, MaxY);
                tempOffsetY = MeasurementUtils.CalcPixelsToDegree(offsetY, offsetUnit);
            }

            // The same offset is added to both edges on each axis, so width and height are
            // unchanged.
            MinX += tempOffsetX;
            MaxY += tempOffsetY;

            MaxX += tempOffsetX;
            MinY += tempOffsetY;
        }

        /// <summary>
        /// Gets the rotation for current <see cref="GeoBound"/>.
        /// </summary>
        /// <param name="angle">The arc degree value.</param>
        /// <returns>The rotation geometry instance.</returns>
        public GeoBound GetRotationToInclude(double angle)
        {
            // For a zero angle the same instance is returned, not a copy. Changes made by the
            // caller then affect this bound.
            if (angle == 0)
            {
                return this;
            }

            // Half the diagonal is the radius of the circle around the box. A square with this
            // half-side contains the box at any rotation about its centre. For example, a 6 by 8
            // box has a diagonal of 10, so the result is a 10 by 10 square on the same centroid.
            var hypotenuse = Math.Sqrt(Math.Pow(Width, 2) + Math.Pow(Height, 2)) * 0.5;
            var centroid = this.GetCentroid();
            var result = new GeoBound(centroid.X - hypotenuse, centroid.Y - hypotenuse, centroid.X + hypotenuse, centroid.Y + hypotenuse);
            return result;
        }

        /// <summary>
        /// Gets the geographic polygon referenced by this rotation.
        /// </summary>
        /// <param name="angle">The arc degree value.</param>
        /// <returns>The rotation geometry instance.</returns>
        public GeoPolygon GetRotation(double angle)
        {
            // For a zero angle the implicit conversion still builds a new polygon, so this bound
            // is never rotated in place.
            if (angle == 0)
            {
                return this;
            }

            var centroid = this.GetCentroid();
            // The implicit conversion creates a new polygon from the vertices, so Rotate changes
            // that polygon and not this bound.
            var result = (GeoPolygon)this;
            // The angle is normalised into range before being narrowed to float, so some precision
            // is lost for large values.
            result.Rotate((float)angle.GetAngleInRange(), centroid);
            return result;
        }

        /// <summary>
        /// Resize the current bound into the specified size in percentage, and take the <paramref name="anchor"/> as
        /// the anchor location of geometry expanding (by default is the polygon center).
        /// </summary>
        /// <param name="multiplicator">The spatial multiplicator of the geometry.</param>
        /// <param name="anchor">The anchor of the multiplication.</param>
        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            // Without an anchor the bound scales about its own centre. Each edge keeps its
            // distance from the anchor multiplied by the factor. For example, X 0..10 scaled by 2
            // about 5 becomes -5..15.
            var centroid = anchor ?? this.GetCentroid();
            this.minX = (this.minX - centroid.X) * multiplicator + centroid.X;
            this.minY = (this.minY - centroid.Y) * multiplicator + centroid.Y;
            this.maxX = (this.maxX - centroid.X) * multiplicator + centroid.X;
            this.maxY = (this.maxY - centroid.Y) * multiplicator + centroid.Y;
        }

        /// <summary>
        /// Determines the compliance with the conditions of the intersection.
        /// </summary>
        /// <param name="other">Another bound area to test with.</param>
        /// <returns>Returns true if intersects the specified <see cref="GeoBound" />, otherwise returns false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool intersects(GeoBound other)
        {
            // The comparisons are inclusive, so bounds that share only an edge or a corner count
            // as intersecting. A null bound returns false here instead of throwing.
            return other != null &&
                   other.MinX <= this.maxX &&
                   other.MaxX >= this.minX &&
                   other.MinY <= this.maxY &&
                   other.MaxY >= this.minY;
        }

        /// <summary>
        /// Gets the spatial relation with the specified <see cref="GeoBound" />.
        /// </summary>
        /// <param name="target">The bound to test with.</param>
        /// <returns>Returns the rule <see cref="SpatialRel" /> enumerate that relates to the specified bound.</returns>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="target" /> is <c>Null</c>.
        /// </exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SpatialRel getSpatialRelationWith(GeoBound target)
        {
            ValidationHelper.NotNull(target, "target");
            var type = SpatialRel.Intersect; //// 与某相交 Intersect  不相交ApartFrom  包含Containing 被包含Contained

            // 取出self的左上角和右下角
            var leftTopResult = this.UpperLeft.X;
            var leftsetBottomResult = this.UpperLeft.Y;
            var rightBottomResult = this.LowerRight.X;
            var rightTopResult = this.LowerRight.Y;

            // 取出other的左上角和右下角
            var otherleftTopResult = target.UpperLeft.X;
            var othersetBottomResult = target.UpperLeft.Y;
            var otherbottomRightX2 = target.LowerRight.X;
            var otherrightTopY2 = target.LowerRight.Y;

            // The test reads UpperLeft.Y as maxY and LowerRight.Y as minY, so it checks whether
            // the two X ranges or the two Y ranges fail to overlap. The comparison is strict, so
            // bounds that only share an edge or a corner are not ApartFrom. They go on to the area
            // checks with an overlap area of zero.
            if (Math.Max(leftTopResult, otherleftTopResult) > Math.Min(rightBottomResult, otherbottomRightX2) ||
               Math.Max(rightTopResult, otherrightTopY2) > Math.Min(leftsetBottomResult, othersetBottomResult))
            {
                type = SpatialRel.ApartFrom;
            }
            else
            {
                //// 求交集的面积
                var maxiuMultiple = (Math.Min(rightBottomResult, otherbottomRightX2) - Math.Max(leftTopResult, otherleftTopResult)) *
                    (Math.Min(leftsetBottomResult, othersetBottomResult) - Math.Max(rightTopResult, otherrightTopY2));

                //// 两矩形的面积
                var selfArea = (rightBottomResult - leftTopResult) * (leftsetBottomResult - rightTopResult);
                var otherEenArea = (otherbottomRightX2 - otherleftTopResult) * (othersetBottomResult - otherrightTopY2);

                // Containment is decided by exact floating-point equality of areas. If the overlap
                // area equals this bound's area, this bound lies inside the target. A zero-area
                // bound, such as a point or a line, that touches the target also gives 0 == 0 and
                // is reported as Contained. Checking self first means two identical bounds are
                // reported as Contained, not Containing.
                if (selfArea == maxiuMultiple)
                {
                    type = SpatialRel.Contained;
                }
                else if (otherEenArea == maxiuMultiple)
                {
                    type = SpatialRel.Containing;
                }
                else
                {
                    type = SpatialRel.Intersect;
                }
            }

            return type;
        }

        /// <summary>
        /// Gets the possible intersection by geographic surface division definition.
        /// </summary>
        /// <param name="self">One input bound to calculate.</param>
        /// <param name="other">Another input bound to calculate.</param>
        /// <returns>Returns the <see cref="GeoBound"/> instance represent the possible intersection of the two inputs.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoBound getPossibleIntersection(GeoBound self, GeoBound other)
        {
            double minA = double.MaxValue;
            double maxB = double.MinValue;
            double minB = double.MinValue;
            double maxA = double.MaxValue;

            // 取出other的左上角和右下角
            var otherLeftTopX = other.UpperLeft.X;
            var otherLeftTopY = other.UpperLeft.Y;
            var otherRightBottomX = other.LowerRight.X;
            var otherRightBottomY = other.LowerRight.Y;

            // 取出self的左上角和右下角
            var selfLeftTopX = self.UpperLeft.X;
            var selfLeftTopY = self.UpperLeft.Y;
            var selfRightBottomX = self.LowerRight.X;
            var selfRightBottomY = self.LowerRight.Y;

            // Each edge of the result takes the other bound's edge when it lies inside or on
            // this bound's range, and this bound's edge otherwise. With self X 0..10 and other X
            // 5..20, the minimum X becomes 5 and the maximum X stays 10, giving 5..10. The four
            // starting values above are always overwritten here.
            minA = otherLeftTopX >= selfLeftTopX && otherLeftTopX <= selfRightBottomX ? otherLeftTopX : selfLeftTopX;
            maxA = otherRightBottomY >= selfRightBottomY && otherRightBottomY <= selfLeftTopY ? otherRightBottomY : selfRightBottomY;

            minB = otherRightBottomX >= selfLeftTopX && otherRightBottomX <= selfRightBottomX ? otherRightBottomX : selfRightBottomX;
            maxB = otherLeftTopY >= selfRightBottomY && otherLeftTopY <= selfLeftTopY ? otherLeftTopY : selfLeftTopY;

            // The arguments are passed as (minX, minY, maxX, maxY) despite the local names, so
            // minA and minB are X values and maxA and maxB are Y values. The constructor reorders
            // them if needed.
            var result = new GeoBound(minA, maxA, minB, maxB);
            return result;
        }

        /// <summary>
        /// The rule spatial relations with the other <see cref="GeoBound" />.
        /// </summary>
        private enum SpatialRel
        {
            /// <summary>
            /// Not intersect with other <see cref="GeoBound" />.
            /// </summary>
            ApartFrom,

            /// <summary>
            /// Containing the other <see cref="GeoBound" />.
            /// </summary>
            Containing,

            /// <summary>
            /// Contained by the other <see cref="GeoBound" />.
            /// </summary>
            Contained,

            /// <summary>
            /// Intersect and across with the other <see cref="GeoBound" />.
            /// </summary>
            Intersect
        }
    }
}
