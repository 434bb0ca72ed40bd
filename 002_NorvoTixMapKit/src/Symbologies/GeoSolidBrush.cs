/*
 * Fills with a single color and reports itself empty when that color's alpha is 0. The color is
 * stored in XML through the color-specific helpers, so LoadFromXml reads back exactly what
 * SaveAsXml wrote under "Color".
 */
using NorvoTix.MapKit.Utilities;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Symbologies
{ 
    public class GeoSolidBrush : GeoBrush
    {
        GeoColor color;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoSolidBrush(GeoColor color)
        {
            this.color = color;
        }

        public override bool IsEmpty
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.color.Alpha == 0; }
        }

        public GeoColor Color
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.color; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.color = value; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoBrush Clone()
        {
            // The color goes through its own Clone, so the new brush holds the GeoColor that Clone
            // returns rather than this brush's value.
            return new GeoSolidBrush(this.color.Clone());
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(System.Xml.Linq.XElement state)
        {
            // Base state loads first, and the stored color then replaces whatever color the
            // constructor set.
            base.LoadFromXml(state);
            this.color = StorageHelper.LoadColorFromXml(state, "Color");
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override System.Xml.Linq.XElement SaveAsXml()
        {
            System.Xml.Linq.XElement state = base.SaveAsXml();
            StorageHelper.SaveColorInXml(state, "Color", this.Color);
            return state;
        }
    }
}
