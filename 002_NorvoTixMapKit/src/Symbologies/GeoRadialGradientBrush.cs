/*
 * Describes a radial gradient fill made of a bounding rectangle, a center, a wrap mode and an
 * ordered set of color stops, and round-trips that state through XML. The constructor snapshots
 * the caller's stops into a collection of its own, and Clone builds a new brush with fresh stop
 * objects. LoadFromXml and SaveAsXml use the same element names, which is what lets state survive
 * a save and reload.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System.Collections.Generic;

namespace NorvoTix.MapKit.Symbologies
{
    public class GeoRadialGradientBrush : GeoBrush
    {
        ScreenCoordinateF center;
        Collection<GeoGradientStop> gradientStops;
        ScreenBoundF radialRect;
        GeoWrapMode wrapMode;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoRadialGradientBrush(ScreenBoundF radialRect, IEnumerable<GeoGradientStop> gradientStops)
        {
            // Both arguments are required, and a null is rejected here before any field is set.
            ValidationHelper.EnsureNotNull(gradientStops, nameof(gradientStops));
            ValidationHelper.EnsureNotNull(radialRect, nameof(radialRect));

            // Every new brush starts with this center whatever its bound is, so callers who want
            // another center set Center afterwards.
            this.center = new ScreenCoordinateF(0.5f, 0.5f);
            this.radialRect = radialRect;
            // ToList reads the enumerable once, so a lazy query is not re-run, and later changes
            // to the caller's list do not alter this brush's stops.
            this.gradientStops = new Collection<GeoGradientStop>(gradientStops.ToList());
        }

        public ScreenCoordinateF Center
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.center; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.center = value; }
        }

        public Collection<GeoGradientStop> GradientStops
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.gradientStops; }
        }

        public override bool IsEmpty
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.gradientStops.All(i => i.Color.Alpha == 0); }
        }

        public ScreenBoundF GradientBound
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.radialRect; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.radialRect = value; }
        }

        public GeoWrapMode WrapMode
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.wrapMode; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.wrapMode = value; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoBrush Clone()
        {
            // Each stop is rebuilt from its color and offset, so changing the clone's stop objects
            // leaves this brush's stops untouched.
            GeoRadialGradientBrush result = new GeoRadialGradientBrush(radialRect, gradientStops.Select(i => new GeoGradientStop(i.Color, i.Offset)));
            // Center and wrap mode are copied after construction because the constructor resets
            // center to (0.5, 0.5) and leaves wrap mode at its default.
            result.Center = this.center;
            result.WrapMode = this.wrapMode;
            return result;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(System.Xml.Linq.XElement state)
        {
            // Base state is read first, and then this brush's fields are read under the names
            // SaveAsXml writes.
            base.LoadFromXml(state);
            this.GradientBound = StorageHelper.LoadFromXml<ScreenBoundF>(state, "GradientBound", null);
            this.center = StorageHelper.LoadFromXml<ScreenCoordinateF>(state, "Center", null);
            this.wrapMode = StorageHelper.Get<GeoWrapMode>(state, "WrapMode");
            StorageHelper.LoadFromXml(state, "GradientStops", this.GradientStops, e => StorageHelper.LoadFromXml<GeoGradientStop>(e));
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override System.Xml.Linq.XElement SaveAsXml()
        {
            System.Xml.Linq.XElement state = base.SaveAsXml();
            StorageHelper.SaveInXml(state, "GradientBound", this.GradientBound);
            StorageHelper.SaveInXml(state, "Center", this.Center);
            StorageHelper.Set(state, "WrapMode", this.WrapMode);
            StorageHelper.SaveInXml(state, "GradientStops", this.GradientStops, StorageHelper.SaveAsXml);
            return state;
        }
    }
}
