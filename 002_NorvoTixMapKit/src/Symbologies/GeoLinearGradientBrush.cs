using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a linear gradient brush for interpolating colors over a progressing linear effect.
    /// </summary>
    public class GeoLinearGradientBrush : GeoBrush
    {
        private ScreenCoordinateF _endPoint;
        private Collection<GeoGradientStop> _gradientStops;

        private ScreenCoordinateF _startPoint;
        private GeoWrapMode _wrapMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLinearGradientBrush" /> class.
        /// </summary>
        /// <param name="gradientStops">The gradient stops.</param>
        /// <param name="linearLength">Length of the linear.</param>
        /// <exception cref="System.ArgumentNullException">gradientStops cannot be null.</exception>
        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, float linearLength)
            : this(gradientStops, linearLength, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLinearGradientBrush" /> class.
        /// </summary>
        /// <param name="gradientStops">The gradient stops.</param>
        /// <param name="linearLength">Length of the linear.</param>
        /// <param name="angle">The angle.</param>
        /// <exception cref="System.ArgumentNullException">gradientStops cannot be null.</exception>
        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, float linearLength, double angle)
        {
            // C# remainder keeps the sign of the dividend, so the result is shifted into the
            // range [0, 360); for example, -90 gives 270.
            var a = ((angle % 360) + 360) % 360;
            // The gradient always starts at the origin, and the end point is derived from the
            // length and angle.
            _startPoint = new ScreenCoordinateF(0, 0);
            // At exactly 180 the general branch would negate the length and then multiply by
            // tan(pi), which is only approximately zero. The else branch sets the end point
            // directly instead.
            if (a != 180)
            {
                // For angles in the left half-plane the x offset is negated so the end point lies
                // left of the origin. For example, with length 10 and angle 135, x becomes -10.
                if (a > 90 && a < 270)
                {
                    linearLength = -linearLength;
                }
                // Degrees are converted to radians. The y offset is the absolute tangent times the
                // length: with 45 degrees and length 10, the end point is (10, 10).
                var alpha = a / 180 * Math.PI;
                float y = (float) Math.Abs(Math.Tan(alpha) * linearLength);
                if (a > 180 && a < 360)
                {
                    y = -y;
                }

                _endPoint = new ScreenCoordinateF(linearLength, y);
            }
            else
            {
                _endPoint = new ScreenCoordinateF(-linearLength, 0);
            }
            // The stops are copied into a new collection, so later changes to the caller's
            // sequence do not affect this brush. A null sequence makes ToList throw.
            _gradientStops =
                new Collection<GeoGradientStop>(gradientStops.ToList());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoLinearGradientBrush" /> class.
        /// </summary>
        /// <param name="gradientStops">The gradient stops.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <exception cref="System.ArgumentNullException">gradientStops cannot be null.</exception>
        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, ScreenCoordinateF startPoint,
                                      ScreenCoordinateF endPoint)
        {
            // These checks run before anything is assigned, so a failed argument leaves no partly
            // built brush.
            ValidationHelper.ArgumentNotNull(startPoint, "startPoint");
            ValidationHelper.ArgumentNotNull(endPoint, "endPoint");
            ValidationHelper.ArgumentNotNull(gradientStops, "gradientStops");
            // The stop list is copied, but the stop objects themselves are shared with the caller.
            _gradientStops =
                new Collection<GeoGradientStop>(gradientStops.ToList());
            _startPoint = startPoint;
            _endPoint = endPoint;
        }

        /// <summary>
        /// Gets or sets the start point.
        /// </summary>
        /// <value>The start point.</value>
        public ScreenCoordinateF StartPoint
        {
            get { return _startPoint; }
            set { _startPoint = value; }
        }

        /// <summary>
        /// Gets or sets the end point.
        /// </summary>
        /// <value>The end point.</value>
        public ScreenCoordinateF EndPoint
        {
            get { return _endPoint; }
            set { _endPoint = value; }
        }

        /// <summary>
        /// Gets the gradient stops.
        /// </summary>
        /// <value>The gradient stops.</value>
        public Collection<GeoGradientStop> GradientStops
        {
            get { return _gradientStops; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>The is empty.</value>
        public override bool IsEmpty
        {
            get { return _gradientStops.All(i => i.Color.Alpha == 0) && _startPoint != _endPoint; }
        }

        /// <summary>
        /// Gets or sets the wrap mode.
        /// </summary>
        /// <value>The wrap mode.</value>
        public GeoWrapMode WrapMode
        {
            get { return _wrapMode; }
            set { _wrapMode = value; }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The clone item.</returns>
        public override GeoBrush Clone()
        {
            // Each stop is rebuilt from its color and offset, so editing the clone's stops never
            // touches this brush's stops.
            var result = new GeoLinearGradientBrush(_gradientStops.Select(i => new GeoGradientStop(i.Color, i.Offset)),
                                                    _startPoint, _endPoint);
            // WrapMode is not a constructor argument and must be copied separately, or the clone
            // would fall back to the field's default.
            result.WrapMode = _wrapMode;
            return result;
        }

        /// <summary>
        /// Loads the specific item data from xml.
        /// </summary>
        /// <param name="state">The data.</param>
        public override void LoadFromXml(XElement state)
        {
            // The base class restores its own state first, then the gradient-specific values are
            // read on top of it.
            base.LoadFromXml(state);
            _startPoint = state.GetValueOrDefault<ScreenCoordinateF>("startPoint");
            _endPoint = state.GetValueOrDefault<ScreenCoordinateF>("endPoint");
            _wrapMode = state.GetEnumValueOrDefault<GeoWrapMode>("WrapMode");
            // Loaded stops go into the existing GradientStops collection instead of replacing the
            // field, so references previously obtained from GradientStops still see the loaded
            // stops.
            state.GetCollectionValueOrDefault("GradientStops", GradientStops, e => e.ConvertTo<GeoGradientStop>());
        }

        /// <summary>
        /// Saves the item data to xml.
        /// </summary>
        /// <returns>The state.</returns>
        public override XElement SaveAsXml()
        {
            // The element names used here must match those read in LoadFromXml, or a round trip
            // would lose values.
            var state = base.SaveAsXml();
            state.SetValue("startPoint", _startPoint);
            state.SetValue("endPoint", _endPoint);
            state.SetEnumValue("WrapMode", WrapMode);
            state.SetCollectionValue("GradientStops", GradientStops, o => o.SaveAsXml());
            return state;
        }
    }
}
