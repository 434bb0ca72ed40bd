using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Specifies a radial gradient brush.
    /// </summary>
    public class GeoRadialGradientBrush : GeoBrush
    {
        /// <summary>
        /// Starts at (0.5, 0.5) from the constructor until Center is set or loaded from XML.
        /// </summary>
        private ScreenCoordinateF center;
        private readonly Collection<GeoGradientStop> gradientStops;
        private ScreenBoundF gradientBound;
        private GeoWrapMode wrapMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoRadialGradientBrush"/> class.
        /// </summary>
        /// <param name="radialRect">The radial rect.</param>
        /// <param name="gradientStops">The gradient stops.</param>
        public GeoRadialGradientBrush(ScreenBoundF radialRect, IEnumerable<GeoGradientStop> gradientStops)
        {
            ValidationHelper.CheckParamIsNotNull(gradientStops, "gradientStops");
            ValidationHelper.CheckParamIsNotNull(radialRect, "radialRect");

            // Every new brush gets the same default center, whatever radialRect is passed in.
            center = new ScreenCoordinateF(.5f, .5f);
            gradientBound = radialRect;
            // The stops are copied into a new list, so later changes to the caller's sequence do
            // not reach this brush. The sequence is read only once.
            this.gradientStops = new Collection<GeoGradientStop>(gradientStops.ToList());
        }

        /// <summary>
        /// No stops and an empty bound; the storage code creates brushes this way before loading
        /// their state.
        /// </summary>
        public GeoRadialGradientBrush()
            : this(new ScreenBoundF(0, 0, 0, 0), new GeoGradientStop[0])
        {
        }

        /// <summary>
        /// Gets or sets the center.
        /// </summary>
        /// <value>The center.</value>
        public ScreenCoordinateF Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Gets the gradient stops which define the colors applied in this gradient brush.
        /// </summary>
        /// <value>The gradient stops.</value>
        public Collection<GeoGradientStop> GradientStops
        {
            get { return gradientStops; }
        }

        /// <summary>
        /// Gets whether FillBrush is empty or not.
        /// </summary>
        /// <value>Whether FillBrush is empty or not.</value>
        public override bool IsEmpty
        {
            // A brush whose stops are all fully transparent counts as empty. With no stops at all,
            // All returns true, so an empty list also counts as empty.
            get { return gradientStops.All(i => i.Color.Alpha == 0); }
        }

        /// <summary>
        /// Gets or sets the gradient bounds.
        /// </summary>
        /// <value>The gradient bounds.</value>
        public ScreenBoundF GradientBound
        {
            get { return gradientBound; }
            set { gradientBound = value; }
        }

        /// <summary>
        /// Gets or sets an enumeration value that identifies the wrap mode used in the gradient.
        /// </summary>
        /// <value>The wrap mode.</value>
        public GeoWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        /// <summary>
        /// Initializes a new brush that contains a copy of this brush.
        /// </summary>
        /// <returns></returns>
        public override GeoBrush Clone()
        {
            // New GeoGradientStop objects are built here, so changing a stop's color or offset on
            // the clone leaves this brush unchanged.
            return new GeoRadialGradientBrush(gradientBound, gradientStops.Select(i => new GeoGradientStop(i.Color, i.Offset)))
            {
                Center = center,
                WrapMode = wrapMode
            };
        }

        /// <summary>
        /// Sets the Storeable's settings from a serialized source. 
        /// </summary>
        /// <param name="state">An XmlElement that represents the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The element names read here must match the ones written in SaveAsXml. Otherwise
            // saved settings will not load back.
            gradientBound = StorageHelper.ReadStorable<ScreenBoundF>(state, "GradientBound");
            center = StorageHelper.ReadStorable<ScreenCoordinateF>(state, "Center");
            wrapMode = StorageHelper.ReadEnum<GeoWrapMode>(state, "WrapMode");
            StorageHelper.ReadCollection(state, "GradientStops", GradientStops, e => StorageHelper.LoadStorable<GeoGradientStop>(e));
        }

        /// <summary>
        /// Creates a storage object containing the state of the Storeable and 
        /// its subordinate objects, if any. 
        /// </summary>
        /// <returns> 
        /// An XmlElement that represents the object.
        /// </returns>
        public override XElement SaveAsXml()
        {
            XElement state = base.SaveAsXml();
            StorageHelper.AppendStorable(state, "GradientBound", GradientBound);
            StorageHelper.AppendStorable(state, "Center", Center);
            StorageHelper.AppendEnum(state, "WrapMode", WrapMode);
            // Each stop is saved through its own storable form and read back through LoadStorable
            // in LoadFromXml.
            StorageHelper.AppendEnumerable(state, "GradientStops", GradientStops, StorageHelper.SaveStorable);
            return state;
        }
    }
}
