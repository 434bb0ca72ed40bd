/*
 * Spherical-earth measurement helpers for lon/lat points, all built on the single EarthRadius
 * value in kilometers, which each method converts to the caller's unit before use.
 * GetDistanceOfLonLats returns the haversine distance between two points. GetLongitudeDiff and
 * GetLatitudeDiff work the other way, turning a distance into the angular span it covers along a
 * parallel or a meridian. GetGreatCircle samples evenly spaced points along the arc between two
 * points and splits the result into two lines where a sudden jump shows the path has wrapped
 * across the longitude seam. The remaining methods normalize angles and map length units to
 * matching area or length units, and no method keeps state between calls.
 */
using NorvoTix.MapKit.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// A MeasurementUtils is a tool to count the distance of two points.
    /// </summary>
    internal static class MeasurementUtils
    {
        /// <summary>
        /// The EarthRadius is the number of kilometers.
        /// </summary>
        internal static readonly double EarthRadius = 6371;

        /// <summary>
        /// Get A Distance of Two Points.
        /// </summary>
        /// <param name="fromLonLat">A GeoPoint.</param>
        /// <param name="toLonLat">A GeoPoint.</param>
        /// <param name="distanceUnit">The unit specified to calc.</param>
        /// <returns>Return the distance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetDistanceOfLonLats(GeoPoint fromLonLat, GeoPoint toLonLat, LengthUnit distanceUnit)
        {
            ValidationHelper.CheckNumberIsLargerThan(fromLonLat.X, MathEx.MinLongitudeValue, true, "fromLonLat");
            ValidationHelper.CheckNumberIsLargerThan(fromLonLat.Y, MathEx.MinLatitudeValue, true, "fromLonLat");
            ValidationHelper.CheckNumberIsLargerThan(toLonLat.X, MathEx.MinLongitudeValue, true, "toLonLat");
            ValidationHelper.CheckNumberIsLargerThan(toLonLat.Y, MathEx.MinLatitudeValue, true, "toLonLat");
            ValidationHelper.CheckNumberIsLessThan(fromLonLat.X, MathEx.MaxLongitudeValue, true, "fromLonLat");
            ValidationHelper.CheckNumberIsLessThan(fromLonLat.Y, MathEx.MaxLatitudeValue, true, "fromLonLat");
            ValidationHelper.CheckNumberIsLessThan(toLonLat.X, MathEx.MaxLongitudeValue, true, "toLonLat");
            ValidationHelper.CheckNumberIsLessThan(toLonLat.Y, MathEx.MaxLatitudeValue, true, "toLonLat");

            double fromLon = fromLonLat.X;
            double fromLat = fromLonLat.Y;
            double toLon = toLonLat.X;
            double toLat = toLonLat.Y;
            double d = double.MaxValue;

            // Identical points short-circuit to zero and skip the trig work.
            if (fromLon == toLon && fromLat == toLat)
            {
                d = 0;
            }
            else
            {
                // When a pair straddles the coordinate limits, or the spread reaches 360 degrees
                // of longitude or 180 of latitude, both points are replaced by (0,0) and (180,0).
                // The method then returns half the circumference: the haversine term below becomes
                // 1, the arc becomes π, and the result is 6371π, about 20015 km.
                if ((fromLon < MathEx.MinLongitudeValue && toLon > MathEx.MaxLongitudeValue) ||
                    (toLon < MathEx.MinLongitudeValue && fromLon > MathEx.MaxLongitudeValue) ||
                    (fromLat < MathEx.MinLatitudeValue && toLat > MathEx.MaxLatitudeValue) ||
                    (toLat < MathEx.MinLatitudeValue && fromLat > MathEx.MaxLatitudeValue))
                {
                    fromLon = 0;
                    fromLat = 0;
                    toLon = 180;
                    toLat = 0;
                }
                else if ((fromLon - toLon >= 360 || 
                    fromLon - toLon <= -360 || 
                    toLon - fromLon >= 360 || 
                    fromLon - toLon <= -360) ||
                    (fromLat - toLat >= 180 ||
                    fromLat - toLat <= -180 ||
                    toLat - fromLat >= 180 ||
                    toLat - fromLat >= 180))
                {
                    fromLon = 0;
                    fromLat = 0;
                    toLon = 180;
                    toLat = 0;
                }

                // Converting the radius into distanceUnit makes the result come out in that unit
                // with no later conversion.
                double earthRadius = GeoConversion.ConvertLength(EarthRadius, LengthUnit.Kilometer, distanceUnit);
                double dLat = (toLat - fromLat) * MathEx.PI / 180.0d;
                double dLon = (toLon - fromLon) * MathEx.PI / 180.0d;

                // Haversine term. For (0,0) to (0,90), dLat is π/2, so this is sin²(π/4) = 0.5,
                // and the arc below is 2·atan2(√0.5, √0.5) = π/2, about 10008 km.
                double diffLat = Math.Sin(dLat / 2.0d) * Math.Sin(dLat / 2.0d) +
                                 Math.Cos(fromLat * MathEx.PI / 180.0d) * Math.Cos(toLat * MathEx.PI / 180.0d) *
                                 Math.Sin(dLon / 2.0) * Math.Sin(dLon / 2.0);

                double diffDistance = 2.0 * Math.Atan2(Math.Sqrt(diffLat), Math.Sqrt(1.0 - diffLat));
                d = earthRadius * diffDistance;
            }

            return d;
        }

        /// <summary>
        /// Get Longitude Diff of EarthRadius.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="distanceUnit">The unit of distance.</param>
        /// <param name="latitude">The latitude.</param>
        /// <returns>Return the difference of longitude.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetLongitudeDiff(double distance, LengthUnit distanceUnit, double latitude)
        {
            // The distance, converted to kilometers, must stay under 40076 whatever unit it was
            // given in; these checks run before the zero shortcut below.
            ValidationHelper.CheckNumberIsLargerThan(latitude, MathEx.MinLatitudeValue, true, "latitude");
            ValidationHelper.CheckNumberIsLessThan(latitude, MathEx.MaxLatitudeValue, true, "latitude");
            ValidationHelper.CheckNumberIsLessThan(GeoConversion.ConvertLength(distance, distanceUnit, LengthUnit.Kilometer), 40076, true, "distanceKm");

            if (distance == 0)
            {
                return 0;
            }

            // The radius is put into distanceUnit so that distance / radius is an angle in
            // radians, whatever the unit.
            double earthRadiusKm = GeoConversion.ConvertLength(EarthRadius, LengthUnit.Kilometer, distanceUnit);
            double lat = latitude * GeoConversion.RadiantFactor;

            double d = distance / earthRadiusKm;
            // a and b are the sine and cosine of the latitude, written through its complement. Two
            // points on the same parallel satisfy cos d = a² + b²·cos Δlon, so cc below is cos
            // Δlon. At the equator with d = π/2, cc = 0 and Acos gives π/2 before scaling by
            // DegreeFactor.
            double a = Math.Cos(MathEx.PIo2 - lat);
            double b = Math.Sin(MathEx.PIo2 - lat);

            double cc = (Math.Cos(d) - Math.Pow(a, 2)) / Math.Pow(b, 2);
            // Rounding can push cc just above 1, which would make Acos return NaN; capping it at 1
            // yields a zero span instead.
            cc = cc > 1 ? 1 : cc;
            var result = Math.Abs(Math.Acos(cc) * GeoConversion.DegreeFactor);
            // NaN arises when cc drops below -1, for example when the distance is longer than what
            // fits along the parallel; the span is then reported as the full 360.
            if (double.IsNaN(result))
            {
                result = 360;
            }

            // Cosine is even, so the sign of distance is lost above and restored here; for
            // negative input, 360 becomes -360.
            if (distance < 0)
            {
                result = -result;
            }

            return result;
        }

        /// <summary>
        /// Converts a distance along a meridian into the matching latitude span: distanceKm /
        /// EarthRadius is the arc angle in radians, which is then scaled by DegreeFactor. Zero
        /// returns before any validation, and a negative distance gives a negative span.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetLatitudeDiff(double distance, LengthUnit distanceUnit)
        {
            if (distance == 0)
            {
                return 0;
            }

            double distanceKm = GeoConversion.ConvertLength(distance, distanceUnit, LengthUnit.Kilometer);
            ValidationHelper.CheckNumberIsLessThan(distanceKm, 40076, true, "distanceKm");

            return distanceKm / EarthRadius * GeoConversion.DegreeFactor;
        }

        /// <summary>
        /// Wraps an angle into the closed range 0 to 360 by adding or subtracting whole turns. For
        /// example, -30 becomes 330 and 725 becomes 5, while 0 and 360 are both returned unchanged.
        /// The loops step one turn at a time, so their cost grows with the size of the angle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float GetDegreeAngleInRange(float angle)
        {
            if (angle >= 0 && angle <= 360)
            {
                return angle;
            }

            float result = angle;
            if (result < 0)
            {
                while (result < 0)
                {
                    result += 360;
                }
            }
            else
            {
                while (result > 360)
                {
                    result -= 360;
                }
            }

            return result;
        }

        /// <summary>
        /// Scales degrees by GeoConstants.Pi / 180, so 90 becomes π/2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ConvertDegreesToRadians(double degrees)
        {
            return (degrees / 180.0) * GeoConstants.Pi;
        }

        /// <summary>
        /// Maps a length unit to the area unit of its square; any unit not listed falls back to
        /// square meters rather than throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AreaUnit ConvertToAreaUnit(LengthUnit unit)
        {
            switch (unit)
            {
                case LengthUnit.Meter:
                    return AreaUnit.SquareMeters;
                case LengthUnit.Feet:
                    return AreaUnit.SquareFeet;
                case LengthUnit.Kilometer:
                    return AreaUnit.SquareKilometers;
                case LengthUnit.Mile:
                    return AreaUnit.SquareMiles;
                case LengthUnit.UsSurveyFeet:
                    return AreaUnit.SquareUsSurveyFeet;
                case LengthUnit.Yard:
                    return AreaUnit.SquareYards;
                default:
                    return AreaUnit.SquareMeters;
            }
        }

        /// <summary>
        /// Only feet and meters have a length equivalent here; every other GeoUnit value, Degree
        /// included, throws NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LengthUnit ConvertToDistanceUnit(GeoUnit unit)
        {
            switch (unit)
            {
                case GeoUnit.Feet:
                    {
                        return LengthUnit.Feet;
                    }

                case GeoUnit.Meter:
                    {
                        return LengthUnit.Meter;
                    }
            }

            throw new NotSupportedException("Currently unit is not supported in this conversion.");
        }

        /// <summary>
        /// Degree is treated as square meters here; any value outside the three handled cases
        /// throws ArgumentException naming unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AreaUnit ConvertToAreaUnit(GeoUnit unit)
        {
            switch (unit)
            {
                case GeoUnit.Feet:
                    {
                        return AreaUnit.SquareFeet;
                    }

                case GeoUnit.Meter:
                    {
                        return AreaUnit.SquareMeters;
                    }

                case GeoUnit.Degree:
                    {
                        return AreaUnit.SquareMeters;
                    }
            }

            throw new ArgumentException("Source geometry type is invalid.", "unit");
        }

        /// <summary>
        /// Builds the great-circle path by spherical interpolation. Both points become unit
        /// vectors, theta2 is the angle between them, and count interior points are placed at equal
        /// angular steps of theta2 / (count + 1). With count 3, the samples sit at a quarter, a
        /// half and three quarters of the arc. A count of zero or less yields just the two end
        /// points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static GeoMultiLine GetGreatCircle(GeoPoint fromPoint, GeoPoint toPoint, int count)
        {
            GeoMultiLine result = new GeoMultiLine();

            double X = 0.0;
            double Y = 0.0;

            double fromX = fromPoint.X * GeoConversion.RadiantFactor;
            double fromY = fromPoint.Y * GeoConversion.RadiantFactor;
            double toX = toPoint.X*GeoConversion.RadiantFactor;
            double toY = toPoint.Y*GeoConversion.RadiantFactor;

            double[] vectorFrom = new double[3];
            double[] vectorTo = new double[3];
            double[] vectorNormFrom = new double[3];

            // Indices 0 and 1 hold the equatorial components and index 2 the polar one, using the
            // usual lon/lat to Cartesian formula on a unit sphere.
            vectorFrom[0] = Math.Cos(fromX) * Math.Cos(fromY);
            vectorTo[0] = Math.Cos(toX) * Math.Cos(toY);
            vectorFrom[1] = Math.Sin(fromX) * Math.Cos(fromY);
            vectorTo[1] = Math.Sin(toX) * Math.Cos(toY);
            vectorFrom[2] = Math.Sin(fromY);
            vectorTo[2] = Math.Sin(toY);

            // The dot product of two unit vectors is the cosine of their angle; capping it at 1
            // stops rounding from making Acos return NaN for near-identical points.
            double theta2 = Math.Acos(Math.Min(1.0, vectorFrom[0] * vectorTo[0] + vectorFrom[1] * vectorTo[1] + vectorFrom[2] * vectorTo[2]));
            // Coincident points give a zero angle, and the division by Sin(theta2) below would
            // divide by zero, so a single two-point line is returned instead.
            if (theta2 == 0)
            {
                GeoLine line = new GeoLine(new GeoCoordinate[] { fromPoint.ToCoordinate(), toPoint.ToCoordinate() });
                result.Lines.Add(line);
                return result;
            }

            // Removing the part of vectorTo that lies along vectorFrom and dividing by Sin(theta2)
            // gives a unit vector at right angles to vectorFrom in the plane of the arc.
            // vectorFrom·cos t + vectorNormFrom·sin t then walks the circle as t grows.
            vectorNormFrom[0] = (vectorTo[0] - vectorFrom[0] * Math.Cos(theta2)) / Math.Sin(theta2);
            vectorNormFrom[1] = (vectorTo[1] - vectorFrom[1] * Math.Cos(theta2)) / Math.Sin(theta2);
            vectorNormFrom[2] = (vectorTo[2] - vectorFrom[2] * Math.Cos(theta2)) / Math.Sin(theta2);

            GeoLine lineFrom = new GeoLine();
            GeoLine lineTo = new GeoLine();
            lineFrom.Coordinates.Add(fromPoint.ToCoordinate());

            bool isFrom = false;
            for (int i = 1; i <= count; i++)
            {
                double longitudeCurrent = vectorFrom[0] * Math.Cos(i * theta2 / (count + 1)) + vectorNormFrom[0] * Math.Sin(i * theta2 / (count + 1));
                double latitudeCurrent = vectorFrom[1] * Math.Cos(i * theta2 / (count + 1)) + vectorNormFrom[1] * Math.Sin(i * theta2 / (count + 1));
                double altitudeCurrent = vectorFrom[2] * Math.Cos(i * theta2 / (count + 1)) + vectorNormFrom[2] * Math.Sin(i * theta2 / (count + 1));

                // longitudeCurrent, latitudeCurrent and altitudeCurrent hold the x, y and z
                // components of the interpolated vector. Atan of y/x covers only two quadrants, so
                // 180 degrees is added or subtracted when x is negative to put the longitude on
                // the correct side.
                if (latitudeCurrent < 0 && longitudeCurrent < 0)
                {
                    X = ((Math.Atan(latitudeCurrent / longitudeCurrent) * GeoConversion.DegreeFactor) - 180);
                }
                else if (latitudeCurrent > 0 && longitudeCurrent < 0)
                {
                    X = ((Math.Atan(latitudeCurrent / longitudeCurrent) * GeoConversion.DegreeFactor) + 180);
                }
                else
                {
                    X = (Math.Atan(latitudeCurrent / longitudeCurrent) * GeoConversion.DegreeFactor);
                }

                // The z component is already the sine of the latitude on a unit sphere, so Asin
                // recovers the latitude before scaling by DegreeFactor.
                Y = (Math.Asin(altitudeCurrent) * GeoConversion.DegreeFactor);

                // From the third sample on, the planar step between entries i-3 and i-2 is
                // compared with the step from entry i-2 to the new point. With i = 3, that
                // compares fromPoint-to-first-sample against first-sample-to-new-point. A step
                // more than six times longer marks a longitude jump, such as the wrap from near
                // 180 to near -180.
                if (i > 2 && !isFrom)
                {
                    double diffLast = Math.Sqrt(Math.Pow(lineFrom.Coordinates[i - 2].X - lineFrom.Coordinates[i-3].X, 2) + Math.Pow(lineFrom.Coordinates[i-2].Y - lineFrom.Coordinates[i-3].Y, 2));
                    double diffNew = Math.Sqrt(Math.Pow(X - lineFrom.Coordinates[i-2].X, 2) + Math.Pow(Y - lineFrom.Coordinates[i-2].Y, 2));

                    if (diffNew > diffLast * 6)
                    {
                        isFrom = true;
                    }
                }

                // Once the jump is seen, isFrom stays true, so every later sample goes to lineTo
                // and the comparison above is no longer made.
                if (!isFrom)
                {
                    lineFrom.Coordinates.Add(new GeoCoordinate(X, Y));
                }
                else
                {
                    lineTo.Coordinates.Add(new GeoCoordinate(X, Y));
                }
            }

            // toPoint closes whichever line was being filled, so the result holds one line, or two
            // when the path was split.
            if (!isFrom)
            {
                lineFrom.Coordinates.Add(new GeoCoordinate(toPoint.X, toPoint.Y));
                result.Lines.Add(lineFrom);
            }
            else
            {
                lineTo.Coordinates.Add(new GeoCoordinate(toPoint.X, toPoint.Y));
                result.Lines.Add(lineFrom);
                result.Lines.Add(lineTo);
            }

            return result;
        }
    }
}
