using System;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// GeoCoordinateShared is used for internal use.
    /// It defines a set of methods which are called by other classes.
    /// </summary>
    internal static class GeoCoordinateShared
    {
        /// <summary>
        /// Translates the current point by a distance and a angle. 
        /// In the translation, the angle is a angle which is from north to the translation direction.
        /// </summary>
        /// <param name="x">
        /// A type of System.Double.
        /// It specifies the x-ordinate.
        /// </param>
        /// <param name="y">
        /// A type of System.Double.
        /// It specifies the y-ordinate.
        /// </param>
        /// <param name="distance">
        /// A type of System.Double.
        /// It specifies the translation distance .
        /// </param>
        /// <param name="targetUnit">
        /// A enum value of DistanceUnit.
        /// It specified the unit for distance.
        /// </param>
        /// <param name="angle">
        /// A type of System.Double.
        /// Specifies the angle translated on the degree .
        /// </param>
        /// <param name="sourceUnit">
        /// A value of GeoUnit.
        /// It describes the basic unit for this geomety.
        /// </param>
        public static GeoPoint TranslatePointByDegree(double x, double y, double distance, LengthUnit targetUnit, double angle, GeoUnit sourceUnit)
        {
            // A negative distance is rejected before any work is done. To move the other way, add
            // 180 to the angle instead of negating the distance.
            ValidationHelper.CheckNumberIsLargerThanOrEqualToZero(distance, "distance");

            // The bearing is normalized before it is used, so -90 and 270 produce the same
            // movement.
            angle = TransformAngleInDegreeInRange(angle);

            GeoPoint pt;

            // For projected units, the distance is first converted into the point's own unit and
            // then applied as a flat offset.
            if (sourceUnit != GeoUnit.Degree)
            {
                LengthUnit unit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);

                double resultDistance = GeoConversion.ConvertLength(distance, targetUnit, unit);

                // The cast to float reduces the bearing's precision. That is acceptable after
                // normalization because the bearing is at most 360.
                pt = GeoCoordinateShared.GetPointFromDistanceAndDegree(x, y, resultDistance, (float)angle);
            }
            else
            {
                // The latitude is computed separately here, and the longitude helper below
                // recomputes the same destination latitude internally.
                double lat = GetLatitudeFromDistanceAndDegree(x, y, distance, targetUnit, angle);

                pt = new GeoPoint(GetLongitudeFromDistanceAndDegree(x, y, distance, targetUnit, angle), lat);
            }

            return pt;
        }

        /// <summary>
        /// Translates the current point by a offset distance pair. 
        /// In the translation, the offset is on the x-axis and y-axis.
        /// </summary>
        /// <param name="x">
        /// A type of System.Double.
        /// It specifies the x-ordinate.
        /// </param>
        /// <param name="y">
        /// A type of System.Double.
        /// It specifies the y-ordinate.
        /// </param>
        /// <param name="offsetX">
        /// A type of System.Double.
        /// It specifies the offset distance on the x-axis.
        /// </param>
        /// <param name="offsetY">
        /// A type of System.Double.
        /// It specifies the offset distance on the y-axis.
        /// </param>
        /// <param name="targetUnit">
        /// A enum value of DistanceUnit.
        /// It specified the unit for the offset distance.
        /// </param>
        /// <param name="sourceUnit">
        /// A value of GeoUnit.
        /// It describes the basic unit for the result.
        /// </param>
        public static GeoPoint TranslatePointByOffset(double x, double y, double offsetX, double offsetY, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                // For degree-based points, the metric offsets are turned into degree differences.
                // The longitude step uses the starting latitude y, so this must run before y is
                // changed.
                double diffy = MeasurementUtils.GetLatitudeDiff(offsetY, targetUnit);
                double diffx = MeasurementUtils.GetLongitudeDiff(offsetX, targetUnit, y);

                x += diffx;
                y += diffy;
            }
            else
            {
                LengthUnit unit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);

                // The conversion goes from the offset's unit into the point's unit. For example,
                // an offset of 1 kilometer on a meter-based point adds 1000.
                x += GeoConversion.ConvertLength(offsetX, targetUnit, unit);
                y += GeoConversion.ConvertLength(offsetY, targetUnit, unit);
            }

            return new GeoPoint(x, y);
        }

        /// <summary>
        /// Rotates the point by a coordinate.
        /// The parameters angle and anchorX and anchorY are use for rotation.
        /// </summary>
        /// <remarks>
        /// Use the anchor for rotation, clockwise.
        /// </remarks>
        /// <param name="x">
        /// A type of System.Double.
        /// It specifies the x-ordinate.
        /// </param>
        /// <param name="y">
        /// A type of System.Double.
        /// It specifies the y-ordinate.
        /// </param>
        /// <param name="anchorX">
        /// A type of System.Double.
        /// Specified the x for rotation.
        /// </param>
        /// <param name="anchorY">
        /// A type of System.Double.
        /// Specified the y for rotation.
        /// </param>
        /// <param name="angle">
        /// A type of System.Double.
        /// Specified the angle rotated.
        /// </param>
        public static GeoPoint RotatePoint(double x, double y, double anchorX, double anchorY, double angle)
        {
            // Normalizing does not change the trigonometric result, but it keeps the inputs to sin
            // and cos within 0 to 360 degrees.
            angle = TransformAngleInDegreeInRange(angle);

            double rad = MeasurementUtils.ConvertDegreesToRadians(angle);

            double dis = GetDistanceBetweenTwoPoints(x, y, anchorX, anchorY);

            // If the point sits on the anchor, the division below would be 0/0. The point is
            // returned unchanged instead.
            if (dis != 0)
            {
                // Atan only covers -π/2 to π/2, so the point's polar angle around the anchor can
                // land in the wrong half-plane. When x equals anchorX the division gives
                // ±Infinity, and Atan returns ±π/2.
                double arc = Math.Atan((y - anchorY) / (x - anchorX));

                // For points left of the anchor, π is added to move the angle into the correct
                // half-plane. For example, a point at (-1,0) around the origin gives Atan = -0 and
                // arc = π.
                if ((arc <= 0 || y < anchorY) && x < anchorX)
                {
                    arc = Math.PI + arc;
                }

                // The angle is added, which rotates the point counterclockwise in standard
                // x-right, y-up axes. For example, (1,0) rotated 90 degrees about the origin
                // becomes approximately (0,1).
                x = dis * Math.Cos(rad + arc) + anchorX;
                y = dis * Math.Sin(rad + arc) + anchorY;
            }

            return new GeoPoint(x, y);
        }

        /// <summary>
        /// Returns the distance from a point to another point.
        /// </summary>
        /// <remarks>
        /// It is simply the straight-line distance between the two points.
        /// </remarks>
        /// <param name="sourceX">
        /// A type of System.Double.
        /// It specifies the X ordinate of the source point.
        /// </param>
        /// <param name="sourceY">
        /// A type of System.Double.
        /// It specifies the Y ordinate of the source point.
        /// </param>
        /// <param name="targetX">
        /// A type of System.Double.
        /// It specifies the X ordinate of the target point.
        /// </param>
        /// <param name="targetY">
        /// A type of System.Double.
        /// It specifies the Y ordinate of the target point.
        /// </param>
        /// <returns>
        /// Return the distance from source point to target point.
        /// </returns>
        public static double GetDistanceBetweenTwoPoints(double sourceX, double sourceY, double targetX, double targetY)
        {
            // For example, from (0,0) to (3,4) this gives sqrt(9+16) = 5.
            return Math.Sqrt(Math.Pow(sourceX - targetX, 2) + Math.Pow(sourceY - targetY, 2));
        }

        /// <summary>
        /// Return the distance from this point to target which has same center, 
        /// if the unit of this geomery is of degree the result unit is in targetUnit.
        /// </summary>
        /// <param name="sourceX">
        /// A type of System.Double.
        /// It specifies the X ordinate of the source point.
        /// </param>
        /// <param name="sourceY">
        /// A type of System.Double.
        /// It specifies the Y ordinate of the source point.
        /// </param>
        /// <param name="targetX">
        /// A type of System.Double.
        /// It specifies the X ordinate of the target point.
        /// </param>
        /// <param name="targetY">
        /// A type of System.Double.
        /// It specifies the Y ordinate of the target point.
        /// </param>
        /// <param name="sourceUnit">
        /// A value of GeoUnit.
        /// It describes the basic unit for the source point and target point.
        /// </param>
        /// <param name="targetUnit">
        /// A enum value of DistanceUnit.
        /// It specified the distance unit for result.
        /// </param>
        /// <returns>
        /// Return the distance from the source point to the target point.
        /// </returns>
        public static double GetDistanceBetweenTwoPoints(double sourceX, double sourceY, double targetX, double targetY, LengthUnit targetUnit, GeoUnit sourceUnit)
        {
            double result = 0;

            if (sourceUnit == GeoUnit.Degree)
            {
                // The degree case uses the geodesic distance between the two points. The float
                // cast keeps only about 7 significant digits.
                result = (float)MeasurementUtils.GetDistanceOfLonLats(new GeoPoint(sourceX, sourceY), new GeoPoint(targetX, targetY), targetUnit);
            }
            else
            {
                result = GetDistanceBetweenTwoPoints(sourceX, sourceY, targetX, targetY);

                LengthUnit thisUnit = MeasurementUtils.ConvertToDistanceUnit(sourceUnit);

                // The planar case computes the Euclidean distance in the point's own unit first
                // and then converts it to targetUnit.
                result = GeoConversion.ConvertLength(result, thisUnit, targetUnit);
            }

            return result;
        }

        /// <summary>
        /// Transforms the angle into the range 0 to 360.
        /// </summary>
        /// <param name="angle">
        /// A type of System.Double.
        /// Specifies the angle translated on the degree.
        /// </param>
        /// <returns>
        /// Returns the angle in the range 0 to 360.
        /// </returns>
        private static double TransformAngleInDegreeInRange(double angle)
        {
            // An angle of exactly 360 is left as 360. GetPointFromDistanceAndDegree later maps it
            // to 0.
            while (angle < 0)
            {
                angle += 360;
            }

            // The loops take longer for very large inputs. For example, 1000 becomes 280 after two
            // subtractions.
            while (angle > 360)
            {
                angle -= 360;
            }

            return angle;
        }

        /// <summary>
        /// Gets the east or west longitude according to the specified point, distance and angle on the latitude.
        /// </summary>
        /// <param name="fromLongitude">
        /// A type of System.Double.
        /// It specifies the longitude of the point.
        /// </param>
        /// <param name="fromLatitude">
        /// A type of System.Double.
        /// It specifies the latitude of the point.
        /// </param>
        /// <param name="distance">
        /// A type of System.Double.
        /// It specifies the distance.
        /// </param>
        /// <param name="distanceUnit">
        /// A enum value of DistanceUnit.
        /// It specified the unit for distance.
        /// </param>
        /// <param name="degree">
        /// A type of System.Double.
        /// It specifies the angle.
        /// </param>
        /// <returns>
        /// Returns the east or west longitude corresponding to the specified point, distance and angle.
        /// </returns>
        private static double GetLongitudeFromDistanceAndDegree(double fromLongitude, double fromLatitude, double distance, LengthUnit distanceUnit, double degree)
        {
            // This loop handles the angle only. The step is linear in the bearing, so -730 becomes
            // 350.
            double unitDis = GeoConversion.ConvertLength(distance, distanceUnit, LengthUnit.Kilometer);

            // The Earth's radius is converted into the caller's distance unit, so distance /
            // radius gives an angle in radians.
            double unitEarthRadiu = GeoConversion.ConvertLength(MeasurementUtils.EarthRadius, LengthUnit.Kilometer, distanceUnit);

            double angleInRadion = GeoConversion.ConvertToRadian(degree);

            double distanceBetweenTwoPointsRads = distance / unitEarthRadiu;

            // The destination latitude comes from the north component of the step (distance × cos
            // bearing). It must match the value returned by GetLatitudeFromDistanceAndDegree.
            double destinationLatitude = fromLatitude + GeoConversion.ConvertToDegree(distanceBetweenTwoPointsRads * Math.Cos(angleInRadion));

            // Spherical law of cosines: this gives the cosine of the longitude difference between
            // the start and the destination latitude.
            double lonIn = (Math.Cos(distanceBetweenTwoPointsRads) - Math.Sin(GeoConversion.ConvertToRadian(fromLatitude)) * Math.Sin(GeoConversion.ConvertToRadian((double)destinationLatitude))) / (Math.Cos(GeoConversion.ConvertToRadian(fromLatitude)) * Math.Cos(GeoConversion.ConvertToRadian((double)destinationLatitude)));

            double latoutNum2 = 0;

            // Rounding can push lonIn slightly above 1, where Acos would return NaN. In that case
            // the longitude difference is left at 0.
            if (lonIn <= 1)
            {
                latoutNum2 = GeoConversion.ConvertToDegree(Math.Acos(lonIn));
            }

            double destinationLongitude = double.MaxValue;

            // Bearings from 0 to 180 degrees point east and add to the longitude. Anything else
            // points west and subtracts from it.
            if (degree >= 0 && degree <= 180)
            {
                destinationLongitude = fromLongitude + latoutNum2;
            }
            else
            {
                destinationLongitude = fromLongitude - latoutNum2;
            }

            return destinationLongitude;
        }

        /// <summary>
        /// Gets the latitude according to the specified point, distance and angle on the longitude.
        /// </summary>
        /// <param name="fromLongitude">
        /// A type of System.Double.
        /// It specifies the longitude of the point.
        /// </param>
        /// <param name="fromLatitude">
        /// A type of System.Double.
        /// It specifies the latitude of the point.
        /// </param>
        /// <param name="distance">
        /// A type of System.Double.
        /// It specifies the distance.
        /// </param>
        /// <param name="distanceUnit">
        /// A enum value of DistanceUnit.
        /// It specified the unit for distance.
        /// </param>
        /// <param name="degree">
        /// A type of System.Double.
        /// It specifies the angle.
        /// </param>
        /// <returns>
        /// Returns the north or south latitude corresponding to the specified point, distance and angle.
        /// </returns>
        private static double GetLatitudeFromDistanceAndDegree(double fromLongitude, double fromLatitude, double distance, LengthUnit distanceUnit, double degree)
        {
            double unitDis = GeoConversion.ConvertLength(distance, distanceUnit, LengthUnit.Kilometer);

            double unitEarthRadiu = GeoConversion.ConvertLength(MeasurementUtils.EarthRadius, LengthUnit.Kilometer, distanceUnit);

            double angleInRadion = GeoConversion.ConvertToRadian(degree);

            // For example, 6371 kilometers at bearing 0 with a 6371-kilometer radius is 1 radian,
            // which adds about 57.3 degrees of latitude.
            double distanceBetweenTwoPointsRads = distance / unitEarthRadiu;

            return fromLatitude + GeoConversion.ConvertToDegree(distanceBetweenTwoPointsRads * Math.Cos(angleInRadion));
        }

        /// <summary>
        /// Gets the point according to the specified point, distance and angle.
        /// </summary>
        /// <param name="sourceX">
        /// A type of System.Double.
        /// It specifies the x-ordinate of the point.
        /// </param>
        /// <param name="sourceY">
        /// A type of System.Double.
        /// It specifies the y-oordinate of the point.
        /// </param>
        /// <param name="offset">
        /// A type of System.Double.
        /// It specifies the radius.
        /// </param>
        /// <param name="degree">
        /// A type of System.Single.
        /// It specifies the angle.
        /// </param>
        /// <returns>
        /// Returns the point corresponding to the specified point, radius and angle.
        /// </returns>
        private static GeoPoint GetPointFromDistanceAndDegree(double sourceX, double sourceY, double offset, float degree)
        {
            double x = 0, y = 0;

            // The caller has already normalized the angle, so this only turns exactly 360 into 0.
            if (degree >= 360)
            {
                degree = degree - 360;
            }
            else if (degree < 0)
            {
                degree = 360 - Math.Abs(degree);
            }

            // Exact north and south are handled separately so that sin does not leave a tiny x
            // offset where none belongs.
            if (!(degree == 0 || degree == 180))
            {
                // Using sin(90° - bearing) for y is the same as cos(bearing). Bearings are
                // clockwise from north, so x uses sin of the bearing.
                double degreen = (90f - degree) / 180f * Math.PI;
                double degreet = (degree) / 180f * Math.PI;

                y = Math.Sin(degreen) * offset + sourceY;
                x = Math.Sin(degreet) * offset + sourceX;
            }
            else if (degree == 0)
            {
                x = sourceX;
                y = sourceY + offset;
            }
            else if (degree == 180)
            {
                x = sourceX;
                y = sourceY - offset;
            }

            return new GeoPoint(x, y);
        }
    }
}
