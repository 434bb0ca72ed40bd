using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// GoogleMapsSource is a tile service source to allow access to google map api.
    /// </summary>
    public partial class GoogleMapsSource : TileServiceSource
    {
        #region Private Fields

        /// <summary>
        /// Scale levels shared by every instance; the tile matrix and the center-point math both
        /// index into it by zoom.
        /// </summary>
        private static readonly ScaleLevels googleScales;
        /// <summary>
        /// Square extent in spherical mercator meters, about half the earth's circumference on each
        /// side of the origin; tile rows count down from its top edge.
        /// </summary>
        private static readonly GeoBound maxBound;
        private Projection sphereToWgs84;
        private GoogleMapsType mapsType;
        private GoogleMapsImageFormat imageFormat;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GoogleMapsSource class.
        /// </summary>
        public GoogleMapsSource()
            : this(GoogleMapsType.RoadMap)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GoogleMapsSource class without an api key or client id.
        /// </summary>
        /// <param name="mapsType">A google maps type.</param>
        public GoogleMapsSource(GoogleMapsType mapsType)
            : this(mapsType, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GoogleMapsSource class.
        /// </summary>
        /// <param name="mapsType">A google maps type.</param>
        /// <param name="apiKey">An api key.</param>
        /// <param name="clientId">A client id.</param>
        public GoogleMapsSource(GoogleMapsType mapsType, string apiKey, string clientId)
        {
            // Set the credentials before the cached properties so that any ImageCache.Clear calls
            // below see a fully configured source.
            ApiKey = apiKey;
            ClientId = clientId;

            ImageFormat = GoogleMapsImageFormat.Jpeg;
            MapsType = mapsType;

            // Tile math runs in spherical mercator meters, but the static-map service takes a
            // latitude and longitude center, so points are converted to WGS84.
            sphereToWgs84 = new Proj4Projection();
            sphereToWgs84.SourceSpatialReference = SpatialReference.ParseSrid(900913);
            sphereToWgs84.TargetSpatialReference = SpatialReference.ParseSrid(4326);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets an api key.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets a client id.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets a google maps type.
        /// </summary>
        public GoogleMapsType MapsType
        {
            get
            {
                return mapsType;
            }
            set
            {
                // Skipping an unchanged value keeps cached tiles, because ImageCache.Clear runs
                // only when the request really changes.
                if (mapsType == value)
                {
                    return;
                }

                mapsType = value;
                // Cached images were fetched with the old map type, so they must not be reused.
                ImageCache.Clear();
            }
        }

        /// <summary>
        /// Gets or sets an image format.
        /// </summary>
        public GoogleMapsImageFormat ImageFormat
        {
            get
            {
                return imageFormat;
            }
            set
            {
                if (imageFormat == value)
                {
                    return;
                }

                imageFormat = value;
                // Cached images were encoded in the old format, so they must not be reused.
                ImageCache.Clear();
            }
        }

        /// <summary>
        /// Returns the overridable implementation of <see cref="NorvoTix.MapKit.Shared.IBoundSource.GetBound()"/> method
        /// </summary>
        /// <returns>Returns a maximum bound.</returns>
        protected override GeoBound GetBoundCore()
        {
            return maxBound;
        }

        /// <summary>
        /// Gets the <see cref="TileMatrix"/> property.
        /// </summary>
        /// <returns>Returns a <see cref="TileMatrix"/> which is for the the source.</returns>
        protected override TileMatrix GetTileMatrix()
        {
            return new TileMatrix(maxBound, GeoUnit.Meter, TileWidth, TileHeight, googleScales);
        }

        /// <summary>
        /// Returns a request uri to get image for a tile.
        /// </summary>
        /// <param name="row">A row number of a tile.</param>
        /// <param name="column">A column numbe of a tile.</param>
        /// <param name="zoom">A zoom level of a tile.</param>
        /// <returns>Returns a request uri.</returns>
        public override Uri GetRequestingUri(int row, int column, int zoom)
        {
            GeoPoint center = GetCenterPoint(row, column, zoom);

            UriBuilder builder = new UriBuilder("http://maps.googleapis.com/maps/api/staticmap");
            string query = string.Empty;

            // The service expects the center as latitude,longitude, so Y goes before X; the
            // invariant culture keeps the decimal point a dot in every locale.
            query += string.Format(CultureInfo.InvariantCulture, "center={0},{1}&zoom={2}&size={3}x{4}&", center.Y, center.X, zoom, TileWidth, TileHeight);
            query += string.Format("maptype={0}&", MapsType.ToString().ToLowerInvariant());
            query += string.Format("format={0}&", GetImageFormat());
            query += "sensor=false&";

            // With both ClientId and ApiKey set, ApiKey is treated as the base64 signing secret
            // and is never sent in the query; with only ApiKey set, it is passed as key.
            if (!string.IsNullOrEmpty(ClientId) && !string.IsNullOrEmpty(ApiKey))
            {
                query += string.Format("client={0}", ClientId);
                // The signature must cover the exact query sent, including the client parameter,
                // so the builder is filled before signing and the signature is appended last.
                builder.Query = query;
                query += string.Format("&signature={0}", GetSignature(builder.ToString()));
            }
            else if (!string.IsNullOrEmpty(ApiKey))
            {
                query += string.Format("key={0}", ApiKey);
            }

            builder.Query = query;

            return new Uri(builder.ToString());
        }

        /// <summary>
        /// Loads a state for the tile source from an XML element.
        /// </summary>
        /// <param name="state">An XML element to load from.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            // The settings read here mirror the elements SaveAsXml writes, with the same names.
            ApiKey = StorageHelper.ReadText(state, "ApiKey");
            ClientId = StorageHelper.ReadText(state, "ClientId");

            // Assigning through the properties clears the image cache when the loaded type or
            // format differs from the current one.
            MapsType = StorageHelper.ReadEnum<GoogleMapsType>(state, "MapsType");
            ImageFormat = StorageHelper.ReadEnum<GoogleMapsImageFormat>(state, "ImageFormat");
        }

        /// <summary>
        /// Saves the state of the tile source as an XML element.
        /// </summary>
        /// <returns>Returns an XML element which represents the state of the tile source.</returns>
        public override XElement SaveAsXml()
        {
            XElement xml = base.SaveAsXml();

            StorageHelper.AppendText(xml, "ApiKey", ApiKey);
            StorageHelper.AppendText(xml, "ClientId", ClientId);
            StorageHelper.AppendEnum(xml, "MapsType", MapsType);
            StorageHelper.AppendEnum(xml, "ImageFormat", ImageFormat);

            return xml;
        }

        #endregion

        #region Private Methods

        private string GetSignature(string url)
        {
            // The secret is in URL-safe base64, so '-' and '_' are mapped back to '+' and '/'
            // before decoding.
            var key = Convert.FromBase64String(ApiKey.Replace("-", "+").Replace("_", "/"));

            var uri = new Uri(url);
            // Only the path and query are signed, not the scheme or host.
            var encoding = GetAsciiBytes(uri.LocalPath + uri.Query);

            var hmac = new HMACSHA1(key);
            var hash = hmac.ComputeHash(encoding);

            // The result is converted back to URL-safe base64 so it can sit in the query without
            // escaping.
            return Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
        }

        /// <summary>
        /// Takes the low byte of each UTF-16 code unit and turns anything above 127 into '?' (63),
        /// so "é" becomes "?" and the output length equals the string length.
        /// </summary>
        private static byte[] GetAsciiBytes(string value)
        {
            var bytes = Encoding.Unicode.GetBytes(value);
            var convertedBytes = new Byte[bytes.Length / 2];
            for (int count = 0; count < bytes.Length; count += 2)
            {
                convertedBytes[count / 2] = bytes[count];
                if (convertedBytes[count / 2] > 127)
                {
                    convertedBytes[count / 2] = 63; // ?
                }
            }

            return convertedBytes;
        }

        private GeoPoint GetCenterPoint(int row, int column, int zoom)
        {
            // Example: with 256-pixel tiles, a tile spans 256 * resolution meters; adding 0.5 to
            // the column gives the tile's middle, counted from MinX, and rows go downward from
            // MaxY.
            double resolution = GeoConversion.ConvertToResolution(googleScales[zoom].Scale, GeoUnit.Meter);
            double mapWidth = TileWidth * resolution;
            double mapHeight = TileHeight * resolution;

            double x = maxBound.MinX + (column + 0.5) * mapWidth;
            double y = maxBound.MaxY - (row + 0.5) * mapHeight;

            return sphereToWgs84.ConvertToTarget(new GeoPoint(x, y));
        }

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
                case GoogleMapsImageFormat.Jpeg:
                default:
                    // Unknown format values fall back to baseline JPEG, which also matches the
                    // constructor's default.
                    return "jpg-baseline";
            }
        }

        #endregion

        #region Static Constructors

        static GoogleMapsSource()
        {
            googleScales = new ScaleLevels();
            maxBound = new GeoBound(-20037508.3520000, -20037508.3520000, 20037508.3520000, 20037508.3520000);
        }

        #endregion
    }
}
