/*
 * Exposes the map type, client id and API key of a Google static-maps tile source at the layer
 * level. Each property reads and writes the matching property of the held `_source`, so any rule
 * the source applies also applies here.
 */
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    public partial class GoogleMapsLayer : ServiceLayer
    {
        private GoogleMapsSource _source;

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GoogleMapsLayer() : this(GoogleMapsType.RoadMap)
        {

        }

        /// <summary>
        /// Setting this to a different value clears the source's image cache.
        /// </summary>
        public GoogleMapsType MapsType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _source.MapsType; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _source.MapsType = value; }
        }

        public string ClientId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _source.ClientId; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _source.ClientId = value; }
        }

        public string ApiKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _source.ApiKey; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _source.ApiKey = value; }
        }
    }
}
