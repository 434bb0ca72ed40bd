/*
 * Fills with an image, a screen bound and a wrap mode, and saves all three under named XML
 * elements. A brush with no image reports itself empty, whatever its bound is. Clone copies the
 * image and the bound through their own Clone methods and keeps a null as null.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class GeoTextureBrush : GeoBrush
    {
        ScreenBoundF textureBound;
        GeoImage texture;
        GeoWrapMode wrapMode;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoTextureBrush() : this(null, null)
        {

        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoTextureBrush(GeoImage texture, ScreenBoundF textureBound)
        {
            this.texture = texture;
            this.textureBound = textureBound;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override GeoBrush Clone()
        {
            GeoTextureBrush result = new GeoTextureBrush();
            // The null-conditional calls keep a missing bound or image null in the copy instead of
            // throwing.
            result.textureBound = this.textureBound?.Clone();
            result.texture = this.texture?.Clone();
            result.wrapMode = this.wrapMode;
            return result;
        }

        public override bool IsEmpty
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return texture == null; }
        }

        public ScreenBoundF TextureBound
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.textureBound; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.textureBound = value; }
        }

        public GeoImage Texture
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.texture; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.texture = value; }
        }

        public GeoWrapMode WrapMode
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.wrapMode; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.wrapMode = value; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(System.Xml.Linq.XElement state)
        {
            // Base state comes first, and then the image, bound and wrap mode are read under the
            // same names SaveAsXml writes.
            base.LoadFromXml(state);
            this.texture = StorageHelper.LoadFromXml<GeoImage>(state, "Texture", null);
            this.textureBound = StorageHelper.LoadFromXml<ScreenBoundF>(state, "TextureBound", null);
            this.wrapMode = StorageHelper.Get<GeoWrapMode>(state, "WrapMode");
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override System.Xml.Linq.XElement SaveAsXml()
        {
            System.Xml.Linq.XElement state = base.SaveAsXml();
            StorageHelper.SaveInXml(state, "Texture", this.texture);
            StorageHelper.SaveInXml(state, "TextureBound", this.textureBound);
            StorageHelper.Set(state, "WrapMode", this.WrapMode);
            return state;
        }
    }
}
