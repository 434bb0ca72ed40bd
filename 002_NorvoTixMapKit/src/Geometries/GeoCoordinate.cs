using System;
using System.Globalization;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Represents a coordinate geometry in a 2-D space.
    /// </summary>
    public class GeoCoordinate : IStorable
    {
        #region Private

        private double _x;
        private double _y;

        #endregion

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoCoordinate"/> class using the given parameters.
        /// </summary>
        /// <param name="x">The x-ordinate value.</param>
        /// <param name="y">The y-ordinate value.</param>
        public GeoCoordinate(Double x, Double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Gets or sets the x-ordinate value.
        /// </summary>
        /// <value>
        /// The x-ordinate value.
        /// </value>
        public Double X
        {
            get { return this._x; }
            set { this._x = value; }
        }

        /// <summary>
        /// Gets or sets the y-ordinate value.
        /// </summary>
        /// <value>
        /// The y-ordinate value.
        /// </value>
        public Double Y
        {
            get { return this._y; }
            set { this._y = value; }
        }

        /// <summary>
        /// Returns a System.String that represents the current instance.
        /// </summary>
        /// <returns>
        /// A string that represents this instance.
        /// </returns>
        public override String ToString()
        {
            return String.Format("Coordinate({0} {1})",
                Math.Round(this._x, 4), Math.Round(this._y, 4));
        }

        /// <summary>
        /// Returns the fixed hash code value for this coordinate.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash combines both ordinates so that coordinates equal under Equals, which
            // compares exact doubles, always hash alike; the value changes when X or Y is set, so
            // an instance should not be mutated while it is a key in a hashed collection.
            return this._x.GetHashCode() ^ this._y.GetHashCode();
        }

        /// <summary>
        /// Creates a new <see cref="GeoCoordinate"/> whose value is
        /// the result of adding one coordinate to another.
        /// </summary>
        /// <param name="target">The instance of <see cref="GeoCoordinate"/> which is taken to add.</param>
        /// <returns>
        /// A <see cref="GeoCoordinate"/> that contains the combined value of both coordinates.
        /// </returns>
        public GeoCoordinate Add(GeoCoordinate target)
        {
            return new GeoCoordinate(this._x + target.X, this._y + target.Y);
        }

        /// <summary>
        /// Creates a new <see cref="GeoCoordinate"/> instance.
        /// </summary>
        /// <returns>
        /// A <see cref="GeoCoordinate"/> instance.
        /// </returns>
        public GeoCoordinate Clone()
        {
            return new GeoCoordinate(this._x, this._y);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is GeoCoordinate))
                return false;

            GeoCoordinate target = (GeoCoordinate)obj;
            // Comparison is exact, with no tolerance, so a point that has been translated and
            // translated back may no longer compare equal to its starting value.
            return (this._x == target._x) && (this._y == target._y);
        }

        /// <summary>
        /// Returns the distance between the current instance and the given instance.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <returns>
        /// The distance between the current instance and the given instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">target</exception>
        public Double GetDistanceTo(GeoCoordinate target)
        {
            ValidationHelper.RaiseIfNull(target, "target");
            return GeoCoordinateShared.GetDistanceTo(this._x, this._y, target.X, target.Y);
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        public Double GetDistanceTo(Geometry target)
        {
            return this.GetDistanceTo(target, GeoUnit.Meter, LengthUnit.Meter);
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance using the specified units.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <param name="sourceUnit">The source geographical unit identifier.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        public Double GetDistanceTo(Geometry target, GeoUnit sourceUnit)
        {
            if (sourceUnit == GeoUnit.Degree)
            {
                // In degree space the default result unit is kilometers, while every other source
                // unit reports in its own length unit, so a meter grid returns meters.
                return this.GetDistanceTo(target, sourceUnit, LengthUnit.Kilometer);
            }
            else
            {
                return this.GetDistanceTo(target, sourceUnit, sourceUnit.ToLengthUnit());
            }
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance using the specified units.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <param name="sourceUnit">The source geographical unit identifier.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        public Double GetDistanceTo(GeoCoordinate target, GeoUnit sourceUnit)
        {
            // Mirrors the Geometry overload above; both must keep the same unit defaults so that a
            // GeoCoordinate and an equivalent geometry measure alike.
            if (sourceUnit == GeoUnit.Degree)
            {
                return this.GetDistanceTo(target, sourceUnit, LengthUnit.Kilometer);
            }
            else
            {
                return this.GetDistanceTo(target, sourceUnit, sourceUnit.ToLengthUnit());
            }
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance using the specified target units.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <param name="sourceUnit">The source geographical unit identifier.</param>
        /// <param name="targetUnit">The unit of the returned distance.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        public Double GetDistanceTo(GeoCoordinate target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Unlike the planar overload, this one does not check target for null and fails on the
            // member access instead.
            return GeoCoordinateShared.GetDistanceTo(this._x, this._y, target.X, target.Y, targetUnit, sourceUnit);
        }

        /// <summary>
        /// Returns the geographical distance between the current instance and the given instance using the specified target units.
        /// </summary>
        /// <param name="target">The target point.</param>
        /// <param name="sourceUnit">The source geographical unit identifier.</param>
        /// <param name="targetUnit">The unit of the returned distance.</param>
        /// <returns>
        /// The geographical distance between the current instance and the given instance.
        /// </returns>
        public Double GetDistanceTo(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            ValidationHelper.RaiseIfNull(target, "target");

            // The coordinate is wrapped in a GeoPoint so that the geometry distance logic does the
            // measuring rather than this class.
            var current = new GeoPoint(this._x, this._y);
            double distance = current.GetDistanceTo(target, sourceUnit, targetUnit);

            return distance;
        }

        /// <summary>
        /// Modifies the value of the current instance by the specified x-ordinate value and y-ordinate value.
        /// </summary>
        /// <param name="offsetX">The horizontal distance, in meters, to translate the geometry towards offset.</param>
        /// <param name="offsetY">The vertical distance, in meters, to translate the geometry towards offset.</param>
        public void Translate(Double offsetX, Double offsetY)
        {
            // Offsets are taken as meters on a meter-based grid; callers working in degrees must
            // use the four-argument overload.
            this.Translate(offsetX, offsetY, LengthUnit.Meter, GeoUnit.Meter);
        }

        /// <summary>
        /// Modifies the value of the current instance by the specified x-ordinate value and y-ordinate value.
        /// </summary>
        /// <param name="offsetX">The horizontal distance to translate the geometry towards offset.</param>
        /// <param name="offsetY">The vertical distance to translate the geometry towards offset.</param>
        /// <param name="offsetUnit">The unit of offset distance.</param>
        /// <param name="sourceUnit">The geographical coordinate system unit identifier.</param>
        public void Translate(Double offsetX, Double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            // Both ordinates are replaced together from one computed point, so the instance is
            // never left half moved.
            var point = GeoCoordinateShared.Translate(this._x, this._y, offsetX, offsetY, offsetUnit, sourceUnit);
            this._x = point.X;
            this._y = point.Y;
        }

        /// <summary>
        /// Modifies the value of the current instance by the specified distance towards the specified angle using the specified geographical coordinate system unit.
        /// </summary>
        /// <param name="distance">Distance value.</param>
        /// <param name="distanceUnit">The unit of distance value.</param>
        /// <param name="angle">The azimuth angle value.</param>
        /// <param name="sourceUnit">The geographical coordinate system unit identifier.</param>
        public void Translate(Double distance, LengthUnit distanceUnit, Double angle, GeoUnit sourceUnit)
        {
            // The angle is an azimuth in degrees measured clockwise from the positive Y axis; a
            // negative distance is rejected by the shared helper before anything changes.
            var point = GeoCoordinateShared.Translate(_x, _y, distance, distanceUnit, angle, sourceUnit);
            _x = point.X;
            _y = point.Y;
        }

        /// <summary>
        /// Rotates the value of the current instance around an anchoring point using the specified angle value and angular unit.
        /// </summary>
        /// <param name="angle">The angle value.</param>
        /// <param name="angleUnit">The unit of the angle value.</param>
        /// <param name="anchor">The anchoring point.</param>
        public void Rotate(Double angle, AngularUnit angleUnit, GeoCoordinate anchor)
        {
            // Unlike the degree-only overload, anchor is not checked for null here, so a null
            // anchor fails on the member access.
            this.RotateByUnit(angle, angleUnit, anchor.X, anchor.Y);
        }

        /// <summary>
        /// Rotates the value of the current instance around an anchoring point using the specified angle value and degree as angular unit.
        /// </summary>
        /// <param name="angle">The angle value in degree.</param>
        /// <param name="anchor">The anchoring point.</param>
        /// <exception cref="System.ArgumentNullException">anchor</exception>
        public void Rotate(Double angle, GeoCoordinate anchor)
        {
            ValidationHelper.RaiseIfNull(anchor, "anchor");
            this.RotateByDegree(angle, anchor.X, anchor.Y);
        }

        #endregion

        #region Interim

        private void RotateByUnit(Double angle, AngularUnit angleUnit, Double anchorX, Double anchorY)
        {
            // A zero angle returns at once and leaves the ordinates exactly as they were, with no
            // round-off from the trigonometry.
            if (angle == 0)
                return;

            Double degrees = 0;

            // Units other than Degree and Radian leave degrees at zero, so the rotation becomes a
            // no-op instead of raising an error.
            switch (angleUnit)
            {
                case AngularUnit.Degree:
                    degrees = angle;
                    break;
                case AngularUnit.Radian:
                    degrees = GeoConversion.ConvertRadiansToDegrees(angle);
                    break;
            }
            this.RotateByDegree(degrees, anchorX, anchorY);
        }

        private void RotateByDegree(Double angle, Double anchorX, Double anchorY)
        {
            if (angle == 0)
                return;

            var point = GeoCoordinateShared.Rotate(this._x, this._y, anchorX, anchorY, angle);
            this._x = point.X;
            this._y = point.Y;
        }

        #endregion

        #region Operators

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="coordinate1">The first coordinate.</param>
        /// <param name="coordinate2">The second coordinate.</param>
        /// <returns><c>true</c> if the result of the operation is true; otherwise, <c>false</c>.</returns>
        public static Boolean operator ==(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            // Object.Equals is used for the null checks because comparing with == here would call
            // this operator again and recurse without end.
            if (Object.Equals(coordinate1, null))
            {
                if (Object.Equals(coordinate2, null))
                    return true;
                else
                    return false;
            }
            else
            {
                if (Object.Equals(coordinate2, null))
                    return false;
                else
                    return coordinate1.Equals(coordinate2);
            }
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="coordinate1">The first coordinate.</param>
        /// <param name="coordinate2">The second coordinate.</param>
        /// <returns><c>true</c> if the result of the operation is true; otherwise, <c>false</c>.</returns>
        public static Boolean operator !=(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            return !(coordinate1 == coordinate2);
        }

        /// <summary>
        /// Returns the sum of two coordinates.
        /// </summary>
        /// <param name="coordinate1">The first coordinate.</param>
        /// <param name="coordinate2">The second coordinate.</param>
        /// <returns>The result of the operation.</returns>
        public static GeoCoordinate operator +(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            // Like the subtraction operator, this dereferences both operands, so a null operand
            // raises instead of producing a result.
            return coordinate1.Add(coordinate2);
        }

        /// <summary>
        /// Returns the difference between two coordinates.
        /// </summary>
        /// <param name="coordinate1">The first coordinate.</param>
        /// <param name="coordinate2">The second coordinate.</param>
        /// <returns>The result of the operation.</returns>
        public static GeoCoordinate operator -(GeoCoordinate coordinate1, GeoCoordinate coordinate2)
        {
            return new GeoCoordinate(coordinate1.X - coordinate2.X, coordinate1.Y - coordinate2.Y);
        }

        #endregion

        #region IStorable Members

        /// <summary>
        /// Loads the object state from the XML element.
        /// </summary>
        /// <param name="state">The XML element holding the object state.</param>
        public virtual void LoadFromXml(XElement state)
        {
            // The invariant format is required so that text written by SaveAsXml, for example
            // "1.5", parses back the same way whatever the current culture; a missing X or Y
            // element fails on the Value access.
            this._x = Double.Parse(state.Element("X").Value, NumberFormatInfo.InvariantInfo);
            this._y = Double.Parse(state.Element("Y").Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Saves the object state as an XML element.
        /// </summary>
        /// <returns>The XML element holding the object state.</returns>
        public virtual XElement SaveAsXml()
        {
            // The element name differs from the class name, and LoadFromXml reads only the X and Y
            // children, so it never checks this name.
            XElement state = new XElement("ScreenCoordinateF");
            // The full type name is stored so that a loader can choose the matching subclass,
            // since both methods are virtual.
            state.SetAttributeValue("Type", this.GetType().FullName);

            state.Add(new XElement("X") { Value = this._x.ToString(CultureInfo.InvariantCulture) });
            state.Add(new XElement("Y") { Value = this._y.ToString(CultureInfo.InvariantCulture) });

            return state;
        }

        #endregion
    }
}
