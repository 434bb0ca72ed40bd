using System;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    internal static class GeoCoordinateShared
    {
        #region Public

        /// <summary>
        /// Modifies the value of the current instance by the specified distance and angle value using the specified geographical coordinate system unit.
        /// </summary>
        /// <param name="distance">Distance value.</param>
        /// <param name="distanceUnit">The unit of distance value.</param>
        /// <param name="angle">The azimuth angle value.</param>
        /// <param name="sourceUnit">The geographical coordinate system unit identifier.</param>
        public static GeoPoint Translate(Double x, Double y, Double distance, LengthUnit distanceUnit, Double angle, GeoUnit sourceUnit)
        {
            // Negative distances are rejected; direction is expressed only through the angle.
            ValidationHelper.RaiseIfNegative(distance, "distance");

            // The angle is brought into 0 to 360 first, because the degree branch picks east or
            // west by testing for the 0 to 180 range.
            angle = GeoCoordinateShared.NormalizeAngle(angle);

            GeoPoint point;

            if (sourceUnit != GeoUnit.Degree)
            {
                LengthUnit sourceLengthUnit;
                sourceLengthUnit = sourceUnit.ToLengthUnit();
                Double targetDistance = GeoConversion.ConvertLength(distance, distanceUnit, sourceLengthUnit);

                // The angle is narrowed to Single here, so azimuths lose precision beyond about
                // seven significant digits on the planar path.
                point = GeoCoordinateShared.TranslatePlanar(x, y, targetDistance, (Single)angle);
            }
            else
            {
                // In degree space Y is latitude and X is longitude; latitude is computed on its
                // own and the longitude step recomputes that same latitude internally.
                Double targetY = GeoCoordinateShared.GetTranslatedLatitude(x, y, distance, distanceUnit, angle);
                Double targetX = GeoCoordinateShared.GetTranslatedLongitude(x, y, distance, distanceUnit, angle);
                point = new GeoPoint(targetX, targetY);
            }

            return point;
        }

        /// <summary>
        /// Modifies the value of the current instance by the specified x-ordinate value and y-ordinate value.
        /// </summary>
        /// <param name="offsetX">The horizontal distance to translate the geometry towards offset.</param>
        /// <param name="offsetY">The vertical distance to translate the geometry towards offset.</param>
        /// <param name="offsetUnit">The unit of offset distance.</param>
        /// <param name="sourceUnit">The geographical coordinate system unit identifier.</param>
        public static GeoPoint Translate(Double x, Double y, Double offsetX, Double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                Double yOffset = MeasurementUtils.ConvertDegreeDistanceToPlaneDistanceY(offsetY, offsetUnit);
                // The X conversion takes the current latitude y because a degree of longitude
                // covers less ground away from the equator; it must use y before y is shifted
                // below.
                Double xOffset = MeasurementUtils.ConvertDegreeDistanceToPlaneDistanceX(offsetX, offsetUnit, y);

                x += xOffset;
                y += yOffset;
            }
            else
            {
                var coordinateUnit = sourceUnit.ToLengthUnit();
                x += GeoConversion.ConvertLength(offsetX, offsetUnit, coordinateUnit);
                y += GeoConversion.ConvertLength(offsetY, offsetUnit, coordinateUnit);
            }

            return new GeoPoint(x, y);
        }

        /// <summary>
        /// Gets the coordinate point which value is the result of rotating the specified coordinates around an anchoring point using the specified angle value.
        /// </summary>
        /// <param name="angle">The angle value in degree.</param>
        public static GeoPoint Rotate(Double x, Double y, Double anchorX, Double anchorY, Double angle)
        {
            angle = GeoCoordinateShared.NormalizeAngle(angle);

            Double angleRad = MeasurementUtils.ConvertDegreeToRadian(angle);
            Double distance = GetDistanceTo(x, y, anchorX, anchorY);

            // A point lying on the anchor has no direction from it, so it is returned unchanged
            // instead of dividing zero by zero.
            if (distance != 0)
            {
                // When x equals anchorX this divides by zero and gives an infinite tangent, which
                // Atan maps to plus or minus pi over two, so vertical offsets still get a
                // direction.
                Double tan = (y - anchorY) / (x - anchorX);
                Double tanInvariant = Math.Atan(tan);

                // Atan only returns angles in the right half plane; adding pi for points left of
                // the anchor recovers the true direction, so a point at (-1, 0) around the origin
                // gets pi instead of 0.
                if (tanInvariant <= 0.0 || y < anchorY)
                {
                    if (x < anchorX)
                        tanInvariant += Math.PI;
                }

                // The rotation is counterclockwise, because the degree angle is added to the
                // point's polar angle about the anchor.
                var initialAngle = angleRad + tanInvariant;

                x = distance * Math.Cos(initialAngle) + anchorX;
                y = distance * Math.Sin(initialAngle) + anchorY;
            }

            return new GeoPoint(x, y);
        }

        #endregion

        #region Internal

        /// <summary>
        /// Returns the distance between the current instance and the given instance.
        /// </summary>
        /// <param name="x">The x-ordinate of the first point.</param>
        /// <param name="y">The y-ordinate of the first point.</param>
        /// <param name="x1">The x-ordinate of the second point.</param>
        /// <param name="y1">The y-ordinate of the second point.</param>
        /// <returns>
        /// The distance between the current instance and the given instance.
        /// </returns>
        internal static Double GetDistanceTo(Double x, Double y, Double x1, Double y1)
        {
            // Plain Euclidean distance in coordinate units; for example (0,0) to (3,4) gives 5.
            return Math.Sqrt((Math.Pow(x - x1, 2) + Math.Pow(y - y1, 2)));
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance.
        /// </summary>
        /// <param name="x">The x-ordinate of the first point.</param>
        /// <param name="y">The y-ordinate of the first point.</param>
        /// <param name="x1">The x-ordinate of the second point.</param>
        /// <param name="y1">The y-ordinate of the second point.</param>
        /// <param name="distanceUnit">The unit of the returned distance.</param>
        /// <param name="sourceUnit">The geographical coordinate system unit identifier.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        internal static Double GetDistanceTo(Double x, Double y, Double x1, Double y1, LengthUnit distanceUnit, GeoUnit sourceUnit)
        {
            Double distance = 0;
            if (sourceUnit == GeoUnit.Degree)
            {
                // The degree result is narrowed to Single, so large distances keep only about
                // seven significant digits.
                distance = (Single)MeasurementUtils.GetDegreeDistanceFromPoints(new GeoPoint(x, y), new GeoPoint(x1, y1), distanceUnit);
            }
            else
            {
                distance = GetDistanceTo(x, y, x1, y1);
                var sourceLengthUnit = sourceUnit.ToLengthUnit();
                // The planar length is in the grid's own unit, so it is converted to the requested
                // output unit; for example 1500 on a meter grid asked in kilometers gives 1.5.
                distance = GeoConversion.ConvertLength(distance, sourceLengthUnit, distanceUnit);
            }

            return distance;
        }

        #endregion

        #region Private

        /// <summary>
        /// Normalizes the specified angle value to no lower than 0 degree and no greater than 360 degree.
        /// </summary>
        /// <param name="angle">The angle value to be normalized.</param>
        private static Double NormalizeAngle(Double angle)
        {
            // Loops rather than a modulo keep the value unchanged when it is already in range; 360
            // itself is kept, and -30 becomes 330.
            while (angle < 0)
                angle += 360;
            while (angle > 360)
                angle -= 360;

            return angle;
        }

        /// <summary>
        /// Returns the longitude reached by moving the given distance towards the given azimuth angle.
        /// </summary>
        private static Double GetTranslatedLongitude(Double x, Double y, Double distance, LengthUnit distanceUnit, Double angle)
        {
            // The earth radius is expressed in the caller's distance unit so that distance divided
            // by it is the angular distance in radians.
            var km1 = GeoConversion.ConvertLength(MeasurementUtils.RadiusInKilometer, LengthUnit.Kilometer, distanceUnit);
            var angleRadian = GeoConversion.ConvertDegreesToRadians(angle);

            var b1 = distance / km1;
            // This is the destination latitude computed the same way as GetTranslatedLatitude, and
            // it is needed here to solve for the longitude change.
            var x1 = y + GeoConversion.ConvertRadiansToDegrees(b1 * Math.Cos(angleRadian));
            var cos1 = ((Math.Cos(b1) - Math.Sin(GeoConversion.ConvertDegreesToRadians(y)) * Math.Sin(GeoConversion.ConvertDegreesToRadians(x1)))) /
                      (Math.Cos(GeoConversion.ConvertDegreesToRadians(y)) * Math.Cos(GeoConversion.ConvertDegreesToRadians(x1)));

            double ac1 = 0;
            // Rounding can push cos1 just above 1, and Acos would then return NaN; in that case
            // the longitude change is taken as zero.
            if (cos1 <= 1)
                ac1 = GeoConversion.ConvertRadiansToDegrees(Math.Acos(cos1));

            var y2 = Double.MaxValue;
            // Azimuths from 0 to 180 head east and add to the longitude, while the others head
            // west and subtract from it.
            if (angle >= 0 && angle <= 180)
            {
                y2 = x + ac1;
            }
            else
            {
                y2 = x - ac1;
            }

            return y2;
        }

        /// <summary>
        /// Returns the latitude reached by moving the given distance towards the given azimuth angle.
        /// </summary>
        private static Double GetTranslatedLatitude(Double x, Double y, Double distance, LengthUnit distanceUnit, Double angle)
        {
            var km1 = GeoConversion.ConvertLength(MeasurementUtils.RadiusInKilometer, LengthUnit.Kilometer, distanceUnit);
            var angleRadian = GeoConversion.ConvertDegreesToRadians(angle);

            var b1 = distance / km1;
            var x1 = y + GeoConversion.ConvertRadiansToDegrees(b1 * Math.Cos(angleRadian));

            return x1;
        }

        /// <summary>
        /// Moves a point in a planar space by the given distance towards the given azimuth angle.
        /// </summary>
        /// <param name="x">The x-ordinate of the start point.</param>
        /// <param name="y">The y-ordinate of the start point.</param>
        /// <param name="distance">The distance to move.</param>
        /// <param name="angle">degrees</param>
        /// <returns>The moved point.</returns>
        private static GeoPoint TranslatePlanar(Double x, Double y, Double distance, Single angle)
        {
            const Double PI = Math.PI;
            Double endY = 0;
            Double endX = 0;

            // Only one wrap is applied, so input from Translate, which is already normalized, is
            // assumed here.
            if (angle >= 360)
                angle -= 360;
            else if (angle < 0)
                angle = 360 - Math.Abs(angle);

            // Due north and due south are set directly so that sine round-off cannot leave a tiny
            // X drift.
            if (angle != 0 && angle != 180)
            {
                // The azimuth is clockwise from north, so the Y offset uses the sine of (90 -
                // angle); for example 90 degrees gives a Y change of 0 and an X change equal to
                // distance.
                Double angle1 = (90 - angle) / 180f * PI;
                Double angle2 = angle / 180f * PI;

                endY = (Math.Sin(angle1) * distance) + y;
                endX = (Math.Sin(angle2) * distance) + x;
            }
            else
            {
                if (angle == 0)
                {
                    endX = x;
                    endY = y + distance;
                }
                else if (angle == 180)
                {
                    endX = x;
                    endY = y - distance;
                }
            }

            return new GeoPoint(endX, endY);
        }

        #endregion
    }
}
