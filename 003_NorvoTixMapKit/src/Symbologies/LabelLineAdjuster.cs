/*
 * Holds a mid-line point, a line segment length and an angle together as one read-only value, set
 * once in the constructor and exposed through getters.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using NorvoTix.MapKit.Geometries;

    internal class LabelLineAdjuster
    {
        private readonly double angle;
        private readonly double lineSegmentLength;
        private readonly GeoPoint midLinePoint;

        /// <summary>
        /// Values are stored exactly as passed, with no checks on range or null.
        /// </summary>
        public LabelLineAdjuster(GeoPoint midLinePoint, double lineSegmentLength, double angle)
        {
            this.midLinePoint = midLinePoint;
            this.lineSegmentLength = lineSegmentLength;
            this.angle = angle;
        }

        public double Angle
        {
            get { return this.angle; }
        }

        public double LineSegmentLength
        {
            get { return this.lineSegmentLength; }
        }

        public GeoPoint MidLinePoint
        {
            get { return this.midLinePoint; }
        }
    }
}
