namespace NorvoTix.MapKit.Geometries
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using NorvoTix.MapKit.Shared;
    using NorvoTix.MapKit.Utilities;

    #endregion

    /// <summary>
    ///     The GeoMultiLine type.
    /// </summary>
    public partial class GeoMultiLine : GeoLinearBase
    {
        #region Fields

        private Collection<GeoLine> lines;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="GeoMultiLine" /> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeoMultiLine()
            : this((IEnumerable<GeoLine>)null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GeoMultiLine" /> class.
        /// </summary>
        /// <param name="lines">The lines; null gives an empty multi-line.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeoMultiLine(IEnumerable<GeoLine> lines)
        {
            this.lines = new Collection<GeoLine>();
            if (lines != null)
            {
                lines.ForEach(l => this.lines.Add(l));
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GeoMultiLine" /> class.
        /// </summary>
        /// <param name="wkt">The specified WKT.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeoMultiLine(string wkt)
        {
            this.lines = new Collection<GeoLine>();

            // The collection must exist before parsing, because LoadLines clears it and fills it.
            FromWkt<GeoMultiLine>(wkt, this.LoadLines);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GeoMultiLine" /> class.
        /// </summary>
        /// <param name="wkb">Well-known Binary Representation</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeoMultiLine(byte[] wkb)
        {
            this.lines = new Collection<GeoLine>();

            FromWkb<GeoMultiLine>(wkb, this.LoadLines);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the lines.
        /// </summary>
        /// <value>
        ///     The lines.
        /// </value>
        public Collection<GeoLine> Lines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.lines;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns>
        ///     Returns a copy of this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Geometry Clone()
        {
            // Each line is cloned, so changing the copy never affects this instance's lines.
            return new GeoMultiLine(this.lines.Select(l => (GeoLine)l.Clone()));
        }

        /// <summary>
        ///     Returns the total length of the line.
        /// </summary>
        /// <param name="sourceUnit">The length unit of coordinates.</param>
        /// <param name="targetUnit">The specified distance unit for calculating.</param>
        /// <returns>
        ///     Length of the line by the specified distance units.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override double GetLengthCore(GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            var result = 0.0;
            // The total is the plain sum of the line lengths; gaps between separate lines are not
            // counted.
            foreach (var line in this.lines)
            {
                {
                    result += line.GetLength(sourceUnit, targetUnit);
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets the vertices ( the geometry coordinates is a set of vertices)
        /// </summary>
        /// <returns>
        ///     Geometry vertices
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            return
                this.lines.SelectMany(l => l.GetVertices());
        }

        /// <summary>
        ///     Gets the type of the well known.
        /// </summary>
        /// <value>
        ///     The type of the well known.
        /// </value>
        public override WellKnownType WellKnownType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Geometries.WellKnownType.MultiLineString;
            }
        }

        /// <summary>
        ///     Converts the well-known binary to geometry.
        /// </summary>
        /// <param name="wkb">
        ///     The well-known binary to parse.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FromWkb(byte[] wkb)
        {
            FromWkb<GeoMultiLine>(wkb, this.LoadLines);
        }

        /// <summary>
        ///     Converts the well-known text to geometry.
        /// </summary>
        /// <param name="wkt">
        ///     The well-known text to parse.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FromWkt(string wkt)
        {
            FromWkt<GeoMultiLine>(wkt, this.LoadLines);
        }

        /// <summary>
        ///     Gets the centroid of the geometry.
        /// </summary>
        /// <returns>
        ///     The point centroid of the geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoPoint GetCentroid()
        {
            // The result is taken from the bounding box of all coordinates across all lines, not
            // from a length-weighted average.
            return FindMinimumBoundingBox(this.lines.SelectMany(x => x.Coordinates));
        }

        /// <summary>
        ///     Checks the validity of geometry coordinates.
        ///     Returns a valid Boolean value if the geometry has valid coordinates and a string containing the error if it is invalid.
        /// </summary>
        /// <returns>
        ///     Returns a valid Boolean value if the geometry has valid coordinates and a string containing the error if it is
        ///     invalid.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate()
        {
            ValidationResult result = new ValidationResult();
            // An empty collection is invalid; with lines present and all valid, the default result
            // is returned.
            if (this.lines.Count == 0)
            {
                result.Error = "MultiLineString must have at least 1 LineString.";
                result.IsValid = false;
            }
            else
            {
                // Select is lazy, so lines are validated only up to the first invalid one, and
                // that line's own result is returned unchanged.
                var invalidLine = this.lines.Select(l => l.Validate()).FirstOrDefault(v => !v.IsValid);
                if (invalidLine != null)
                {
                    result = invalidLine;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns segments of geometry.
        /// </summary>
        /// <returns>Segments of geometry.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoLineSegment> GetSegments()
        {
            return this.lines.SelectMany(l => l.GetSegments());
        }

        /// <summary>
        /// Returns the string representation of a object.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Every occurrence of "LineString" is removed from each line's text, so the lines
            // appear under the GeoMultiLine prefix without their own type name.
            return "GeoMultiLine" + string.Format("({0})", string.Join(", ", this.lines.Select(l => l.ToString()))).Replace("LineString", string.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadLines(GeoMultiLine source)
        {
            // The collection is cleared first so that re-parsing replaces the lines rather than
            // appending. The parsed source's line instances are adopted directly.
            this.lines.Clear();
            source.Lines.ForEach(i => this.lines.Add(i));
        }

        /// <summary>
        /// Returns a line that segment of a geometry.
        /// </summary>
        /// <param name="startDistancePercentage">The percentage of the length of the line where the segment line object begins.</param>
        /// <param name="distancePercentage">The percentage of the length of the line that the length of the longitudinal object uses.</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// Segment of geometry from a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoLinearBase GetSegmentation(float startDistancePercentage, float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            // Percentages are applied to the length in meters. Example: a total of 200 m with a
            // start of 10 and a percentage of 25 gives a start of 20 m and a length of 50 m, so
            // the cut ends at 70 m.
            var distance = this.GetLength(GeoUnit.Meter, LengthUnit.Meter);

            var startingLenght = (distance * startDistancePercentage) / 100.0;
            var endingLenght = (distance * distancePercentage) / 100.0;

            return this.InternalGetSegmentation(startingLenght, endingLenght, LengthUnit.Meter, GeoUnit.Meter, startPointMode);
        }

        /// <summary>
        /// Returns the part of geometry .
        /// </summary>
        /// <param name="distancePercentage">The percentage of the length of the line that the length of the longitudinal object uses.</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// Segment of geometry from a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoLinearBase GetSegmentation(float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            var lenght = this.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            // Example: 40 percent of 250 m gives a cut of 100 m measured from the walk's start.
            var endingLenght = (distancePercentage / 100.0f) * lenght;

            var result = this.InternalGetSegmentation(0, endingLenght, LengthUnit.Meter, GeoUnit.Meter, startPointMode);

            return result;
        }

        /// <summary>
        /// Returns a line that segment of a geometry.
        /// </summary>
        /// <param name="startingDistance">The distance from the start of the line object to start the new line object.</param>
        /// <param name="distance">The line must separate the largest length of the object from the start of the line object.</param>
        /// <param name="distanceUnit">The distance unit for calculating.</param>
        /// <param name="sourceUnit">The distance unit of geometry coordinates system.</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// Segment of geometry from a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoLinearBase GetSegmentation(double startingDistance, double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First)
        {
            var resultMultiLineShape = new GeoMultiLine();
            var currentDistance = 0d;

            // The distance parameter is a length counted from startingDistance, not an absolute
            // end position.
            var endingDistance = startingDistance + distance;

            if (startPointMode == StartPointMode.First)
            {
                for (var i = 0; i < this.lines.Count; i++)
                {
                    GetSegmentList(resultMultiLineShape, ref currentDistance, this.lines[i], startingDistance, endingDistance, sourceUnit, distanceUnit, startPointMode);
                }
            }
            else
            {
                // Last mode walks the lines from the final one backwards, so distances are counted
                // from the opposite end.
                for (var j = this.lines.Count - 1; j >= 0; j--)
                {
                    GetSegmentList(resultMultiLineShape, ref currentDistance, this.lines[j], startingDistance, endingDistance, sourceUnit, distanceUnit, startPointMode);
                }
            }

            return resultMultiLineShape;
        }

        /// <summary>
        /// Returns a line that segment of a geometry.
        /// </summary>
        /// <param name="endPoint"> End point of line object</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// Segment of geometry from a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoLinearBase GetSegmentation(GeoPoint endPoint, StartPointMode startPointMode = StartPointMode.First)
        {
            var result = new GeoMultiLine();
            if (startPointMode == StartPointMode.First)
            {
                // In First mode the cut runs from the very first coordinate to endPoint. In Last
                // mode it runs from endPoint to the very last coordinate. Either way at least one
                // line with coordinates is required, or the indexing throws.
                result = (GeoMultiLine)(object)this.GetSegmentation(new GeoPoint(this.Lines[0].Coordinates[0]), endPoint);
            }
            else
            {
                result =
                    (GeoMultiLine)
                    (object)
                    this.GetSegmentation(
                        endPoint,
                        new GeoPoint(
                            this.Lines[this.Lines.Count - 1].Coordinates[this.Lines[this.Lines.Count - 1].Coordinates.Count - 1]));
            }

            return result;
        }

        /// <summary>
        /// Returns a line that segment of a geometry.
        /// </summary>
        /// <param name="startPoint"> Start point of line object</param>
        /// <param name="endPoint"> End point of line object</param>
        /// <returns>
        /// Segment of geometry from a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoLinearBase GetSegmentation(GeoPoint startPoint, GeoPoint endPoint)
        {
            var firstClosestPoint = this.GetClosestPointTo(startPoint, GeoUnit.Meter);

            var secondClosestPoint = this.GetClosestPointTo(endPoint, GeoUnit.Meter);

            GeoMultiLine result = new GeoMultiLine();
            // When both points snap to the same spot, an empty multi-line is returned.
            if (firstClosestPoint.X != secondClosestPoint.X || firstClosestPoint.Y != secondClosestPoint.Y)
            {
                var startDistanceFromFirstPointToStart = this.GetDistanceFromStartToPoint(firstClosestPoint);
                var startDistanceFromSecondPointToStart = this.GetDistanceFromStartToPoint(secondClosestPoint);

                // The two points may be given in either order; the segment always runs from the
                // nearer one to the farther one, measured forward from the start.
                if (startDistanceFromFirstPointToStart <= startDistanceFromSecondPointToStart)
                {
                    result = (GeoMultiLine)(object)this.InternalGetSegmentation(startDistanceFromFirstPointToStart, (startDistanceFromSecondPointToStart - startDistanceFromFirstPointToStart), LengthUnit.Meter, GeoUnit.Meter, StartPointMode.First);
                }
                else
                {
                    result = (GeoMultiLine)(object)this.InternalGetSegmentation(startDistanceFromSecondPointToStart, startDistanceFromFirstPointToStart - startDistanceFromSecondPointToStart, LengthUnit.Meter, GeoUnit.Meter, StartPointMode.First);
                }
            }

            return result;
        }

        /// <summary>
        /// Measures the distance along the lines, always from the first coordinate of the first
        /// line, up to the segment that contains the point. Whole segments are summed until
        /// IsBetween matches, and then the partial distance from that segment's start is added. If
        /// no segment matches, the result is the total length of every segment.
        /// </summary>
        private double GetDistanceFromStartToPoint(GeoPoint point)
        {
            var resultLength = 0d;

            var foind = false;
            for (var i = 0; i < this.Lines.Count; i++)
            {
                // Once the point is found, the remaining lines are not walked.
                if (!foind)
                {
                    for (var j = 1; j <= this.Lines[i].Coordinates.Count - 1; j++)
                    {

                        if (IsBetween(this.Lines[i].Coordinates[j], this.Lines[i].Coordinates[j - 1], point))
                        {
                            var tmpLength = this.Lines[i].Coordinates[j - 1].GetDistanceTo(point, GeoUnit.Meter, LengthUnit.Meter);

                            resultLength += tmpLength;
                            foind = true;
                            break;
                        }

                        var tmp = this.Lines[i].Coordinates[j].GetDistanceTo(this.Lines[i].Coordinates[j - 1], GeoUnit.Meter, LengthUnit.Meter);

                        resultLength += tmp;
                    }
                }
                else
                {
                    break;
                }
            }

            return resultLength;
        }

        /// <summary>
        /// Returns a point on a geometry.
        /// </summary>
        /// <param name="distance">The point needed to obtain.</param>
        /// <param name="distanceUnit">The distance unit for calculating.</param>
        /// <param name="sourceUnit">The distance unit of geometry coordinates system.</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// The point.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoPoint GetPoint(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode = StartPointMode.First)
        {
            return this.InternalGetPoint(distance, distanceUnit, sourceUnit, startPointMode);
        }

        /// <summary>
        /// Returns a point on a geometry.
        /// </summary>
        /// <param name="distancePercentage">The percentage of the length of the line where the specific location of the requested object is defined.</param>
        /// <param name="startPointMode">Determines that starting point for calculation starts from the first or last segment lines.</param>
        /// <returns>
        /// The point.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoPoint GetPoint(float distancePercentage, StartPointMode startPointMode = StartPointMode.First)
        {
            var lenght = this.GetLength(GeoUnit.Meter, LengthUnit.Meter);
            // Example: 50 percent of a 300 m multi-line locates the point 150 m from the chosen
            // end.
            var endingLenght = (distancePercentage / 100.0f) * lenght;
            var result = this.InternalGetPoint(endingLenght, LengthUnit.Meter, GeoUnit.Meter, startPointMode);

            return result;
        }

        /// <summary>
        /// Appends to the result the part of one line that lies inside the distance window. It is
        /// called once per line in walk order, and currentDistance carries the accumulated length
        /// between calls. A line whose sub-segment comes back null is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetSegmentList(GeoMultiLine resultMultiLineShape, ref double currentDistance, GeoLine line, double startingDistance, double endingDistance, GeoUnit sourceUnit, LengthUnit distanceUnit, StartPointMode startPointMode)
        {
            double startingLen;
            double endLen;

            var lineShapeLength = line.GetLength(sourceUnit, distanceUnit);

            // The running total is advanced before any test. This lets lines outside the window
            // still push later lines further along even though they add nothing. Example: line
            // lengths 100 and 50 with a window of 80 to 120 m take 20 m from the first line and 20
            // m from the second.
            currentDistance = currentDistance + lineShapeLength;
            var beginCurrentDistance = currentDistance - lineShapeLength;

            // The window [startingDistance, endingDistance] is compared with this line's span
            // [beginCurrentDistance, currentDistance). Here the window starts inside the line and
            // runs past its end, so the tail of the line from the start offset is taken.
            if (startingDistance >= beginCurrentDistance && startingDistance < currentDistance && endingDistance >= currentDistance)
            {
                startingLen = startingDistance - beginCurrentDistance;
                endLen = lineShapeLength - startingLen;

                var tmpLineShape = (GeoLine)line.GetSegmentation(startingLen, endLen, distanceUnit, sourceUnit, startPointMode);
                if (tmpLineShape != null)
                {
                    resultMultiLineShape.Lines.Add(tmpLineShape);
                }
            }
            else if (startingDistance < beginCurrentDistance && endingDistance >= currentDistance)
            {
                startingLen = 0;
                endLen = lineShapeLength;

                var tmpLineShape = (GeoLine)line.GetSegmentation(startingLen, endLen, distanceUnit, sourceUnit, startPointMode);
                if (tmpLineShape != null)
                {
                    resultMultiLineShape.Lines.Add(tmpLineShape);
                }
            }
            else if (startingDistance < beginCurrentDistance && endingDistance > beginCurrentDistance && endingDistance <= currentDistance)
            {
                startingLen = 0;
                endLen = endingDistance - beginCurrentDistance;

                var tmpLineShape = (GeoLine)line.GetSegmentation(startingLen, endLen - startingLen, distanceUnit, sourceUnit, startPointMode);
                if (tmpLineShape != null)
                {
                    resultMultiLineShape.Lines.Add(tmpLineShape);
                }
            }
            else if (startingDistance >= beginCurrentDistance && startingDistance < currentDistance && endingDistance > beginCurrentDistance && endingDistance <= currentDistance)
            {
                // Both ends fall inside this line, so the piece runs from the start offset to the
                // end offset within it. Example: start 110 m and end 130 m on a line spanning 100
                // to 150 m give offset 10 m and length 20 m.
                startingLen = startingDistance - beginCurrentDistance;
                endLen = endingDistance - beginCurrentDistance;

                var tmpLineShape = (GeoLine)line.GetSegmentation(startingLen, endLen - startingLen, distanceUnit, sourceUnit, startPointMode);
                if (tmpLineShape != null)
                {
                    resultMultiLineShape.Lines.Add(tmpLineShape);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GeoLinearBase InternalGetSegmentation(double startingDistance, double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode)
        {
            var segmentedLines = new GeoMultiLine();
            var traveledDistance = 0d;
            var endingDistance = startingDistance + distance;

            if (startPointMode == StartPointMode.First)
            {
                for (var index = 0; index < this.lines.Count; index++)
                {
                    GetSegmentList(segmentedLines, ref traveledDistance, this.lines[index], startingDistance, endingDistance, sourceUnit, distanceUnit, startPointMode);
                }
            }
            else
            {
                for (var index = this.lines.Count - 1; index >= 0; index--)
                {
                    GetSegmentList(segmentedLines, ref traveledDistance, this.lines[index], startingDistance, endingDistance, sourceUnit, distanceUnit, startPointMode);
                }
            }

            return segmentedLines;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GeoPoint InternalGetPoint(double distance, LengthUnit distanceUnit, GeoUnit sourceUnit, StartPointMode startPointMode)
        {
            var result = new GeoPoint();

            // A zero distance returns the walk's starting end directly: the first coordinate, or
            // the last one in Last mode.
            if (distance == 0)
            {
                if (startPointMode == StartPointMode.First)
                {
                    var firstCoordinate = this.lines[0].Coordinates[0];
                    result = new GeoPoint(firstCoordinate.X, firstCoordinate.Y);
                }
                else
                {
                    var lastLine = this.lines[this.lines.Count - 1];
                    var lastCoordinate = lastLine.Coordinates[lastLine.Coordinates.Count - 1];
                    result = new GeoPoint(lastCoordinate.X, lastCoordinate.Y);
                }
            }
            else
            {
                var totalLength = this.GetLength(sourceUnit, distanceUnit);
                // An exact full length returns the opposite end of the walk. A distance greater
                // than the total matches no branch, so a default GeoPoint is returned.
                if (distance == totalLength)
                {
                    if (startPointMode == StartPointMode.First)
                    {
                        var lastLine = this.lines[this.lines.Count - 1];
                        var lastCoordinate = lastLine.Coordinates[lastLine.Coordinates.Count - 1];
                        result = new GeoPoint(lastCoordinate.X, lastCoordinate.Y);
                    }
                    else
                    {
                        var firstCoordinate = this.lines[0].Coordinates[0];
                        result = new GeoPoint(firstCoordinate.X, firstCoordinate.Y);
                    }
                }
                else if (distance <= totalLength)
                {
                    GeoMultiLine orderedLines;
                    if (startPointMode == StartPointMode.First)
                    {
                        orderedLines = this;
                    }
                    else
                    {
                        // The reversed order is a new container that holds the same line
                        // instances; the lines themselves are not copied.
                        orderedLines = new GeoMultiLine();
                        var index = this.lines.Count - 1;
                        do
                        {
                            orderedLines.Lines.Add(this.lines[index]);
                            index--;
                        }
                        while (index >= 0);
                    }

                    var accumulatedLength = 0d;
                    foreach (var line in orderedLines.Lines)
                    {
                        var lineLength = line.GetLength(sourceUnit, distanceUnit);
                        accumulatedLength += lineLength;
                        // The first line whose cumulative length reaches the distance holds the
                        // point, and the remainder is passed to it as a local offset. Example:
                        // line lengths 100 and 50 with a distance of 120 give 20 m into the second
                        // line.
                        if (distance <= accumulatedLength)
                        {
                            var lineStartLength = accumulatedLength - lineLength;
                            result = line.GetPoint(distance - lineStartLength, distanceUnit, sourceUnit, startPointMode);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the point on a geometry.
        /// </summary>
        /// <param name="target">The given geometry.</param>
        /// <param name="sourceUnit">The distance unit of geometry coordinates system.</param>
        /// <returns>
        /// The point on a geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            ValidationHelper.CheckGeometryIsValid(target, "target");

            GeoPoint shortestPoint = null;
            double nearest = double.MaxValue;

            // An intersecting ellipse or other geometry yields null, because there is no single
            // closest point. An intersecting point is returned as it is.
            if (target is GeoEllipse)
            {
                if (target.Intersects(this))
                {
                    return shortestPoint;
                }
            }
            else if (target is GeoPoint)
            {
                if (target.Intersects(this))
                {
                    return (GeoPoint)target;
                }
            }
            else if (this.Intersects(target))
            {
                return shortestPoint;
            }

            foreach (var line in this.Lines)
            {
                var distance = line.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                // Only a strictly smaller distance replaces the candidate, so on a tie the
                // earliest line wins. If there are no lines, null is returned.
                if (distance < nearest)
                {
                    nearest = distance;
                    shortestPoint = line.GetClosestPointTo(target, sourceUnit);
                }
            }

            return shortestPoint;
        }

        /// <summary>
        /// Gets the distance to geometry.
        /// </summary>
        /// <param name="target">The given geometry.</param>
        /// <param name="sourceUnit">The distance unit of geometry coordinates system.</param>
        /// <param name="targetUnit">The distance unit for calculating.</param>
        /// <returns>
        /// The distance to geometry.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            ValidationHelper.CheckGeometryIsValid(target, "target");

            // Any intersection means a distance of 0. With no lines, the result stays
            // double.MaxValue.
            if (target is GeoEllipse)
            {
                if (target.Intersects(this))
                {
                    return 0;
                }
            }
            else if (this.Intersects(target))
            {
                return 0;
            }

            var nearest = double.MaxValue;
            foreach (var line in this.Lines)
            {
                var distance = line.GetDistanceTo(target, sourceUnit, targetUnit);
                if (distance < nearest)
                {
                    nearest = distance;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Gets the crossing points with given geometry.
        /// </summary>
        /// <param name="target">The geometry that crosses this geometry.</param>
        /// <returns>Points</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            // Points are collected line by line in collection order. A crossing at a point shared
            // by two lines may be reported once by each line.
            var crossedPointMultiPoints = new GeoMultiPoint();

            for (var i = 0; i < this.Lines.Count; i++)
            {
                var crossedPoints = this.Lines[i].GetCrossing(target);

                for (var j = 0; j < crossedPoints.Count; j++)
                {
                    crossedPointMultiPoints.Points.Add(crossedPoints[j]);
                }
            }

            return crossedPointMultiPoints.Points;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Translation changes every line in place; no new geometry is created.
            foreach (var l in this.Lines)
            {
                l.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var l in this.Lines)
            {
                l.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        #endregion
    }
}
