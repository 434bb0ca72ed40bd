/*
 * Describes a linear gradient fill: color stops laid along the line from a start point to an end
 * point, with a wrap mode for the space beyond it. One constructor takes both points; the other
 * puts the start at the origin and derives the end from an angle and a length. Clone copies every
 * stop into a new instance, and the XML methods extend the base brush element with the two points,
 * the wrap mode and the stops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class GeoLinearGradientBrush : GeoBrush
    {
        private ScreenCoordinateF endPoint;
        private Collection<GeoGradientStop> gradientStops;
        private ScreenCoordinateF startPoint;
        private GeoWrapMode wrapMode;

        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, float linearLength)
            : this(gradientStops, linearLength, 0)
        {
        }

        /// <summary>
        /// No stops and a zero length; the storage code creates brushes this way before loading
        /// their state.
        /// </summary>
        public GeoLinearGradientBrush()
            : this(new GeoGradientStop[0], 0)
        {
        }

        /// <summary>
        /// The angle is reduced to [0, 360) and the end point is built from the length and the
        /// tangent. For example, 45 with length 100 gives (100, 100), and 0 gives (100, 0).
        /// </summary>
        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, float linearLength, double angle)
        {
            // C# % keeps the sign, so a negative result is shifted by 360; -90 becomes 270 and
            // falls inside the range checks below.
            var processedAngle = angle % 360;
            if (processedAngle < 0)
            {
                processedAngle += 360;
            }
            startPoint = new ScreenCoordinateF(0, 0);
            if (processedAngle != 180)
            {
                // Angles strictly between 90 and 270 point left, so the first coordinate is
                // negated: 135 with length 100 gives -100.
                if (processedAngle > 90 && processedAngle < 270)
                {
                    linearLength = -linearLength;
                }

                // The sign of the tangent is dropped here and set again below from the angle's
                // half-plane; for 135 and length 100, |tan(135°) * -100| = 100.
                float x2 = (float)Math.Abs(Math.Tan(processedAngle / 180.0 * Math.PI) * linearLength);
                // Angles strictly between 180 and 360 get a negative second coordinate: 225 with
                // length 100 ends at (-100, -100), and 300 ends at (100, about -173).
                if (processedAngle > 180 && processedAngle < 360)
                {
                    x2 = -x2;
                }

                endPoint = new ScreenCoordinateF(linearLength, x2);
            }
            else
            {
                // At exactly 180 the end lies on the axis at (-length, 0).
                endPoint = new ScreenCoordinateF(-linearLength, 0);
            }

            // The stops are copied into a new list, so later changes to the caller's sequence do
            // not reach this brush; the stop objects themselves are shared.
            this.gradientStops = new Collection<GeoGradientStop>(gradientStops.ToList());
        }

        public GeoLinearGradientBrush(IEnumerable<GeoGradientStop> gradientStops, ScreenCoordinateF startPoint, ScreenCoordinateF endPoint)
        {
            // All three arguments are checked before any field is set.
            ValidationHelper.CheckParamIsNotNull(startPoint, "startPoint");
            ValidationHelper.CheckParamIsNotNull(endPoint, "endPoint");
            ValidationHelper.CheckParamIsNotNull(gradientStops, "gradientStops");
            this.gradientStops = new Collection<GeoGradientStop>(gradientStops.ToList());
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        public ScreenCoordinateF StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }

        public ScreenCoordinateF EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        /// <summary>
        /// Gets the collection of GeoGradientStop object associated with this brush.
        /// </summary>
        public Collection<GeoGradientStop> GradientStops
        {
            get { return gradientStops; }
        }

        public override bool IsEmpty
        {
            get
            {
                return gradientStops.All(i => i.Color.Alpha == 0)
                       && startPoint != endPoint;
            }
        }

        /// <summary>
        /// Gets and sets the wrap mode of the GeoLinearGradientBrush.
        /// </summary>
        public GeoWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        public override GeoBrush Clone()
        {            
            // Each stop is rebuilt, so changing a stop on the copy leaves this brush alone;
            // WrapMode is set afterwards because no constructor takes it.
            return new GeoLinearGradientBrush(gradientStops.Select(i => new GeoGradientStop(i.Color, i.Offset)), startPoint, endPoint) { WrapMode = wrapMode };
        }

        public override void LoadFromXml(XElement state)
        {
            // The base part is read first; the lower-case point names must match those written by
            // SaveAsXml.
            base.LoadFromXml(state);
            startPoint = StorageHelper.ReadStorable<ScreenCoordinateF>(state, "startPoint");
            endPoint = StorageHelper.ReadStorable<ScreenCoordinateF>(state, "endPoint");
            wrapMode = StorageHelper.ReadEnum<GeoWrapMode>(state, "WrapMode");
            // Each stop element is turned into a GeoGradientStop and added to the existing
            // GradientStops collection.
            StorageHelper.ReadCollection(state, "GradientStops", GradientStops, e => StorageHelper.LoadStorable<GeoGradientStop>(e));
        }

        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();
            // The points are stored as nested storable elements, and the stops are written in
            // collection order.
            StorageHelper.AppendStorable(element, "startPoint", startPoint);
            StorageHelper.AppendStorable(element, "endPoint", endPoint);
            StorageHelper.AppendEnum(element, "WrapMode", WrapMode);
            StorageHelper.AppendEnumerable(element, "GradientStops", GradientStops, StorageHelper.SaveStorable);
            return element;
        }
    }
}
