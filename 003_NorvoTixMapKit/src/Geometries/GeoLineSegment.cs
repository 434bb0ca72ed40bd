using System;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Line segment between two points (X1, Y1) and (X2, Y2), with closest-point and distance
    /// queries that treat the coordinates as planar values or as decimal degrees, depending on the
    /// overload.
    /// </summary>
    public class GeoLineSegment
    {
        #region Fields

        /// <summary>
        /// Endpoint coordinates, read and written only through the matching properties, which add
        /// no checks.
        /// </summary>
        double x1;
        double x2;
        double y1;
        double y2;

        #endregion

        #region Constructor


        /// <summary>
        /// Builds a zero-length segment with both endpoints at the origin.
        /// </summary>
        public GeoLineSegment() : this(0, 0, 0, 0)
        {

        }

        /// <summary>
        /// Arguments come in point order (x1, y1, x2, y2), not in the order the fields are
        /// declared.
        /// </summary>
        public GeoLineSegment(double x1, double y1, double x2, double y2)
        {
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
        }

        #endregion

        #region Properties

        public double X1
        {
            get { return x1; }
            set { x1 = value; }
        }

        public double X2
        {
            get { return x2; }
            set { x2 = value; }
        }

        public double Y1
        {
            get { return y1; }
            set { y1 = value; }
        }

        public double Y2
        {
            get { return y2; }
            set { y2 = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Projects the target onto the infinite line through the endpoints and clamps the result
        /// to the segment. The arithmetic is planar, so degree inputs are treated like flat x/y
        /// values.
        /// </summary>
        public GeoPoint GetClosestPointTo(GeoPoint target)
        {
            double p1x = X1;
            double p1y = Y1;
            double p2x = X2;
            double p2y = Y2;

            // the x and y of the target    
            double px, py;

            // the x and y of the closest point the the target if it were an infinitely long line    
            // slope(m) and y-intercept(b) of equations for the line    
            double m, b, mPrime, bPrime, ix, iy;
            GeoPoint closestPoint = new GeoPoint();

            // make sure that point 1 has the smallest X value    
            if (p1x > p2x)
            {
                // Swaps the endpoints on local copies only, so the segment itself is not
                // reordered; later range checks can then assume p1x <= p2x.
                GeoPoint tmpPoint = new GeoPoint(p1x, p1y);
                p1x = p2x;
                p1y = p2y;
                p2x = tmpPoint.X;
                p2y = tmpPoint.Y;
            }

            px = target.X;
            py = target.Y;

            // The slope formula is used only when x and y both differ after rounding to 7
            // decimals. A vertical line would divide by zero, and a horizontal one would make -1/m
            // infinite, so both go to the branches below.
            if (Math.Round(p2x, 7) != Math.Round(p1x, 7) && Math.Round(p2y, 7) != Math.Round(p1y, 7))
            {
                // calculate the equations of the lines    
                m = (p2y - p1y) / (p2x - p1x);
                b = p1y - (m * p1x);
                // The perpendicular through the target has the negative reciprocal slope.
                mPrime = -1 / m;
                bPrime = py - (mPrime * px);

                // solve the two line equations to get the intercept     
                ix = (bPrime - b) / (m - mPrime);
                // Example: segment (0,0)-(4,4) and target (0,4) give m=1, b=0, mPrime=-1,
                // bPrime=4, so ix=(4-0)/(1+1)=2 and iy=2. That lies inside the segment, so the
                // result is (2,2).
                iy = (m * ix) + b;

                // determine if the first line segment collision occurs somewhere between the endpoints    
                // otherwise, handle the collision with one of the line segment's end points  
                if (ix > p1x & ix < p2x)
                {
                    closestPoint.X = ix;
                    closestPoint.Y = iy;

                }
                else
                {
                    // A foot at or left of p1x clamps to p1, and any other outside foot clamps to
                    // p2; an ix exactly on an endpoint lands here and gives that endpoint.
                    if (ix <= p1x)
                    {
                        closestPoint.X = (p1x);
                        closestPoint.Y = (p1y);
                    }
                    else
                    {
                        closestPoint.X = (p2x);
                        closestPoint.Y = (p2y);
                    }
                }
            }
            else
            {
                // Vertical case: the closest point shares the segment's x, so only py has to be
                // compared with the endpoint y values.
                if (Math.Round(p2x, 7) == Math.Round(p1x, 7))
                {
                    // catch any div by zeros    
                    if ((py >= p1y && py < p2y) || (py > p2y && py < p1y))
                    {
                        closestPoint.X = p1x;
                        closestPoint.Y = py;
                    }
                    else
                    {
                        // Picks p1 when the target lies beyond p1 along y. Every other case,
                        // including a segment whose endpoints coincide after rounding, falls
                        // through to p2.
                        if ((p2y < p1y && py >= p1y) || (p1y < p2y && py < p1y))
                        {
                            closestPoint.X = p1x;
                            closestPoint.Y = p1y;
                        }
                        else
                        {
                            closestPoint.X = p2x;
                            closestPoint.Y = p2y;
                        }
                    }
                }
                else
                {
                    // if the first line segment collision occurs somewhere between the endpoints    
                    // otherwise, handle the collision with one of the line segment's end points    
                    if ((px > p1x) & (px < p2x))
                    {
                        // Horizontal case: the target is dropped straight down onto the segment's
                        // y; targets outside the x range clamp to the nearer endpoint.
                        closestPoint.X = (px);
                        closestPoint.Y = (p1y);
                    }
                    else
                    {
                        if (px <= p1x)
                        {
                            closestPoint.X = (p1x);
                            closestPoint.Y = (p1y);
                        }
                        else
                        {
                            closestPoint.X = (p2x);
                            closestPoint.Y = (p2y);
                        }
                    }
                }
            }
            return closestPoint;
        }

        public double GetDistanceTo(GeoPoint target)
        {
            // Straight-line Euclidean distance in the segment's own coordinate units, with no unit
            // conversion.
            GeoPoint closest = GetClosestPointTo(target);
            return Math.Sqrt(Math.Pow(target.X - closest.X, 2) + Math.Pow(target.Y - closest.Y, 2));
        }

        public double GetDistanceTo(GeoPoint target, GeoUnit sourceUnit)
        {
            // With degree input, the result defaults to kilometers. Otherwise the length unit that
            // MeasurementUtils pairs with the source unit is used, so no conversion happens.
            if (sourceUnit == GeoUnit.Degree)
            {
                return GetDistanceTo(target, sourceUnit, LengthUnit.Kilometer);
            }
            else
            {
                return GetDistanceTo(target, sourceUnit, MeasurementUtils.ConvertToDistanceUnit(sourceUnit));
            }
        }

        public double GetDistanceTo(GeoPoint target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Degree input is measured with the lon/lat distance helper. Any other unit uses the
            // planar distance and then converts it from the source's length unit to the target
            // unit.
            if (sourceUnit == GeoUnit.Degree)
            {
                return GetDistanceFromDecimalDegreesLine(this, target, targetUnit);
            }
            else
            {
                double result = GetDistanceTo(target);
                LengthUnit sourceLength = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);

                return GeoConversion.ConvertLength(result, sourceLength, targetUnit);
            }
        }

        public double GetLength()
        {
            GeoCoordinate coordinate1 = new GeoCoordinate(this.X1, this.Y1);
            GeoCoordinate coordinate2 = new GeoCoordinate(this.X2, this.Y2);
            // Delegates to GeoCoordinate.GetDistanceTo, so the unit and method of the length are
            // whatever that call uses.
            return coordinate1.GetDistanceTo(coordinate2);
        }

        /// <summary>
        /// Finds the perpendicular foot in degree space, then measures the distance with
        /// GetDistanceOfLonLats in the requested unit, or uses the nearer endpoint when the foot
        /// falls outside the segment.
        /// </summary>
        static double GetDistanceFromDecimalDegreesLine(GeoLineSegment lineSegment, GeoPoint point, LengthUnit distanceUnit)
        {
            double x1 = lineSegment.X1;
            double y1 = lineSegment.Y1;
            double x2 = lineSegment.X2;
            double y2 = lineSegment.Y2;

            // Only these copies are nudged below; the untouched x1..y2 are kept for the endpoint
            // distances.
            double tempx1 = x1;
            double tempy1 = y1;
            double tempx2 = x2;
            double tempy2 = y2;

            // solve special case (if the line is horizontal) 
            if (tempy1 == tempy2)
                tempy1 += 0.0000000001 * Math.Max(1, Math.Abs(tempy1));

            // solve special case (if the line is vertical) 
            if (tempx1 == tempx2)
                tempx1 += 0.0000000001 * Math.Max(1, Math.Abs(tempx1));

            double maxX = Math.Max(tempx1, tempx2);
            double minX = Math.Min(tempx1, tempx2);

            double m = (tempy2 - tempy1) / (tempx2 - tempx1);
            double b = tempy1 - m * tempx1;

            double mPrime = -1 / m;
            double bPrime = point.Y - mPrime * point.X;

            // solve the line equation 
            GeoPoint interesectionPoint = new GeoPoint();
            // Only X is computed here; Y is needed only when the foot falls inside the x range.
            interesectionPoint.X = (bPrime - b) / (m - mPrime);
            double distance = double.MaxValue;

            // determine if the line US (Shortest between two geographic coords line) 
            // intersects with endpoints of the segment then handle the interection 
            // differently dpending on the result
            if (interesectionPoint.X >= minX && interesectionPoint.X <= maxX)
            {
                interesectionPoint.Y = m * interesectionPoint.X + b;
                distance = MeasurementUtils.GetDistanceOfLonLats(point, interesectionPoint, distanceUnit);
            }
            else
            {
                // Outside the range, the result is the smaller of the two endpoint distances,
                // measured from the original, un-nudged endpoints.
                double d1 = MeasurementUtils.GetDistanceOfLonLats(point, new GeoPoint(x1, y1), distanceUnit);
                double d2 = MeasurementUtils.GetDistanceOfLonLats(point, new GeoPoint(x2, y2), distanceUnit);
                distance = Math.Min(d1, d2);
            }
            return distance;
        }
        #endregion
    }
}
