/*
 * Serves map tiles from the Google Static Maps API by asking for one static image per tile,
 * centred on that tile. `GetTileMatrix` lays tiles over a fixed square Web Mercator extent,
 * measured in meters. `GetRequestingUri` turns a tile's row, column and zoom into a centre point
 * via `GetCenter`. It then projects that point to latitude/longitude and adds size, map type,
 * image format and, when configured, a key or a client id with an HMAC-SHA1 signature. Changing
 * the map type or image format clears the image cache. `LoadFromXml` and `SaveAsXml` persist the
 * key, client id, type and format alongside the base state.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Resources;
using M = System.Math;

namespace NorvoTix.MapKit.Layers
{
    public partial class GoogleMapsSource : TileServiceSource
    {
        /// <summary>
        /// One set of scale levels shared by all instances. `GetTileMatrix` and `GetCenter` both
        /// index it by zoom, so they always agree on resolution.
        /// </summary>
        private static readonly ScaleLevels ScaleLevels;
        private static readonly GeoBound Bound;

        private Projection _projection;
        private GoogleMapsType _mapsType;
        private GoogleMapsImageFormat _imageFormat;
        private string _apiKey;
        private string _clientId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static GoogleMapsSource()
        {
            ScaleLevels = new ScaleLevels();
            // The full Web Mercator square, ±20037508.352 meters on each axis. Tile columns count
            // from `MinX` and rows count down from `MaxY`.
            Bound = new GeoBound(-20037508.3520, -20037508.3520, 20037508.3520, 20037508.3520);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]

        public GoogleMapsSource() : this(GoogleMapsType.RoadMap)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GoogleMapsSource(GoogleMapsType mapsType, string apiKey, string clientId)
        {
            ApiKey = apiKey;
            ClientId = clientId;
            ImageFormat = GoogleMapsImageFormat.Jpeg;
            MapsType = mapsType;
            _projection = new Proj4Projection();
            // SRID 900913 is spherical Mercator in meters and 4326 is WGS84 degrees. The
            // static-maps query needs its centre in degrees.
            _projection.SourceSpatialReference = SpatialReference.ParseSrid(900913);
            _projection.TargetSpatialReference = SpatialReference.ParseSrid(4326);
        }

        public string ApiKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _apiKey; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _apiKey = value; }
        }

        public string ClientId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _clientId; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _clientId = value; }
        }

        public GoogleMapsType MapsType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _mapsType; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set
            {
                // Returning early on an unchanged value keeps the cache. A real change clears it,
                // because cached tiles were fetched for the old type.
                if (_mapsType == value) return;

                _mapsType = value;
                ImageCache.Clear();
            }
        }

        public GoogleMapsImageFormat ImageFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _imageFormat; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set
            {
                // Same rule as `MapsType`: cached images in the old format are dropped only when
                // the format actually changes.
                if (_imageFormat == value) return;

                _imageFormat = value;
                ImageCache.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override GeoBound GetBoundCore()
        {
            return Bound;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override TileMatrix GetTileMatrix()
        {
            // Tile size and scale levels are the ones `GetCenter` uses, so a matrix cell and its
            // requested image cover the same ground.
            return new TileMatrix(Bound, GeoUnit.Meter, TileWidth, TileHeight, ScaleLevels);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public override Uri GetRequestingUri(int row, int column, int zoom)
        {
            var center = GetCenter(row, column, zoom);
            var uriBuilder = new UriBuilder("http://maps.googleapis.com/maps/api/staticmap");

            var query = string.Empty;
            // The API wants latitude first, hence `center.Y` before `center.X`. The invariant
            // culture keeps a '.' decimal separator on any locale, giving e.g.
            // "center=51.5,-0.12&zoom=3&size=256x256&".
            query += string.Format(CultureInfo.InvariantCulture, "center={0},{1}&zoom={2}&size={3}x{4}&", center.Y, center.X, zoom, TileWidth, TileHeight);
            // The enum name is lowercased, so `RoadMap` becomes "roadmap".
            query += string.Format("maptype={0}&", MapsType.ToString().ToLowerInvariant());
            query += string.Format("format={0}&", GetImageFormat());
            query += "sensor=false&";

            // Client id plus key selects signed requests. Key alone adds "key=...". With neither,
            // the query ends after "sensor=false&" with no credential.
            if (!string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(ApiKey))
            {
                query += string.Format("client={0}", ClientId);
                // The query is placed on the builder before signing so the signature covers
                // everything up to and including "client=...". The signature is then appended
                // after it.
                uriBuilder.Query = query;
                query += string.Format("&signature={0}", GetSignedLocalPath(uriBuilder.ToString()));
            }
            else if (!string.IsNullOrEmpty(ApiKey))
            {
                query += string.Format("key={0}", ApiKey);
            }

            uriBuilder.Query = query;

            // `UriBuilder` adds the '?' in front of the query, and the result is parsed into a
            // `Uri`.
            return new Uri(uriBuilder.ToString());
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        public override void LoadFromXml(XElement state)
        {
            // Base state loads first. The setters below then run their change checks, so a loaded
            // type or format that differs from the current one clears the image cache.
            base.LoadFromXml(state);

            ApiKey = StorageHelper.LoadString(state, "ApiKey");
            ClientId = StorageHelper.LoadString(state, "ClientId");
            MapsType = StorageHelper.LoadEnum<GoogleMapsType>(state, "MapsType");
            ImageFormat = StorageHelper.LoadEnum<GoogleMapsImageFormat>(state, "ImageFormat");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        public override XElement SaveAsXml()
        {
            // Same four keys as `LoadFromXml`, added to the element built by the base class.
            var element = base.SaveAsXml();
            StorageHelper.SaveString(element, "ApiKey", ApiKey);
            StorageHelper.SaveString(element, "ClientId", ClientId);
            StorageHelper.SaveEnum(element, "MapsType", MapsType);
            StorageHelper.SaveEnum(element, "ImageFormat", ImageFormat);

            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        private string GetSignedLocalPath(string url)
        {
            //https://developers.google.com/maps/documentation/static-maps/get-api-key#identifier-format
            // Converts the Url to bytes, finds the path and querystring
            // uses ASCII encoding per this limitation in url to convert only 7-bit chraracters.
            // http://www.ietf.org/rfc/rfc2396.txt
            var myKey = ApiKey.Replace("-", "+").Replace("_", "/"); // Decode Url
            // `Convert.FromBase64String` throws a `FormatException` if the key, after this
            // alphabet swap, is not valid Base64.
            var keyBytes = Convert.FromBase64String(myKey);

            var uri = new Uri(url);
            // Only the path and the query, including its leading '?', are signed. Scheme and host
            // are left out.
            var dataBytes = GetBytes(uri.LocalPath + uri.Query);

            var hmac = new HMACSHA1(keyBytes);
            var hashed = hmac.ComputeHash(dataBytes);
            // The hash is Base64-encoded and switched to the URL-safe alphabet, '+' to '-' and '/'
            // to '_'.
            var result = Convert.ToBase64String(hashed).Replace("+", "-").Replace("/", "_");

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        private static byte[] GetBytes(string str)
        {
            // UTF-16LE gives two bytes per code unit. Only the low byte of each is kept, and a low
            // byte above 127 becomes '?', so 'é' (U+00E9) turns into '?'.
            var tmpSource = Encoding.Unicode.GetBytes(str);
            var tmpDest = new byte[tmpSource.Length / 2];
            for (var i = 0; i < tmpSource.Length; i += 2)
            {
                tmpDest[i / 2] = tmpSource[i];
                if (tmpDest[i / 2] > 127)
                {
                    tmpDest[i / 2] = (byte)'?';
                }
            }
            return tmpDest;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private GeoPoint GetCenter(int row, int column, int zoom)
        {
            // Resolution in meters per pixel comes from the zoom's scale. Times the tile size in
            // pixels, it gives the tile's ground size in meters.
            var scale = ScaleLevels[zoom].Scale;
            var resolution = GeoConversion.ConvertToResolution(scale, GeoUnit.Meter);
            var width = TileWidth * resolution;
            var height = TileHeight * resolution;

            // Adding 0.5 picks the tile's middle. Column 0 gives `x = -20037508.352 + 0.5 *
            // width`, and row 0 gives `y = 20037508.352 - 0.5 * height`, because rows grow
            // downward.
            var x = Bound.MinX + ((double)column + 0.5) * width;
            var y = Bound.MaxY - ((double)row + 0.5) * height;

            // Converted from spherical Mercator meters to WGS84, so `X` is longitude and `Y` is
            // latitude.
            var center = _projection.ConvertToTarget(new GeoPoint(x, y));

            return center;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private string GetImageFormat()
        {
            switch (ImageFormat)
            {
                case GoogleMapsImageFormat.Gif:
                    return "gif";
                case GoogleMapsImageFormat.Png8:
                    return "png8";
                case GoogleMapsImageFormat.Png32:
                    return "png32";
                // `Jpeg`, and any value not listed above, maps to "jpg-baseline".
                default:
                    return "jpg-baseline";
            }
        }
    }
}
