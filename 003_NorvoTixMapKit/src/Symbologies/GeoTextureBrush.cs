using NorvoTix.MapKit.Geometries;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Specifies a brush with texture filling.
    /// </summary>
    public class GeoTextureBrush : GeoBrush
    {
        /// <summary>
        /// Both textureBound and texture may be null, for example after the parameterless
        /// constructor.
        /// </summary>
        private ScreenBoundF textureBound;
        private GeoImage texture;
        private GeoWrapMode wrapMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoTextureBrush"/> class.
        /// </summary>
        public GeoTextureBrush()
            : this(null, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoTextureBrush"/> class.
        /// </summary>
        /// <param name="texture">The image property of a new TextureBrush is set based on the image parameter.</param>
        /// <param name="textureBound">The UL property of the new brush is set based on the textureBound parameter.</param>
        public GeoTextureBrush(GeoImage texture, ScreenBoundF textureBound)
        {
            this.texture = texture;
            this.textureBound = textureBound;
        }

        /// <summary>
        /// Initializes a new brush that contains a copy of this brush.
        /// </summary>
        /// <returns></returns>
        public override GeoBrush Clone()
        {
            // Each reference is copied only when it is present, so a clone of an empty brush stays
            // empty and does not throw.
            return new GeoTextureBrush
            {
                textureBound = textureBound == null ? null : textureBound.Clone(),
                texture = texture == null ? null : texture.Clone(),
                wrapMode = wrapMode
            };
        }

        /// <summary>
        /// Gets whether geo brush is empty or not.
        /// </summary>
        /// <value>Whether geo brush is empty or not.</value>
        public override bool IsEmpty
        {
            // Only the texture matters here. A brush with a texture but a null bound is not empty.
            get { return texture == null; }
        }

        /// <summary>
        /// Gets or sets the texture bound.
        /// </summary>
        /// <value>The texture bound.</value>
        public ScreenBoundF TextureBound
        {
            get { return textureBound; }
            set { textureBound = value; }
        }

        /// <summary>
        /// Gets or sets the Image object associated with this TextureBrush.
        /// </summary>
        /// <value>The image.</value>
        public GeoImage Texture
        {
            get { return texture; }
            set { texture = value; }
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
        /// Sets the Storeable's settings from a serialized source. 
        /// </summary>
        /// <param name="state">An XmlElement that represents the object.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // These names must match the ones written in SaveAsXml so the texture, bound and wrap
            // mode load back.
            texture = StorageHelper.ReadStorable<GeoImage>(state, "Texture");
            textureBound = StorageHelper.ReadStorable<ScreenBoundF>(state, "TextureBound");
            wrapMode = StorageHelper.ReadEnum<GeoWrapMode>(state, "WrapMode");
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
            // A null texture or bound is passed straight to AppendStorable.
            StorageHelper.AppendStorable(state, "Texture", texture);
            StorageHelper.AppendStorable(state, "TextureBound", textureBound);
            StorageHelper.AppendEnum(state, "WrapMode", WrapMode);
            return state;
        }
    }
}
