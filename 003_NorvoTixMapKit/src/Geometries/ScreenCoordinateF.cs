using NorvoTix.MapKit.Utilities;
using System;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents the screen coordinate at (x,y).
    /// </summary>
    public class ScreenCoordinateF : NorvoTix.MapKit.Shared.IStorable
    {
        /// <summary>
        /// x-value of the coordinate.
        /// </summary>
        float x;

        /// <summary>
        /// y-value of the coordinate.
        /// </summary>
        float y;

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Geometries.ScreenCoordinateF class.
        /// </summary>
        public ScreenCoordinateF()
            : this(0.0f, 0.0f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Geometries.ScreenCoordinateF class.
        /// </summary>
        /// <param name="x">x-value of the coordinate.</param>
        /// <param name="y">y-value of the coordinate.</param>
        public ScreenCoordinateF(float x, float y)
        {
            // No normalization or range check is applied; negative and off-screen values are
            // stored as given.
            this.x = x;
            this.y = y;
        }

        #region Public properties

        /// <summary>
        /// Gets or sets x-value of the coordinate.
        /// </summary>
        public float X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        /// <summary>
        /// Gets or sets y-value of the coordinate.
        /// </summary>
        public float Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds the coordiate values of the two given coordinates and returns a new instance of ScreenCoordinate. 
        /// </summary>
        /// <param name="target">ScreenCoordinate to be added.</param>
        /// <returns>Returns a new instance of ScreenCoordinate with added values.</returns>
        public ScreenCoordinateF Add(ScreenCoordinateF target)
        {
            // The result is a new instance and neither operand is changed. A null target throws
            // when its X is read.
            return new ScreenCoordinateF(this.x + target.X, this.y + target.Y);
        }

        /// <summary>
        /// Creates a new instance of ScreenCoordinate by using the coordinates of an existing ScreenCoordinate.
        /// </summary>
        /// <returns>Returns a new instance of ScreenCoordinate.</returns>
        public ScreenCoordinateF Clone()
        {
            return new ScreenCoordinateF(this.x, this.y);
        }

        /// <summary>
        /// Overrides the Equals(Object) method in the object class.
        /// </summary>
        /// <param name="obj">Another object to compare.</param>
        /// <returns>Returns a value indicating whether the other object is same.</returns>
        public override bool Equals(object obj)
        {
            // Both null and any other type compare unequal. Comparison is exact float equality
            // with no tolerance.
            if (obj == null) { return false; }
            else if (!(obj is ScreenCoordinateF)) { return false; }

            ScreenCoordinateF target = (ScreenCoordinateF)obj;
            return (this.X == target.X && this.Y == target.Y);
        }

        /// <summary>
        /// Calculates the distance between current mapped ScreenCoordinate points at (x,y) 
        /// and the target mapped ScreenCoordinate points at (targetX,targetY).
        /// </summary>
        /// <param name="target">Mapped target coordinates.</param>
        /// <returns>Returns the calculated distance.</returns>
        public float GetDistanceTo(ScreenCoordinateF target)
        {
            // This rejects a null target before its X and Y are read.
            ValidationHelper.CheckParamIsNotNull(target, "target");

            return this.GetDistanceTo(target.X, target.Y);
        }

        /// <summary>
        /// Calculates the distance between current mapped ScreenCoordinate points at (x,y) 
        /// and the target mapped ScreenCoordinate points at (X,Y).
        /// </summary>
        /// <param name="targetX">X of the mapped target points.</param>
        /// <param name="targetY">Y of the mapped target points.</param>
        /// <returns>Returns the calculated distance.</returns>
        public float GetDistanceTo(float targetX, float targetY)
        {
            return (float)NorvoTix.MapKit.Geometries.GeoCoordinateShared.GetDistanceBetweenTwoPoints(
                this.x, this.y, targetX, targetY);
        }

        /// <summary>
        /// Hashing function for screen coordinate.
        /// </summary>
        /// <returns>Returned hashed value.</returns>
        public override int GetHashCode()
        {
            // XOR of the two hashes gives equal hashes for (a, b) and (b, a), and also for points
            // where x equals y. This stays consistent with Equals because equal points always hash
            // the same.
            return this.x.GetHashCode() ^ this.y.GetHashCode();
        }

        /// <summary>
        /// Converts any object to a <see cref="System.String"></see>.
        /// </summary>
        /// <returns>Returns a <see cref="System.String"></see> representing the current <see cref="ScreenCoordinate"></see>.</returns>
        public override string ToString()
        {
            return string.Format(
                "ScreenCoordinateF({0} {1})",
                Math.Round(this.x, 4),
                Math.Round(this.y, 4));
        }

        /// <summary>
        /// The angle is passed to RotatePoint as given, and this point is changed in place. A null
        /// anchor throws when its X is read.
        /// </summary>
        public void Rotate(double angle, ScreenCoordinateF anchor)
        {
            Rotate(angle, anchor.X, anchor.Y);
        }

        public void Rotate(double angle, AngularUnit angleUnit, ScreenCoordinateF anchor)
        {
            Rotate(angle, angleUnit, anchor.X, anchor.Y);
        }

        private void Rotate(double angle, double anchorX, double anchorY)
        {
            // A zero angle returns early, so the coordinates avoid the float to double and back to
            // float round trip.
            if (angle == 0.0)
            {
                return;
            }

            GeoPoint point = GeoCoordinateShared.RotatePoint(this.x, this.y, anchorX, anchorY, angle);
            // RotatePoint works in double; the result is narrowed to float when it is stored.
            this.X = (float)point.X;
            this.Y = (float)point.Y;
        }

        private void Rotate(double angle, AngularUnit angleUnit, double anchorX, double anchorY)
        {
            if (angle == 0.0)
            {
                return;
            }

            // An AngularUnit value other than Degree or Radian leaves angleDegree at 0, so the
            // next call returns without moving the point.
            double angleDegree = 0.0;
            switch (angleUnit)
            {
                case AngularUnit.Degree:
                    angleDegree = angle;
                    break;

                case AngularUnit.Radian:
                    angleDegree = GeoConversion.ConvertToDegree(angle);
                    break;
            }

            // The value passed on is always in degrees, whatever unit came in.
            this.Rotate(angleDegree, anchorX, anchorY);
        }

        /// <summary>
        /// Compares the equality of two geo coordinates.
        /// </summary>
        /// <param name="coordinate1">Another object to compare.</param>
        /// <param name="coordinate2">The geo coordinates to be compared.</param>
        /// <returns>True if the latitude and longitude are equal otherwise returns false.</returns>
        public static bool operator !=(ScreenCoordinateF coordinate1, ScreenCoordinateF coordinate2)
        {
            return !(coordinate1 == coordinate2);
        }

        /// <summary>
        /// Compares the equality of two geo coordinates.
        /// </summary>
        /// <param name="coordinate1">Another object to compare.</param>
        /// <param name="coordinate2">The geo coordinates to be compared.</param>
        /// <returns>True if the latitude and longitude are equal otherwise returns false.</returns>
        public static bool operator ==(ScreenCoordinateF coordinate1, ScreenCoordinateF coordinate2)
        {
            // Object.Equals is used rather than == so this operator does not call itself
            // recursively.
            if (Object.Equals(coordinate1, null))
            {
                // Two nulls compare equal; exactly one null compares unequal.
                return Object.Equals(coordinate2, null) ? true : false;
            }

            if (Object.Equals(coordinate2, null))
            {
                return false;
            }

            return coordinate1.Equals(coordinate2);
        }

        /// <summary>
        /// Operator overloading for adding coordinate values of two screen coordiates.
        /// </summary>
        /// <param name="coordinate1">Screen coordinate 1.</param>
        /// <param name="coordinate2">Screen coordinate 2.</param>
        /// <returns>Result screen coordinate.</returns>
        public static ScreenCoordinateF operator +(ScreenCoordinateF coordinate1, ScreenCoordinateF coordinate2)
        {
            // A null left operand throws here, because Add is an instance call.
            return coordinate1.Add(coordinate2);
        }

        #endregion

        #region IStorable Members

        public void LoadFromXml(XElement state)
        {
            this.X = float.Parse(state.Element("X").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            this.Y = float.Parse(state.Element("Y").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        public XElement SaveAsXml()
        {
            XElement coordinate = new XElement("ScreenCoordinateF");
            coordinate.SetAttributeValue("Type", this.GetType().FullName);
            coordinate.Add(new XElement("X")
            {
                Value = this.x.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)
            });
            coordinate.Add(new XElement("Y")
            {
                Value = this.y.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)
            });
            return coordinate;
        }

        #endregion
    }
}
