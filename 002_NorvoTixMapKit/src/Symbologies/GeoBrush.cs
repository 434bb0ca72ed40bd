using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    ///     Represents a GeoBrush object that defines a set of attributes used to paint interiors of the geometry.
    /// </summary>
    public abstract class GeoBrush : IStorable
    {
        /// <summary>
        ///     Initializes a new instance of the GeoBrush class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected GeoBrush()
        {
        }

        /// <summary>
        ///     Get a value indicating if the current instance is empty.
        /// </summary>
        public abstract bool IsEmpty { get; }

        /// <summary>
        /// The base brush stores nothing of its own, so loading reads no attributes; derived
        /// brushes restore their own state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LoadFromXml(XElement state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual XElement SaveAsXml()
        {
            // The element is tagged "GeoBrush" through the serializing helper, which derived
            // brushes extend with their own values.
            var result = StorageHelper.CreateSerializingElement(this, "GeoBrush");
            return result;
        }

        /// <summary>
        ///     Returns a random GeoBrush.
        /// </summary>
        /// <returns>A GeoBrush.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GeoBrush GetRandom()
        {
            // An alpha of 255 gives a fully opaque random brush.
            return GetRandom(255);
        }

        /// <summary>
        ///     Returns a random GeoBrush.
        /// </summary>
        /// <returns>A GeoBrush.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GeoBrush GetRandom(byte alpha)
        {
            // Every random brush is a solid brush; no other brush kind is produced here.
            return new GeoSolidBrush(GeoColor.GetRandom(alpha));
        }

        /// <summary>
        ///     Initializes a new instance that is duplicated from the current GeoBrush
        /// </summary>
        /// <returns>A new instance of GeoBrush.</returns>
        public abstract GeoBrush Clone();
    }
}
