using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a layer source by an ogc web map service (wms). 
    /// </summary>
    public class WmsSource : ServiceSource
    {
        /// <summary>
        /// One lock shared by all instances, so two sources that use the same capabilities uri
        /// never download into the same cache file at once.
        /// </summary>
        private static readonly ReaderWriterLockSlim _wmsCapabilitiesRwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Initializes a new instance of a wms layer source.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public WmsSource()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of a wms layer source.
        /// </summary>
        /// <param name="uri">URI of neccessary to requerst a wms service.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public WmsSource(Uri uri)
        {
            // A null uri is accepted here; OpenCore rejects it, so the source cannot be opened
            // until Uri is set.
            Uri = uri;
            // The default crs is "EPSG:4326" and the default version is 1.3.0, which together
            // select the YX axis order when AxisOrder is left Unknown.
            Crs = "EPSG:4326";
            Format = "image/png";
            IsTransparent = true;
            Version = new Version(1, 3, 0);
            Layers = new Collection<string>();
            Styles = new Collection<string>();
            // Keys are matched without regard to case, so a user-supplied "layers" replaces the
            // built-in "LAYERS" instead of being sent twice.
            Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or sets a URI to access a wms layer.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets or sets a string to specify a crs.
        /// </summary>
        public string Crs { get; set; }

        /// <summary>
        /// Gets or sets a format to specify a image that wms service provider provides. e.g. image/png, image/jpeg, etc.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Gets or sets a wms protocol version.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the image of layers is drawn transparently.
        /// </summary>
        public bool IsTransparent { get; set; }

        /// <summary>
        /// Gets or sets wms axis order.
        /// </summary>
        public WmsAxisOrder AxisOrder { get; set; }

        /// <summary>
        /// Gets layers to show on the map.
        /// </summary>
        public Collection<string> Layers { get; private set; }

        /// <summary>
        /// Gets styles to show on the map.
        /// </summary>
        public Collection<string> Styles { get; private set; }

        /// <summary>
        /// Gets parameters to pass to wms service with requesting.
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        protected override void OpenCore()
        {
            ValidationHelper.ValuePropertyNotNull(Uri, "Uri");
            base.OpenCore();
        }

        /// <summary>
        /// Gets a uri to request the capabilities of a wms service provider.
        /// </summary>
        /// <returns>A uri to request the capabilities of a wms service provider.</returns>
        public virtual Uri GetCapabilitiesUri()
        {
            // Uri is not checked here, so calling this before Uri is set throws when AbsoluteUri
            // is read.
            return new Uri(WmsCapabilitiesInfo.GetCapabilitiesUriString(Uri.AbsoluteUri));
        }

        /// <summary>
        /// Gets images to draw for view the map.
        /// </summary>
        /// <param name="drawingBound">A bound of drawing on the map.</param>
        /// <param name="imageWidth">A width of image to make.</param>
        /// <param name="imageHeight">A height of image to make.</param>
        /// <param name="cancellationTokenSource">A cancellation token to cancel this method.</param>
        /// <returns>A images to draw for view the map.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // The request uri is built before the try block, so any failure while building it
            // reaches the caller as an exception and not as an image error.
            var url = GetRequestUri(drawingBound, imageWidth, imageHeight);
            Stream stream = null;
            try
            {
                var result = GetStreamFormUri(url);
                stream = result.Stream;
                if (stream != null)
                {
                    // The image is built while the stream is still open; the finally block
                    // disposes the stream only after GeoImage has taken what it needs.
                    var image = new GeoImage(stream);
                    image.Bound = drawingBound;
                    return image;
                }

                // A failed request does not throw. The caller gets a blank image whose Error holds
                // the failure.
                return new GeoImage(TileServiceSource.GetEmptyImage()) { Error = result.Error };
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets a uri to request a image for drawing on the map.
        /// </summary>
        /// <param name="bound">A bound where drawing on the map.</param>
        /// <param name="requestWidth">A width of image to request.</param>
        /// <param name="requestHeight">A height of image to request.</param>
        /// <returns>A uri to request a image for drawing on the map.</returns>
        public virtual Uri GetRequestUri(GeoBound bound, int requestWidth, int requestHeight)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            parameters["REQUEST"] = "GETMAP";
            parameters["SERVICE"] = "WMS";
            parameters["VERSION"] = Version.ToString();
            parameters["BBOX"] = GetBoundString(bound);
            parameters["WIDTH"] = requestWidth.ToString(CultureInfo.InvariantCulture);
            parameters["HEIGHT"] = requestHeight.ToString(CultureInfo.InvariantCulture);
            parameters["LAYERS"] = string.Join(",", Layers);
            parameters["STYLES"] = string.Join(",", Styles);
            parameters["FORMAT"] = Format;
            // The name of the crs key depends on the version: "CRS" for 1.3 and "SRS" otherwise.
            parameters[GetCrsKeyString()] = Crs;
            if (IsTransparent)
            {
                parameters["TRANSPARENT"] = "TRUE";
            }

            // User parameters are applied last, so they override any standard key, including BBOX
            // or FORMAT.
            foreach (KeyValuePair<string, string> parameter in Parameters)
            {
                parameters[parameter.Key] = parameter.Value;
            }

            var builder = new UriBuilder(Uri);
            // Trimming '&' before adding one keeps a query such as "?a=1&" from producing "&&".
            // Uri.Query keeps its leading '?', which is trimmed because UriBuilder adds it back.
            var query = Uri.Query.TrimStart('?').Trim('&');
            query = string.IsNullOrEmpty(query) ? query : query + "&";
            // Keys and values are joined without escaping, so values that contain '&' or '='
            // change the query.
            var appendQuery = string.Join("&", parameters.Select(kv => string.Format("{0}={1}", kv.Key, kv.Value)));
            builder.Query = query + appendQuery;
            return builder.Uri;
        }

        /// <summary>
        /// Gets a geo-bound of layer source.
        /// </summary>
        /// <returns>A geo-bound of layer source.</returns>
        protected override GeoBound GetBoundCore()
        {
            Uri capabilitiesUri = DownloadCapabilitiesCache();
            var capabilities = new WmsCapabilitiesInfo(capabilitiesUri);
            GeoBound bound = null;
            // If the root layer is requested, its bbox covers everything. Sub-layers are used only
            // when the root is not requested or has no bbox in Crs.
            if (Layers.Contains(capabilities.Capability.Layer.Name))
            {
                var layer = capabilities.Capability.Layer;
                bound = CreateGeoBoundFromBboxInfo(layer);
            }

            if (bound == null)
            {
                // Only direct children of the root are searched, with a case-sensitive name match.
                // Names that are not found, and layers with no bbox in Crs, are dropped.
                var layerBounds = Layers.Select(
                    l => capabilities.Capability.Layer.Layers.FirstOrDefault(subL => subL.Name.Equals(l)))
                    .Where(l => l != null)
                    .Select(l => CreateGeoBoundFromBboxInfo(l));
                bound = GeoBound.CreateToInclude(layerBounds);
            }

            return bound;
        }

        private Uri DownloadCapabilitiesCache()
        {
            var capabilitiesUri = GetCapabilitiesUri();
            var tempPath = Path.GetTempPath();
            // The file name is the Base64 form of the capabilities uri, so each service url has
            // its own cache file. The file never expires: it is reused until it is deleted.
            var cachePath = Path.Combine(tempPath, "NorvoTix", "Wms", "Capabilities", Convert.ToBase64String(Encoding.UTF8.GetBytes(capabilitiesUri.AbsoluteUri)) + ".xml");

            // This is double-checked: a cheap check without the lock, then a second check under
            // the write lock, so that only one thread downloads a missing file.
            if (!File.Exists(cachePath))
            {
                try
                {
                    _wmsCapabilitiesRwLock.EnterWriteLock();
                    if (!File.Exists(cachePath))
                    {
                        DownloadCapabilities(capabilitiesUri, cachePath);
                    }
                }
                finally
                {
                    _wmsCapabilitiesRwLock.ExitWriteLock();
                }
            }

            return new Uri(cachePath);
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private void DownloadCapabilities(Uri capabilitiesUri, string cachePath)
        {
            string dir = Path.GetDirectoryName(cachePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The download is written to a side file and moved to cachePath only when complete,
            // so a failed request leaves no file at cachePath and later calls try again.
            string partialPath = cachePath + ".part";
            using (FileStream fileStream = File.Create(partialPath))
            {
                var requestResult = GetStreamFormUri(capabilitiesUri);
                if (requestResult.Error != null)
                {
                    throw requestResult.Error;
                }

                Stream webStream = requestResult.Stream;
                WriteStream(webStream, fileStream);
            }

            File.Move(partialPath, cachePath);
        }

        private GeoBound CreateGeoBoundFromBboxInfo(WmsLayerInfo layer)
        {
            GeoBound bound = null;
            // The crs is compared by exact, case-sensitive text. The result is null when no bbox
            // matches.
            var bbox = layer.Bboxes.FirstOrDefault(b => b.Crs.Equals(Crs));
            if (bbox != null)
            {
                bound = new GeoBound(bbox.MinX, bbox.MinY, bbox.MaxX, bbox.MaxY);
            }

            return bound;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private string GetBoundString(GeoBound bound)
        {
            switch (GetAxisOrder())
            {
                case WmsAxisOrder.YX:
                    // In YX order each corner is written as "lat,lon". For example, the bound x
                    // 10..20 and y 40..50 becomes "40,10,50,20".
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bound.MinY, bound.MinX, bound.MaxY, bound.MaxX);
                default:
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bound.MinX, bound.MinY, bound.MaxX, bound.MaxY);
            }
        }

        private WmsAxisOrder GetAxisOrder()
        {
            // With AxisOrder left Unknown, the order is worked out from the current Crs and
            // Version on each call and is not stored; an XY or YX set by the user is returned.
            if (AxisOrder == WmsAxisOrder.Unknown)
            {
                int epsgCode;
                ValidationHelper.StringValuePropertyCanBeParsedTo(Crs, out epsgCode);
                // Under this rule, version 1.3 or later with an EPSG code from 4000 to 5000 uses
                // YX. For example, "EPSG:4326" with 1.3.0 gives YX, and with 1.1.1 gives XY.
                if (Version.Major >= 1 && Version.Minor >= 3 && epsgCode >= 4000 && epsgCode <= 5000)
                {
                    return WmsAxisOrder.YX;
                }
                else
                {
                    return WmsAxisOrder.XY;
                }
            }

            return AxisOrder;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        private string GetCrsKeyString()
        {
            // Only version 1.3.x uses "CRS". Every other version, higher or lower, gets "SRS".
            if (Version.Major == 1 && Version.Minor == 3)
            {
                return "CRS";
            }
            else
            {
                return "SRS";
            }
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The collections are loaded into the existing instances, which have no public
            // setters.
            StorageHelper.LoadCollectionFromXml(state, "Parameters", Parameters, s => StorageHelper.LoadPairFromXml(s));
            StorageHelper.LoadCollectionFromXml(state, "Layers", Layers, s => StorageHelper.LoadValueFromXml(s));
            StorageHelper.LoadCollectionFromXml(state, "Styles", Styles, s => StorageHelper.LoadValueFromXml(s));
            Uri = StorageHelper.LoadUriFromXml(state, "Uri");
            Crs = StorageHelper.LoadStringFromXml(state, "Crs");
            Format = StorageHelper.LoadStringFromXml(state, "Format");
            Version = StorageHelper.LoadVersionFromXml(state, "Version");
            IsTransparent = StorageHelper.LoadBoolFromXml(state, "IsTransparent");
            // AxisOrder is saved and loaded, so a stored YX or XY value is used directly and is
            // not worked out again.
            AxisOrder = StorageHelper.LoadEnumFromXml<WmsAxisOrder>(state, "AxisOrder");
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public override XElement SaveAsXml()
        {
            var state = base.SaveAsXml();
            StorageHelper.SaveCollectionAsXml(state, "Parameters", Parameters, k => StorageHelper.SavePairAsXml(k));
            StorageHelper.SaveCollectionAsXml(state, "Layers", Layers, l => StorageHelper.SaveValueAsXml(l));
            StorageHelper.SaveCollectionAsXml(state, "Styles", Styles, s => StorageHelper.SaveValueAsXml(s));
            StorageHelper.SaveUriAsXml(state, "Uri", Uri);
            StorageHelper.SaveStringAsXml(state, "Crs", Crs);
            StorageHelper.SaveStringAsXml(state, "Format", Format);
            StorageHelper.SaveVersionAsXml(state, "Version", Version);
            StorageHelper.SaveBoolAsXml(state, "IsTransparent", IsTransparent);
            StorageHelper.SaveEnumAsXml(state, "AxisOrder", AxisOrder);
            return state;
        }
    }
}
