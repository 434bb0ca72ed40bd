namespace NorvoTix.MapKit.Layers
{
    using System.Linq;
    using System;
    using System.IO;
    using Geometries;
    using System.Globalization;
    using Symbologies;
    using System.Collections.Generic;
    using System.Text;
    using Utilities;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml;
    using Shared;
    using System.Threading.Tasks;

    /// <summary>
    ///  Represents a type that uses some remote WMTS resource as its data sourde.
    /// </summary>
    public class WmtsSource : ServiceSource
    {
        private static readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        /// <summary>
        /// The standard dpi.
        /// </summary>
        private double standardDpi = 90.7142857142d;

        /// <summary>
        /// The capabilities xml.
        /// </summary>
        private XDocument capabilitiesXml;

        /// <summary>
        /// The image cache.
        /// </summary>
        private MemoryCache<GeoImage> imageCache;

        /// <summary>
        /// The is capabilities loaded flag.
        /// </summary>
        private bool isCapabilitiesLoaded;

        /// <summary>
        /// The uri.
        /// </summary>
        private Uri uri;

        /// <summary>
        /// Represents the layer collection currently published.
        /// </summary>
        private KeyedCollection<WmtsLayerInfo> layers;

        /// <summary>
        /// The format.
        /// </summary>
        private string format;

        /// <summary>
        /// The layer.
        /// </summary>
        private string layer;

        /// <summary>
        /// The style.
        /// </summary>
        private string style;

        /// <summary>
        /// The tile matrix set.
        /// </summary>
        private string tileMatrixSet;

        /// <summary>
        /// The encoding.
        /// </summary>
        private WmtsEncoding encoding;

        /// <summary>
        /// The axis order.
        /// </summary>
        private WmtsAxisOrder axisOrder;

        /// <summary>
        /// The tile matrix sets.
        /// </summary>
        private KeyedCollection<WmtsTileMatrixSetInfo> tileMatrixSets;

        /// <summary>
        /// The parameters.
        /// </summary>
        private Dictionary<string, string> parameters;

        /// <summary>
        /// The dimensions.
        /// </summary>
        private Dictionary<string, string> dimensions;

        /// <summary>
        /// Gets WMTS resource name space.
        /// </summary>
        private static class WmtsNS
        {
            public static XNamespace sm = "http://www.opengis.net/wmts/1.0";

            public static XNamespace xlink = "http://www.w3.org/1999/xlink";

            public static XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

            public static XNamespace ows = "http://www.opengis.net/ows/1.1";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmtsSource"/> class.
        /// </summary>
        public WmtsSource()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmtsSource"/> class.
        /// </summary>
        /// <param name="uri">
        /// Th uri of WMTS service.
        /// </param>
        public WmtsSource(Uri uri)
        {
            // A null Uri is accepted here; LoadCapabilities throws if it is still null when the
            // source is opened.
            this.Uri = uri;

            // Holds at most 64 tile images, keyed by column, row and zoom. CloseCore and a change
            // of Layer, Style or TileMatrixSet clear it.
            this.imageCache = new MemoryCache<GeoImage> { MaxCapacity = 64 };

            // All lookups by identifier or parameter name ignore case.
            this.Layers = new KeyedCollection<WmtsLayerInfo>(StringComparer.OrdinalIgnoreCase);
            this.Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.Dimensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.TileMatrixSets = new KeyedCollection<WmtsTileMatrixSetInfo>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or sets the Uri of map source.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.uri;
            }

            set
            {
                this.uri = value;
            }
        }

        /// <summary>
        /// Gets all available layers.
        /// </summary>
        public KeyedCollection<WmtsLayerInfo> Layers
        {
            get
            {
                return this.layers;
            }

            private set
            {
                this.layers = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the format of tile images.
        /// </summary>
        public string Format
        {
            get
            {
                return this.format;
            }

            set
            {
                this.format = value;
            }
        }

        /// <summary>
        /// Gets or sets the layers used to request map.
        /// </summary>
        public string Layer
        {
            get
            {
                return this.layer;
            }

            set
            {
                if (this.layer != value) this.imageCache?.Clear();
                this.layer = value;
            }
        }

        /// <summary>
        /// Gets or sets the style.
        /// </summary>
        public string Style
        {
            get
            {
                return this.style;
            }

            set
            {
                if (this.style != value) this.imageCache?.Clear();
                this.style = value;
            }
        }

        /// <summary>
        /// Gets or sets the tile matrix set.
        /// </summary>
        public string TileMatrixSet
        {
            get
            {
                return this.tileMatrixSet;
            }

            set
            {
                if (this.tileMatrixSet != value) this.imageCache?.Clear();
                this.tileMatrixSet = value;
            }
        }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        public WmtsEncoding Encoding
        {
            get
            {
                return this.encoding;
            }

            set
            {
                this.encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the axis order.
        /// </summary>
        public WmtsAxisOrder AxisOrder
        {
            get
            {
                return this.axisOrder;
            }
            set
            {
                this.axisOrder = value;
            }
        }

        /// <summary>
        /// Gets all available tile matrixes.
        /// </summary>
        public KeyedCollection<WmtsTileMatrixSetInfo> TileMatrixSets
        {
            get
            {
                return tileMatrixSets;
            }

            private set
            {
                tileMatrixSets = value;
            }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return this.parameters;
            }

            private set
            {
                this.parameters = value;
            }
        }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        public Dictionary<string, string> Dimensions
        {
            get
            {
                return this.dimensions;
            }

            private set
            {
                this.dimensions = value;
            }
        }

        /// <summary>
        /// Gets or sets the dots per inch of current WMTS source.
        /// </summary>
        public double DotsPerInch
        {
            get
            {
                return this.standardDpi;
            }

            set
            {
                this.standardDpi = value;
            }
        }

        /// <inheritdoc/>
        protected override void OpenCore()
        {
            base.OpenCore();

            // Capabilities load after the base opening, and every draw depends on them.
            this.LoadCapabilities();
        }

        /// <inheritdoc/>
        protected override void CloseCore()
        {
            base.CloseCore();

            if (this.imageCache != null)
            {
                this.imageCache.Clear();
            }
        }

        /// <summary>
        /// Gets the image to be drawn.
        /// </summary>
        /// <param name="drawingBound">
        /// The geo-bound of current map view.
        /// </param>
        /// <param name="imageWidth">
        /// The width of view bitmap.
        /// </param>
        /// <param name="imageHeight">
        /// The height of view bitmap.
        /// </param>
        /// <returns>
        /// A drawed image.
        /// </returns>
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // TileMatrixSet must name a set parsed from the capabilities. Before the source is
            // opened, the collection is empty and this check always throws.
            if (!this.TileMatrixSets.Contains(this.TileMatrixSet))
            {
                throw new NotSupportedException("TileMatrixSet cannot be found, please set a valid TileMatrixSet name.");
            }

            var tileMatrixSet = this.TileMatrixSets[this.TileMatrixSet];
            GeoUnit mapUnit = tileMatrixSet.Unit;

            double scale = GeoCommonHelper.GetScale(drawingBound, imageWidth, mapUnit);
            double scaleLevel = GeoCommonHelper.GetSnappedScale(scale, new ScaleLevels().GetScales());

            // Each parsed TileMatrix carries a single scale, so the first scale of each matrix
            // stands for the whole level. NaN entries are dropped before the nearest level is
            // picked.
            int drawingLevel = AdjustSnappedZoomLevelNumber(scaleLevel, tileMatrixSet.TileMatrixes.Select(m => m.Scales.FirstOrDefault()).Where(d => !double.IsNaN(d)));
            var drawingTileMatrix = tileMatrixSet.TileMatrixes[drawingLevel];

            // Zoom is set on every tile before the fetch loop because the image cache keys on
            // column, row and zoom. Without it, tiles of different levels would share cache
            // entries.
            TileMatrixResult cells = drawingTileMatrix.Query(drawingBound, drawingTileMatrix.Scales.First());

            // Assign the drawing level to each tile.
            cells.Tiles.ForEach(t => t.Zoom = drawingLevel);

            List<Tile> drawingTiles = this.GetTilesInRange(cells, drawingTileMatrix.Id);

            Parallel.ForEach(
                drawingTiles,
                drawingTile =>
                {
                    Uri requestingUri = this.GetRequestingUri(drawingTile, drawingLevel, this.Encoding);

                    // Interned strings give one shared lock object per distinct tile address, so
                    // parallel workers asking for the same tile take turns. The second worker then
                    // finds the image already cached instead of downloading it again. Workers for
                    // different tiles do not block each other.
                    lock (string.Intern(requestingUri.AbsoluteUri))
                    {
                        if (this.imageCache != null)
                        {
                            var tileImage = this.imageCache.Query(drawingTile.Column, drawingTile.Row, drawingTile.Zoom);
                            if (tileImage != null)
                            {
                                drawingTile.Image = tileImage;
                            }
                        }

                        if (drawingTile.Image == null)
                        {
                            var result = this.GetStreamFormUri(requestingUri);
                            if (result.Stream == null)
                            {
                                // This return leaves only the current tile. Its Image stays null,
                                // so the filter in the drawing loop skips it, and the tile is
                                // neither cached nor reported.
                                return;
                            }

                            drawingTile.Image = new GeoImage(result.Stream);

                            if (this.imageCache != null)
                            {
                                this.imageCache.Add(drawingTile.Column, drawingTile.Row, drawingTile.Zoom, drawingTile.Image);
                            }
                        }
                    }
                });

            // Calculate for drawing zoom and unit ratio.
            double unitToPixelRatio = scale * this.standardDpi / 96 / drawingTileMatrix.Scales.First();

            GeoImage mapImage = new GeoImage(imageWidth, imageHeight) { Bound = drawingBound };
            Renderer renderer = Renderer.Open(mapImage, mapUnit);
            try
            {
                foreach (var tile in drawingTiles.Where(t => t.Image != null))
                {
                    // The added 1.0 enlarges every tile by one pixel, so neighbouring tiles
                    // overlap slightly. The size is the same for every tile in this loop.
                    double drawingWidth = drawingTileMatrix.TileWidth / unitToPixelRatio + 1.0d;
                    double drawingHeight = drawingTileMatrix.TileHeight / unitToPixelRatio + 1.0d;

                    // Cached images may be drawn by other concurrent draws of this source, so
                    // drawing from one native image is serialized.
                    lock (tile.Image.NativeImage)
                    {
                        renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft), new GeoSize(drawingWidth, drawingHeight));
                    }
                }
            }
            finally
            {
                renderer.Close();
            }

            return mapImage;
        }

        /// <summary>
        /// Gets the geo-bound of current map source.
        /// </summary>
        /// <returns></returns>
        protected override GeoBound GetBoundCore()
        {
            // A null bound is returned when the layer is unknown or published no WGS84 box.
            var layer = this.Layers.Contains(this.Layer) ? this.Layers[this.Layer] : null;
            if (layer == null)
            {
                return null;
            }

            GeoBound boundInWgs84 = layer.BoundInWgs84;
            if (boundInWgs84 == null)
            {
                return null;
            }

            var tileMatrix = TileMatrixSets[this.TileMatrixSet];
            // For 4326 the WGS84 box is returned as is. Other systems are projected from WGS84
            // into the matrix set's SRID.
            if (tileMatrix.Srid == 4326)
            {
                return boundInWgs84;
            }
            else
            {
                Proj4Projection projector = new Proj4Projection(SpatialReferences.GetWgs84(), SpatialReference.ParseSrid(tileMatrix.Srid));
                return projector.ConvertToTarget(boundInWgs84);
            }
        }

        /// <summary>
        /// Gets the capabilities uri of WMTS service.
        /// </summary>
        /// <param name="encodingMode">
        /// The encoding mode.
        /// </param>
        /// <returns>
        /// An Uri representing the capabilities.
        /// </returns>
        public virtual Uri GetCapabilitiesUri(WmtsEncoding encodingMode)
        {
            string uri = string.Empty;

            switch (encodingMode)
            {
                case WmtsEncoding.RESTful:
                    // The trailing slash is trimmed first, so the service Uri may be given with or
                    // without it.
                    uri = this.Uri.AbsoluteUri.TrimEnd('/') + "/1.0.0/WMTSCapabilities.xml";
                    break;

                default:
                    // The KVP request is appended to the address, after any query it already has.
                    uri = this.Uri.AbsoluteUri + (string.IsNullOrEmpty(this.Uri.Query) ? "?" : "&") + "service=WMTS&request=GetCapabilities";
                    break;
            }

            return new Uri(uri);
        }

        /// <summary>
        /// Saves current layer as xml format.
        /// </summary>
        /// <returns></returns>
        public override XElement SaveAsXml()
        {
            // Of this class's settings, Uri, Encoding, Layer, Style, Format and TileMatrixSet are
            // written here. LoadFromXml reads the same names, so the keys must stay in step.
            var state = base.SaveAsXml();
            StorageHelper.AppendUri(state, "Uri", this.Uri);
            StorageHelper.AppendEnum(state, "Encoding", this.Encoding);
            StorageHelper.AppendText(state, "Layer", this.Layer);
            StorageHelper.AppendText(state, "Style", this.Style);
            StorageHelper.AppendText(state, "Format", this.Format);
            StorageHelper.AppendText(state, "TileMatrixSet", this.TileMatrixSet);

            return state;
        }

        /// <summary>
        /// Loads map source from xml.
        /// </summary>
        /// <param name="state"></param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            this.Uri = StorageHelper.ReadUri(state, "Uri");
            this.Encoding = StorageHelper.ReadEnum<WmtsEncoding>(state, "Encoding");
            this.Layer = StorageHelper.ReadText(state, "Layer");
            this.Style = StorageHelper.ReadText(state, "Style");
            this.Format = StorageHelper.ReadText(state, "Format");
            this.TileMatrixSet = StorageHelper.ReadText(state, "TileMatrixSet");
        }

        /// <summary>
        /// Gets requesting uri.
        /// </summary>
        /// <param name="drawingTile"></param>
        /// <param name="drawingLevel"></param>
        /// <param name="encodingMode"></param>
        /// <returns></returns>
        private Uri GetRequestingUri(Tile drawingTile, int drawingLevel, WmtsEncoding encodingMode)
        {
            switch (encodingMode)
            {
                case WmtsEncoding.RESTful:
                    return this.GetRequestUriForRESTful(drawingTile, drawingLevel);
                default:
                    return this.GetRequestingUriForKvp(drawingTile, drawingLevel);
            }
        }

        /// <summary>
        /// Gets request uri for restful.
        /// </summary>
        /// <param name="drawingTile"></param>
        /// <param name="drawingLevel"></param>
        /// <returns></returns>
        private Uri GetRequestUriForRESTful(Tile drawingTile, int drawingLevel)
        {
            var layer = this.Layers.Contains(this.Layer) ? this.Layers[this.Layer] : null;

            // Use resource url
            if (layer != null && layer.ResourceUrls.Count > 0)
            {
                string resourceUrl = layer.ResourceUrls.First().Template;

                Dictionary<string, string> pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                pairs["Style"] = this.Style;
                pairs["TileCol"] = drawingTile.Column.ToString(CultureInfo.InvariantCulture);
                pairs["TileRow"] = drawingTile.Row.ToString(CultureInfo.InvariantCulture);
                // The TileMatrix placeholder receives the identifier of the drawing matrix.
                pairs["TileMatrix"] = this.TileMatrixSets[this.TileMatrixSet].TileMatrixes[drawingLevel].Id;
                pairs["TileMatrixSet"] = this.TileMatrixSet;

                foreach (var dim in layer.Dimensions)
                {
                    string lowered = dim.Id.ToLowerInvariant();
                    // The Dimensions dictionary ignores case, so the lowered id still finds values
                    // set under any casing. When no value was set, the layer's default from the
                    // capabilities is used.
                    if (this.Dimensions.ContainsKey(lowered))
                    {
                        pairs[dim.Id] = this.Dimensions[lowered];
                    }
                    else
                    {
                        pairs[dim.Id] = dim.Default;
                    }
                }

                foreach (var pair in pairs)
                {
                    // Replace is case-sensitive, so a placeholder is filled only where the
                    // template spells it exactly as the key here, such as {TileCol}. Dimension
                    // placeholders are matched as declared in the capabilities.
                    resourceUrl = resourceUrl.Replace(string.Format("{{{0}}}", pair.Key), pair.Value);
                }

                return new Uri(resourceUrl);
            }

            // Use url pattern
            // resource/layer/style/tms/tilematrix/row/col.format
            var uriBuilder = new StringBuilder(this.Uri.AbsoluteUri.TrimEnd('/') + "/");
            uriBuilder.Append("1.0.0/");
            uriBuilder.Append(string.Format("{0}/", this.Layer));
            uriBuilder.Append(string.Format("{0}/", this.Style));
            uriBuilder.Append(string.Format("{0}/", this.TileMatrixSet));
            uriBuilder.Append(string.Format("{0}/", drawingLevel));
            uriBuilder.Append(string.Format("{0}/", drawingTile.Row.ToString(CultureInfo.InvariantCulture)));
            uriBuilder.Append(drawingTile.Column.ToString(CultureInfo.InvariantCulture));
            // For example, a Format of "image/png" yields ".png". A null Format throws here.
            uriBuilder.Append(string.Format(".{0}", this.Format.Split('/').LastOrDefault().ToLowerInvariant()));

            // Append additional query
            if (this.Parameters.Count > 0)
            {
                uriBuilder.Append("?");
                foreach (var pair in this.Parameters)
                {
                    uriBuilder.Append(string.Format("{0}={1}&", pair.Key, pair.Value));
                }
            }

            // Parameters are appended without escaping. Only the final separator is trimmed.
            return new Uri(uriBuilder.ToString().TrimEnd('&'));
        }

        /// <summary>
        /// Gets requesting uri for kvp.
        /// </summary>
        /// <param name="drawingTile"></param>
        /// <param name="drawingLevel"></param>
        /// <returns></returns>
        private Uri GetRequestingUriForKvp(Tile drawingTile, int drawingLevel)
        {
            // The uri format is:
            // http://foo.com/path?key1=value1&key2=value2...
            var uriBuilder = new UriBuilder(this.Uri.AbsoluteUri);

            // Define kinds of parameters.
            Dictionary<string, string> queryPair = new Dictionary<string, string>();
            // This dictionary compares keys case-sensitively. An extra parameter replaces a
            // built-in one only if it matches exactly in case, such as "layer"; "LAYER" would be
            // sent as a second key.
            queryPair["service"] = "WMTS";
            queryPair["request"] = "GetTile";
            queryPair["version"] = "1.0.0";
            queryPair["layer"] = this.Layer;
            queryPair["style"] = this.Style;
            queryPair["format"] = this.Format.ToLowerInvariant();
            queryPair["tilematrixset"] = this.TileMatrixSet;
            queryPair["tilematrix"] = this.TileMatrixSets[this.TileMatrixSet].TileMatrixes[drawingLevel].Id;
            queryPair["tilerow"] = drawingTile.Row.ToString(CultureInfo.InvariantCulture);
            queryPair["tilecol"] = drawingTile.Column.ToString(CultureInfo.InvariantCulture);

            // Add all extra parameters.
            foreach (var pair in this.Parameters)
            {
                queryPair[pair.Key] = pair.Value;
            }

            // Append all parameters.
            StringBuilder queryBuilder = new StringBuilder();
            foreach (var pair in queryPair)
            {
                queryBuilder.Append(string.Format("{0}={1}&", pair.Key, pair.Value));
            }

            // Assigning Query replaces any query string the service Uri already had.
            uriBuilder.Query = queryBuilder.ToString().TrimEnd('&');
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Gets all tiles within specifed range.
        /// </summary>
        /// <param name="cells">The collection of cells.</param>
        /// <param name="tileMatrixId">The id of tile matrix.</param>
        /// <returns></returns>
        private List<Tile> GetTilesInRange(TileMatrixResult cells, string tileMatrixId)
        {
            List<Tile> drawingTiles = new List<Tile>();

            var layer = this.Layers.Contains(this.Layer) ? this.Layers[this.Layer] : null;
            if (layer == null)
            {
                // An unknown or unset layer yields no tiles, so the resulting image stays empty.
                return drawingTiles;
            }

            if (layer.TileMatrixLimits.Count == 0)
            {
                // With no limits published, every tile returned by the matrix query is drawn.
                return new List<Tile>(cells.Tiles);
            }

            // Only limits from the layer's link to the drawing TileMatrixSet are searched, its name
            // matched without regard to case as in TileMatrixSets. The first entry whose
            // identifier equals the matrix Id exactly, including case, is used.
            var limit = layer.TileMatrixLimits.FirstOrDefault(l => string.Equals(l.TileMatrixSet, this.TileMatrixSet, StringComparison.OrdinalIgnoreCase) && l.Id.Equals(tileMatrixId));
            if (limit == null)
            {
                return new List<Tile>(cells.Tiles);
            }

            foreach (var cell in cells.Tiles)
            {
                // All four limits are inclusive.
                if (cell.Column >= limit.MinTileCol && cell.Column <= limit.MaxTileCol &&
                    cell.Row >= limit.MinTileRow && cell.Row <= limit.MaxTileRow)
                {
                    drawingTiles.Add(cell);
                }
            }

            return drawingTiles;
        }

        /// <summary>
        /// Opens capabilities.
        /// </summary>
        private void LoadCapabilities()
        {
            // The lock and the loaded flag ensure capabilities are fetched and parsed at most once
            // per instance, even when opened from several threads.
            lock (this)
            {
                if (this.isCapabilitiesLoaded)
                {
                    return;
                }

                if (this.Uri == null)
                {
                    throw new ArgumentNullException("WMTS server uri is null, please set the Uri property and try again.");
                }

                // Determine uri of capabilities.
                var uri = this.GetCapabilitiesUri(this.Encoding);

                // Determine the capabilities file path.
                string hashString = uri.AbsoluteUri.GetHashCode().ToString(CultureInfo.InvariantCulture);
                string capabilitiesPath = Path.Combine(Path.GetTempPath(), "NorvoTix", "Wmts", "Capabilities", hashString + ".xml");
                if (!File.Exists(capabilitiesPath))
                {
                    this.DownloadOnlineResource(uri, capabilitiesPath);
                }

                // DTDs are ignored and no resolver is set, so loading the document never fetches
                // further external resources.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var fileStream = File.OpenRead(capabilitiesPath))
                using (var reader = XmlReader.Create(fileStream, readerSettings))
                {
                    this.capabilitiesXml = XDocument.Load(reader);
                }

                // Parse capabilities.
                this.ParseCapabilities(capabilitiesXml);
                // The flag is set only after parsing completes. If any step above throws, the next
                // open tries again, reusing any capabilities file already on disk.
                this.isCapabilitiesLoaded = true;
            }
        }

        /// <summary>
        /// Parses xml doc.
        /// </summary>
        /// <param name="capabilitiesXml"></param>
        private void ParseCapabilities(XDocument capabilitiesXml)
        {
            // Root == Capabilities
            var contentsElement = capabilitiesXml.Root.Element(WmtsNS.sm + "Contents");

            // Parse tile matrix sets.
            this.ParseTileMatrixSets(contentsElement);

            // Parse layers.
            this.ParseLayers(contentsElement);
        }

        /// <summary>
        /// Parses tile matrix sets.
        /// </summary>
        /// <param name="contentsElement"></param>
        private void ParseTileMatrixSets(XElement contentsElement)
        {
            this.TileMatrixSets.Clear();

            foreach (XElement setElement in contentsElement.Elements(WmtsNS.sm + "TileMatrixSet"))
            {
                string setId = setElement.Element(WmtsNS.ows + "Identifier").Value;
                // When a set identifier repeats, the first set wins and later duplicates are
                // ignored.
                if (this.TileMatrixSets.Contains(setId))
                {
                    continue;
                }

                string crs = setElement.Element(WmtsNS.ows + "SupportedCRS").Value;
                // Only the text after the last colon is used. A CRS ending in "EPSG::3857" gives
                // 3857, and one ending in "CRS84" is mapped to 4326. Any other non-numeric ending
                // makes Convert.ToInt32 throw.
                int srid = ParseSrid(crs.Substring(crs.LastIndexOf(":") + 1));

                GeoUnit unit = GetUnitFromSrid(srid);
                WmtsTileMatrixSetInfo tileMatrixSet = new WmtsTileMatrixSetInfo(setId, srid, unit);
                this.TileMatrixSets.Add(tileMatrixSet);

                // Parse tile matrixes.
                foreach (var matrixElement in setElement.Elements(WmtsNS.sm + "TileMatrix"))
                {
                    string tileMarixId = matrixElement.Element(WmtsNS.ows + "Identifier").Value;
                    double scaleDenominator = Convert.ToDouble(matrixElement.Element(WmtsNS.sm + "ScaleDenominator").Value, CultureInfo.InvariantCulture);
                    int tileWidth = Convert.ToInt32(matrixElement.Element(WmtsNS.sm + "TileWidth").Value, CultureInfo.InvariantCulture);
                    int tileHeight = Convert.ToInt32(matrixElement.Element(WmtsNS.sm + "TileHeight").Value, CultureInfo.InvariantCulture);
                    long matrixWidth = Convert.ToInt64(matrixElement.Element(WmtsNS.sm + "MatrixWidth").Value, CultureInfo.InvariantCulture);
                    long matrixHeight = Convert.ToInt64(matrixElement.Element(WmtsNS.sm + "MatrixHeight").Value, CultureInfo.InvariantCulture);
                    string[] pointValues = matrixElement.Element(WmtsNS.sm + "TopLeftCorner").Value.Split(' ');

                    // Calculate.
                    double resolution = GeoConversion.ConvertToResolution(scaleDenominator, unit);
                    // Extent is tile size times tile count times ground resolution. For example,
                    // 256 pixels * 4 tiles * 10 units per pixel gives 10240 units.
                    double xLength = tileWidth * matrixWidth * resolution;
                    double yLength = tileHeight * matrixHeight * resolution;
                    double leftX = Convert.ToDouble(pointValues[0], CultureInfo.InvariantCulture);
                    double topY = Convert.ToDouble(pointValues[1], CultureInfo.InvariantCulture);

                    // AxisOrder is applied while capabilities are parsed. It must therefore be set
                    // before the source is opened; changing it later does not alter matrices
                    // already built.
                    if (this.AxisOrder == WmtsAxisOrder.YX)
                    {
                        // Swap XValues and YValues.
                        SwapValues(ref leftX, ref topY);
                    }
                    
                    // Construct TileMatrix with above parameters.
                    TileMatrix matrix = new TileMatrix(new GeoBound(leftX, topY - yLength, leftX + xLength, topY), unit, tileWidth, tileHeight, new double[] { scaleDenominator }) { DotsPerInch = this.standardDpi, Id = tileMarixId };
                    // Matrices keep document order. Level selection assumes this order runs from
                    // the largest scale to the smallest.
                    tileMatrixSet.TileMatrixes.Add(matrix);
                }
            }
        }

        /// <summary>
        /// Parses layer elements.
        /// </summary>
        /// <param name="contentsElement">
        /// The contents element.
        /// </param>
        private void ParseLayers(XElement contentsElement)
        {
            this.Layers.Clear();
            foreach (var layerElement in contentsElement.Elements(WmtsNS.sm + "Layer"))
            {
                WmtsLayerInfo layer = ParseLayer(layerElement);
                this.Layers.Add(layer);
            }
        }

        /// <summary>
        /// Parses layer element to layer info.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <returns>
        /// A layer info.
        /// </returns>
        private static WmtsLayerInfo ParseLayer(XElement layerElement)
        {
            WmtsLayerInfo layer = new WmtsLayerInfo();

            // Parse layer title.
            ParseLayerTitle(layerElement, layer);

            // Parse layer identifier.
            ParseLayerId(layerElement, layer);

            // Parse bound of current layer.
            ParseLayerBound(layerElement, layer);

            // Parse available styles.
            ParseLayerStyle(layerElement, layer);

            // Parse available formats (such as jpeg, png).
            ParseLayerFormats(layerElement, layer);

            // Parse available info formats.
            ParseLayerInfoFormats(layerElement, layer);

            // Parse available tile matrixes.
            ParseLayerTileMatrixes(layerElement, layer);

            // Parse dimensions.
            ParseLayerDimension(layerElement, layer);

            // Parse resource url (for RESTful only).
            ParseLayerResourceUrl(layerElement, layer);

            return layer;
        }

        /// <summary>
        /// Parses resource url element.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerResourceUrl(XElement layerElement, WmtsLayerInfo layer)
        {
            var urlElements = layerElement.Elements(WmtsNS.sm + "ResourceURL");
            if (urlElements == null)
            {
                return;
            }

            foreach (var urlElement in urlElements)
            {
                WmtsResourceUrlInfo url = new WmtsResourceUrlInfo();
                // All three attributes are required; a missing one throws a null reference.
                url.Format = urlElement.Attribute("format").Value;
                url.ResourceType = urlElement.Attribute("resourceType").Value;
                url.Template = urlElement.Attribute("template").Value;

                layer.ResourceUrls.Add(url);
            }
        }

        /// <summary>
        /// Parses dimension elements.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerDimension(XElement layerElement, WmtsLayerInfo layer)
        {
            var dimensionElements = layerElement.Elements(WmtsNS.sm + "Dimension");
            if (dimensionElements == null)
            {
                return;
            }

            foreach (var dimensionElement in dimensionElements)
            {
                WmtsDimensionInfo dimension = new WmtsDimensionInfo
                {
                    Id = dimensionElement.Element(WmtsNS.ows + "Identifier").Value,
                    Default = dimensionElement.Element(WmtsNS.sm + "Default").Value
                };

                // Values starts with the default. A default that also appears among the Value
                // elements is therefore listed twice.
                dimension.Values.Add(dimension.Default);
                var valueElements = dimensionElement.Elements(WmtsNS.sm + "Value");
                if (valueElements != null)
                {
                    foreach (var valueElement in valueElements)
                    {
                        dimension.Values.Add(valueElement.Value);
                    }

                    layer.Dimensions.Add(dimension);
                }
            }
        }

        /// <summary>
        /// Parses tilematrix elements.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerTileMatrixes(XElement layerElement, WmtsLayerInfo layer)
        {
            var matrixSetLinkElements = layerElement.Elements(WmtsNS.sm + "TileMatrixSetLink");
            if (matrixSetLinkElements == null)
            {
                return;
            }

            foreach (var matexElement in matrixSetLinkElements)
            {
                string matrixSetRef = matexElement.Element(WmtsNS.sm + "TileMatrixSet").Value;
                var limitsElement = matexElement.Element(WmtsNS.sm + "TileMatrixSetLimits");
                if (limitsElement != null)
                {
                    foreach (var limitElement in limitsElement.Elements(WmtsNS.sm + "TileMatrixLimits"))
                    {
                        string matrixRef = limitElement.Element(WmtsNS.sm + "TileMatrix").Value;
                        int minRow = int.Parse(limitElement.Element(WmtsNS.sm + "MinTileRow").Value, CultureInfo.InvariantCulture);
                        int maxRow = int.Parse(limitElement.Element(WmtsNS.sm + "MaxTileRow").Value, CultureInfo.InvariantCulture);
                        int minCol = int.Parse(limitElement.Element(WmtsNS.sm + "MinTileCol").Value, CultureInfo.InvariantCulture);
                        int maxCol = int.Parse(limitElement.Element(WmtsNS.sm + "MaxTileCol").Value, CultureInfo.InvariantCulture);

                        WmtsTileMatrixLimitsInfo limitsRef = new WmtsTileMatrixLimitsInfo(matrixRef, minRow, maxRow, minCol, maxCol) { TileMatrixSet = matrixSetRef };
                        layer.TileMatrixLimits.Add(limitsRef);
                    }
                }
            }
        }

        /// <summary>
        /// Parses info format elements.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerInfoFormats(XElement layerElement, WmtsLayerInfo layer)
        {
            var infoElements = layerElement.Elements(WmtsNS.sm + "InfoFormat");
            if (infoElements == null)
            {
                return;
            }

            foreach (var infoElement in infoElements)
            {
                layer.InfoFormats.Add(infoElement.Value);
            }
        }

        /// <summary>
        /// Parses format elements.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerFormats(XElement layerElement, WmtsLayerInfo layer)
        {
            var formatElements = layerElement.Elements(WmtsNS.sm + "Format");
            if (formatElements == null)
            {
                return;
            }

            foreach (var formatElement in formatElements)
            {
                layer.Formats.Add(formatElement.Value);
            }
        }

        /// <summary>
        ///  Parses style element.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerStyle(XElement layerElement, WmtsLayerInfo layer)
        {
            var styleElement = layerElement.Element(WmtsNS.sm + "Style");
            if (styleElement != null)
            {
                // Only the first Style element of a layer is recorded.
                layer.Style = styleElement.Element(WmtsNS.ows + "Identifier").Value;
            }
        }

        /// <summary>
        /// Parses bound element.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerBound(XElement layerElement, WmtsLayerInfo layer)
        {
            var boundElement = layerElement.Element(WmtsNS.ows + "WGS84BoundingBox");
            if (boundElement != null)
            {
                string[] lowerValues = boundElement.Element(WmtsNS.ows + "LowerCorner").Value.Split(' ');
                string[] upperValues = boundElement.Element(WmtsNS.ows + "UpperCorner").Value.Split(' ');

                // Get wkt (in general a polygon definition can be used here)
                StringBuilder wktBuilder = new StringBuilder("POLYGON((");
                // The corners form a closed ring starting and ending at the lower corner, with x
                // first. For example, lower "-10 20" and upper "30 40" give POLYGON((-10 20,30
                // 20,30 40,-10 40,-10 20)).
                wktBuilder.Append(string.Format("{0} {1},", lowerValues[0], lowerValues[1]));
                wktBuilder.Append(string.Format("{0} {1},", upperValues[0], lowerValues[1]));
                wktBuilder.Append(string.Format("{0} {1},", upperValues[0], upperValues[1]));
                wktBuilder.Append(string.Format("{0} {1},", lowerValues[0], upperValues[1]));
                wktBuilder.Append(string.Format("{0} {1}", lowerValues[0], lowerValues[1])); // Duplicate.
                wktBuilder.Append("))");

                layer.BoundInWgs84 = new GeoBound(wktBuilder.ToString());
            }
        }

        /// <summary>
        /// Parses title element.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerTitle(XElement layerElement, WmtsLayerInfo layer)
        {
            var titleElement = layerElement.Element(WmtsNS.ows + "Title");
            if (titleElement != null)
            {
                layer.Title = titleElement.Value;
            }
        }

        /// <summary>
        /// Parses identifier element.
        /// </summary>
        /// <param name="layerElement">
        /// The layer element.
        /// </param>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private static void ParseLayerId(XElement layerElement, WmtsLayerInfo layer)
        {
            var idElement = layerElement.Element(WmtsNS.ows + "Identifier");
            if (idElement != null)
            {
                layer.Id = idElement.Value;
            }
        }

        /// <summary>
        /// Downloads capabilities file.
        /// </summary>
        /// <param name="capabilitiesUri">
        /// The capabilities uri.
        /// </param>
        /// <param name="capabilitiesFilePath">
        /// The capabilities file path.
        /// </param>
        private void DownloadOnlineResource(Uri capabilitiesUri, string capabilitiesFilePath)
        {
            string folderName = Path.GetDirectoryName(capabilitiesFilePath);
            if (!Directory.Exists(folderName))
            {
                // CreateDirectory also creates every missing parent folder.
                Directory.CreateDirectory(folderName);
            }

            var getMapResult = this.GetStreamFormUri(capabilitiesUri);
            if (getMapResult.Error != null)
            {
                // A failed download is thrown before any file is created. This keeps a failed
                // fetch from leaving a file that later opens would reuse.
                throw getMapResult.Error;
            }

            // Download and save as a temp file for future's query.
            using (var networkStream = getMapResult.Stream)
            {
                // OpenWrite does not truncate an existing file. The caller invokes this method
                // only when the file is absent.
                using (var fileStream = File.OpenWrite(capabilitiesFilePath))
                {
                    WriteStream(networkStream, fileStream);
                }
            }
        }

        /// <summary>
        /// Parses srid from crs.
        /// </summary>
        /// <param name="crs">
        /// The crs used to parse.
        /// </param>
        /// <returns>
        /// Srid value.
        /// </returns>
        private static int ParseSrid(string crs)
        {
            if ("CRS84".Equals(crs, StringComparison.OrdinalIgnoreCase))
            {
                return 4326;
            }

            if ("WGS84G".Equals(crs, StringComparison.OrdinalIgnoreCase))
            {
                return 4326;
            }

            return Convert.ToInt32(crs);
        }

        /// <summary>
        /// Gets unit from srid.
        /// </summary>
        /// <param name="srid">
        /// The srid.
        /// </param>
        /// <returns>
        /// Unit used by specific srid.
        /// </returns>
        private static GeoUnit GetUnitFromSrid(int srid)
        {
            // Google mercator
            if (srid == 900913)
            {
                // 900913 is answered directly with meters without consulting SpatialReference.
                return GeoUnit.Meter;
            }

            var sourceCrs = SpatialReference.ParseSrid(srid);
            return sourceCrs.Unit;
        }

        /// <summary>
        /// Adjusts the snapped zoom level number.
        /// </summary>
        /// <param name="scale">
        /// The snapped scale.
        /// </param>
        /// <param name="scales">
        /// All snapped scales.
        /// </param>
        /// <returns>
        /// Zoom level index.
        /// </returns>
        private static int AdjustSnappedZoomLevelNumber(double scale, IEnumerable<double> scales)
        {
            int scaleLevel = 0;
            var scaleList = scales.ToList();

            for (int i = 0; i < scaleList.Count; i++)
            {
                // This loop expects the scales in descending order and keeps the last index whose
                // scale is still at least the target. For example, with 8000, 4000, 2000, 1000 and
                // a target of 2500, it stops with index 1.
                if (!(scale <= scaleList[i]))
                {
                    break;
                }

                scaleLevel = i;
            }

            if (scaleLevel != scaleList.Count - 1)
            {
                if (scale <= scaleList[scaleLevel])
                {
                    // This step rounds to the nearer neighbour. In the example, 2500 - 2000 = 500
                    // is less than 4000 - 2500 = 1500, so level 2 is chosen. The last index, and
                    // index 0 for a scale above the first one, are never moved by this step.
                    if (scale - scaleList[scaleLevel + 1] < scaleList[scaleLevel] - scale)
                    {
                        scaleLevel++;
                    }
                }
            }

            // With an empty scale list, this clamp yields -1, which the caller then uses as a
            // matrix index.
            if (scaleLevel >= scaleList.Count)
            {
                scaleLevel = scaleList.Count - 1;
            }
            else if (scaleLevel < 0)
            {
                scaleLevel = 0;
            }

            // Return the snapped zoom level index
            return scaleLevel;
        }

        /// <summary>
        /// Swaps two values.
        /// </summary>
        /// <param name="v1">
        /// The value 1.
        /// </param>
        /// <param name="v2">
        /// The value 2.
        /// </param>
        /// <typeparam name="T">
        /// Where value is defined.
        /// </typeparam>
        private static void SwapValues<T>(ref T v1, ref T v2)
        {
            T tempValue = v1;

            v1 = v2;
            v2 = tempValue;
        }
    }
}
