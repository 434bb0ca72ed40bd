/*
 * Fetches WMS map images by building a GetMap request address from the server address, layers,
 * styles, format, CRS and version, then wrapping the returned stream in a GeoImage for the
 * requested bound. The layer extent is read from a capabilities document. That document is
 * downloaded once into the temporary folder and reused for as long as the file exists.
 * GetAxisOrder decides the axis order both for the BBOX sent to the server and for the boxes read
 * back from capabilities, so requests and extents agree. Settings round-trip through SaveAsXml and
 * LoadFromXml under fixed element names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    public class WmsSource : ServiceSource
    {
        private static readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        /// <summary>
        /// Leaves Uri null; it has to be set before OpenCore, which rejects a null Uri.
        /// </summary>
        public WmsSource()
            : this(null)
        { }

        /// <summary>
        /// The defaults target WMS 1.3.0 with EPSG:4326 and transparent PNG. AxisOrder is not set
        /// here and keeps the enum's default value.
        /// </summary>
        public WmsSource(Uri uri)
        {
            Uri = uri;
            Crs = "EPSG:4326";
            Format = "image/png";
            IsTransparent = true;

            Version = new Version(1, 3, 0);

            Layers = new Collection<string>();
            Styles = new Collection<string>();
            Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public Uri Uri { get; set; }

        public string Crs { get; set; }

        public string Format { get; set; }

        public Version Version { get; set; }

        public bool IsTransparent { get; set; }

        /// <summary>
        /// Unknown lets GetAxisOrder derive the order from Crs and Version. XY or YX forces that
        /// order for both the BBOX and the capabilities bounds.
        /// </summary>
        public WmsAxisOrder AxisOrder { get; set; }

        public Collection<string> Layers { get; private set; }

        public Collection<string> Styles { get; private set; }

        /// <summary>
        /// Keys compare case-insensitively. In GetRequestUri these entries are applied last, so
        /// they can replace any built parameter.
        /// </summary>
        public Dictionary<string, string> Parameters { get; private set; }

        protected override void OpenCore()
        {
            // Opening fails here when Uri is null, before the base class opens anything.
            ValidationHelper.CheckParamIsNotNull(Uri, "Uri");
            base.OpenCore();
        }

        /// <summary>
        /// DownloadCapabilitiesIfNotExist uses the address returned here both to fetch the document
        /// and to name its cache file.
        /// </summary>
        public virtual Uri GetCapabilitiesUri()
        {
            return new Uri(WmsCapabilitiesInfo.GetCapabilitiesUri(Uri.AbsoluteUri));
        }

        /// <summary>
        /// When no stream comes back, the result is the placeholder image from TileServiceSource
        /// with the error attached and no Bound. A stream that was returned is disposed in the
        /// finally block after the GeoImage is built.
        /// </summary>
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            var requestUri = GetRequestUri(drawingBound, imageWidth, imageHeight);
            Stream stream = null;
            try
            {
                var result = GetStreamFormUri(requestUri);
                stream = result.Stream;
                if (stream != null)
                {
                    return new GeoImage(stream) { Bound = drawingBound };
                }
                else
                {
                    return new GeoImage(TileServiceSource.GetNoImageStream()) { Error = result.Error };
                }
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
        /// Example: a bound with MinX 10, MinY 50, MaxX 11, MaxY 51, at 256 by 256 pixels with the
        /// defaults, gives BBOX=50,10,51,11, WIDTH=256, HEIGHT=256, CRS=EPSG:4326 and
        /// TRANSPARENT=TRUE. The BBOX starts with latitude because EPSG:4326 under 1.3.0 gives YX.
        /// </summary>
        public virtual Uri GetRequestUri(GeoBound bound, int requestWidth, int requestHeight)
        {
            var parameterDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            parameterDict["REQUEST"] = "GETMAP";
            parameterDict["SERVICE"] = "WMS";
            parameterDict["VERSION"] = Version.ToString();
            parameterDict["BBOX"] = GetFormattedBounds(bound);
            parameterDict["WIDTH"] = requestWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
            parameterDict["HEIGHT"] = requestHeight.ToString(System.Globalization.CultureInfo.InvariantCulture);
            parameterDict["LAYERS"] = string.Join(",", Layers);
            parameterDict["STYLES"] = string.Join(",", Styles);
            parameterDict["FORMAT"] = Format;
            // The key is CRS for version 1.3 and SRS otherwise, so a 1.1.1 source sends
            // SRS=EPSG:4326.
            parameterDict[GetCrsKey()] = Crs;
            // When IsTransparent is false, no TRANSPARENT parameter is sent at all.
            if (IsTransparent)
            {
                parameterDict["TRANSPARENT"] = "TRUE";
            }

            // This runs after every built value, and both dictionaries ignore case. So
            // Parameters["format"] = "image/jpeg" replaces the FORMAT value.
            foreach (var kvp in Parameters)
            {
                parameterDict[kvp.Key] = kvp.Value;
            }

            var ub = new UriBuilder(Uri);
            // An existing query on the base address is kept and the request parameters are
            // appended. For example "?map=a" becomes "?map=a&REQUEST=GETMAP&...". The leading '?'
            // is trimmed, and UriBuilder adds it back.
            var urlWithoutQuery = Uri.Query.TrimStart('?').Trim('&');
            urlWithoutQuery = string.IsNullOrEmpty(urlWithoutQuery) ? urlWithoutQuery : urlWithoutQuery + "&";
            var queryString = string.Join("&", parameterDict.Select(kv => string.Format("{0}={1}", kv.Key, kv.Value)));
            ub.Query = urlWithoutQuery + queryString;
            return ub.Uri;
        }

        /// <summary>
        /// The root layer's box is used when the root's name is in Layers and it has a box for Crs.
        /// Otherwise the boxes of the root's direct children named in Layers are combined. Names
        /// match case-sensitively, and deeper layers are not searched.
        /// </summary>
        protected override GeoBound GetBoundCore()
        {
            var uri = DownloadCapabilitiesIfNotExist();
            var capabilities = new WmsCapabilitiesInfo(uri);
            GeoBound result = null;
            if (Layers.Contains(capabilities.Capability.Layer.Name))
            {
                var layerInfo = capabilities.Capability.Layer;
                result = GetBBoxInfoFromLayer(layerInfo);
            }

            if (result == null)
            {
                result = GeoBound.CreateToInclude(Layers.Select(l => capabilities.Capability.Layer.Layers.FirstOrDefault(subL => subL.Name.Equals(l))).Where(l => l != null).Select(l => GetBBoxInfoFromLayer(l)));
            }

            return result;
        }

        /// <summary>
        /// The cache file is named by the Base64 form of the capabilities address, so each address
        /// maps to one file. Once written, that file is reused in later runs.
        /// </summary>
        private Uri DownloadCapabilitiesIfNotExist()
        {
            var capabilitiesUri = GetCapabilitiesUri();

            var tempPath = Path.GetTempPath();
            var capabilitiesFilesPath = Path.Combine(tempPath, "NorvoTix", "Wms", "Capabilities", Convert.ToBase64String(Encoding.UTF8.GetBytes(capabilitiesUri.AbsoluteUri)) + ".xml");
            if (!File.Exists(capabilitiesFilesPath))
            {
                // string.Intern returns one shared instance per path, so callers with the same
                // path lock the same object. The second File.Exists check stops a thread that
                // waited on the lock from downloading again.
                lock (string.Intern(capabilitiesFilesPath))
                {
                    if (!File.Exists(capabilitiesFilesPath))
                    {
                        DownloadOnlineResource(capabilitiesUri, capabilitiesFilesPath);
                    }
                }
            }

            return new Uri(capabilitiesFilesPath);
        }

        /// <summary>
        /// Creates the cache folder when it is missing. A fetch error is thrown as is, before any
        /// file is created.
        /// </summary>
        private void DownloadOnlineResource(Uri capabilitiesUri, string capabilitiesFilePath)
        {
            var capabilitiesFileDirectory = Path.GetDirectoryName(capabilitiesFilePath);
            if (!Directory.Exists(capabilitiesFileDirectory))
            {
                Directory.CreateDirectory(capabilitiesFileDirectory);
            }

            var result = GetStreamFormUri(capabilitiesUri);
            if (result.Error != null)
            {
                throw result.Error;
            }

            // The document is written to a side file and moved into place only when complete, so
            // a caller that finds the file never reads a partly written one.
            var partialFilePath = capabilitiesFilePath + ".part";
            using (var fs = File.Create(partialFilePath))
            {
                WriteStream(result.Stream, fs);
            }

            File.Move(partialFilePath, capabilitiesFilePath);
        }

        private GeoBound GetBBoxInfoFromLayer(WmsLayerInfo layerInfo)
        {
            GeoBound result = null;
            // The Crs must match exactly, with case counted. A layer with no box for Crs yields
            // null.
            var bboxInfo = layerInfo.Bboxes.FirstOrDefault(b => b.Crs.Equals(Crs));
            if (bboxInfo != null)
            {
                // The box lists its axes in the same order as BBOX does, so with YX minx holds the
                // smallest latitude.
                result = GetAxisOrder() == WmsAxisOrder.YX
                    ? new GeoBound(bboxInfo.MinY, bboxInfo.MinX, bboxInfo.MaxY, bboxInfo.MaxX)
                    : new GeoBound(bboxInfo.MinX, bboxInfo.MinY, bboxInfo.MaxX, bboxInfo.MaxY);
            }

            return result;
        }

        /// <summary>
        /// Numbers are formatted with the invariant culture, so a decimal point is always '.',
        /// whatever the machine locale.
        /// </summary>
        private string GetFormattedBounds(GeoBound bound)
        {
            // With AxisOrder left Unknown, the axis order is worked out anew on each request from
            // the current Crs and Version and is not stored.
            var axisOrder = GetAxisOrder();
            if (axisOrder == WmsAxisOrder.YX)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bound.MinY, bound.MinX, bound.MaxY, bound.MaxX);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bound.MinX, bound.MinY, bound.MaxX, bound.MaxY);
            }
        }

        /// <summary>
        /// CheckCrsIsValid supplies the numeric code of Crs. For example, EPSG:4326 with version
        /// 1.3.0 gives YX, the same code with 1.1.1 gives XY, and EPSG:3857 gives XY because 3857
        /// is outside 4000 to 5000.
        /// </summary>
        private WmsAxisOrder GetAxisOrder()
        {
            if (AxisOrder == WmsAxisOrder.Unknown)
            {
                int srsId;
                ValidationHelper.CheckCrsIsValid(Crs, out srsId);
                if (Version.Major >= 1 && Version.Minor >= 3 && srsId >= 4000 && srsId <= 5000)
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

        private string GetCrsKey()
        {
            // Only a version whose major part is 1 and minor part is 3 uses the CRS key; every
            // other version uses SRS.
            if (Version.Major == 1 && Version.Minor == 3)
            {
                return "CRS";
            }

            return "SRS";
        }

        /// <summary>
        /// Layers, Styles and Parameters are read into the existing collection instances, because
        /// their setters are private.
        /// </summary>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            StorageHelper.ReadCollection(state, "Parameters", Parameters, StorageHelper.LoadStringKeyValuePair);
            StorageHelper.ReadCollection(state, "Layers", Layers, StorageHelper.LoadText);
            StorageHelper.ReadCollection(state, "Styles", Styles, StorageHelper.LoadText);
            Uri = StorageHelper.ReadUri(state, "Uri");
            Crs = StorageHelper.ReadText(state, "Crs");
            Format = StorageHelper.ReadText(state, "Format");
            Version = StorageHelper.ReadVersion(state, "Version");
            IsTransparent = StorageHelper.ReadBoolean(state, "IsTransparent");
            // AxisOrder is restored as saved: an XY or YX set by the user is used as is, and
            // Unknown is worked out again from Crs and Version on each request.
            AxisOrder = StorageHelper.ReadEnum<WmsAxisOrder>(state, "AxisOrder");
        }

        /// <summary>
        /// Writes the same element names that LoadFromXml reads, so a saved source can be restored.
        /// </summary>
        public override XElement SaveAsXml()
        {
            var root = base.SaveAsXml();
            StorageHelper.AppendEnumerable(root, "Parameters", Parameters, StorageHelper.SaveStringKeyValuePair);
            StorageHelper.AppendEnumerable(root, "Layers", Layers, StorageHelper.SaveText);
            StorageHelper.AppendEnumerable(root, "Styles", Styles, StorageHelper.SaveText);
            StorageHelper.AppendUri(root, "Uri", Uri);
            StorageHelper.AppendText(root, "Crs", Crs);
            StorageHelper.AppendText(root, "Format", Format);
            StorageHelper.AppendVersion(root, "Version", Version);
            StorageHelper.AppendBoolean(root, "IsTransparent", IsTransparent);
            StorageHelper.AppendEnum(root, "AxisOrder", AxisOrder);
            return root;
        }
    }
}
