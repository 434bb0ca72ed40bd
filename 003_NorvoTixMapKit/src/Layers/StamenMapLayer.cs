/*
 * Map layer that wraps a StamenMapSource and exposes its map type, with Toner as the default.
 */
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public partial class StamenMapLayer : ServiceLayer
    {
        public StamenMapLayer()
            : this(StamenMapType.Toner)
        { }

        public StamenMapLayer(StamenMapType mapType)
            : base(new StamenMapSource(mapType))
        { }

        public StamenMapType MapType
        {
            // Casts Source, so this throws if Source is not a StamenMapSource.
            get { return ((StamenMapSource)Source).MapType; }
            set { ((StamenMapSource)Source).MapType = value; }
        }
    }
}
