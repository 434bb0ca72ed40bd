/*
 * Reads a WMTS capabilities document once per instance, keeps its tile matrix sets and layers, and
 * renders map images by fetching, caching and stitching tiles. Opening calls EnsureService. If no
 * temp file exists yet, it downloads the capabilities into one, then loads the file and fills
 * TileMatrixSets and Layers. GetImageToDraw, GetBoundCore, GetFinalTiles and the URL builders all
 * look up the selected Layer and TileMatrixSet in those collections, so they rely on an opened
 * source with those names set. For each draw, the scale is snapped and a matrix level is chosen.
 * Tiles are then queried, filtered by the layer's limits, fetched in parallel through an image
 * cache and drawn onto one new image. Encoding decides whether tile URLs come from a RESTful
 * template or a key-value query.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;


namespace NorvoTix.MapKit.Layers
{
    public class WmtsSource : ServiceSource
    {
        /// <summary>
        /// Static, so one lock is shared by every WmtsSource instance. GetImageToDraw holds its
        /// write lock across each tile's cache lookup, download and insert, so those steps run one
        /// tile at a time across all instances, even inside Parallel.ForEach.
        /// </summary>
        private static readonly ReaderWriterLockSlim _rwlocker = new ReaderWriterLockSlim();
        /// <summary>
        /// Copied into each TileMatrix when capabilities are parsed, and set against the fixed 96
        /// in GetImageToDraw's resolution. Changing DotsPerInch after opening changes only that
        /// resolution, not the matrices already built.
        /// </summary>
        private double _dpi = 90.7142857142;
        /// <summary>
        /// Set by EnsureService from the cached capabilities file and passed straight to
        /// ParseContents.
        /// </summary>
        private XDocument _doc;
        private MemoryCache<GeoImage> _cache;
        ///<summary>A value that indicates whether the source open successful.</summary>
        private bool _hasOpened;
        ///<summary>Gets or sets the WMTS server Uri. This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Uri _uri;
        ///<summary>Gets or sets the WMTS layer.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private KeyedCollection<WmtsLayerInfo> _layers;
        ///<summary>Gets or sets the WMTS image format.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _format;
        ///<summary>Gets or sets the WMTS layer.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _layer;
        ///<summary>Gets or sets the WMTS style.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _style;
        ///<summary>Gets or sets the WMTS tile matrix set.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _tileMatrixSet;
        ///<summary>Gets or sets the WMTS encoding.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WmtsEncoding _encoding;
        ///<summary>Gets or sets the WMTS axis order.This dependency property is required.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WmtsAxisOrder _axisOrder;
        ///<summary>Gets the tile matrix set collection.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private KeyedCollection<WmtsTileMatrixSetInfo> _tileMatrixSets;
        ///<summary>Represents the parameter dictionary that customed the request.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, string> _parameters;
        /// <summary>
        /// Dimension values chosen by the caller, keyed by dimension identifier without regard to
        /// case. In a RESTful template they take the place of the layer's declared Default for the
        /// same dimension.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, string> _dimensions;
        /// <summary>Initializes a new instance of the <see cref="WmtsSource"/> class.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WmtsSource() : this(null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="WmtsSource"/> class. with the specified WMTS service URL.</summary>
        /// <param name="uri">The specified WMTS URL.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WmtsSource(Uri uri)
        {
            // A null Uri is accepted here, as the parameterless constructor passes it.
            // EnsureService throws ArgumentNullException if Uri is still null when the source
            // opens.
            _uri = uri;
            // Tiles are cached by column, row and level only, so the cache is cleared when Layer,
            // Style or TileMatrixSet changes and when CloseCore runs.
            _cache = new MemoryCache<GeoImage>() { MaxCapacity = 64 };
            // Layers and TileMatrixSets are keyed without regard to case, so the Layer and
            // TileMatrixSet names match capability identifiers in any case. Both are cleared and
            // refilled by each parse.
            Layers = new KeyedCollection<WmtsLayerInfo>(StringComparer.OrdinalIgnoreCase);
            // Parameters are sent with every tile request built by GetKvpUri and by the
            // non-template RESTful path. They are not sent with the capabilities request.
            _parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _dimensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _tileMatrixSets = new KeyedCollection<WmtsTileMatrixSetInfo>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Base service address. The capabilities URL and both tile URL forms are built from its
        /// AbsoluteUri.
        /// </summary>
        public Uri Uri
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _uri;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _uri = value;
        }

        /// <summary>
        /// Filled by ParseLayers when the source opens. Before that it is empty, so any lookup by
        /// Layer finds nothing.
        /// </summary>
        public KeyedCollection<WmtsLayerInfo> Layers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _layers;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => _layers = value;
        }

        /// <summary>
        /// Lower-cased into the KVP format value. In the non-template RESTful path, only the text
        /// after its last '/' becomes the file extension, so image/png gives .png.
        /// </summary>
        public string Format
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _format;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _format = value;
        }

        public string Layer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _layer;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (_layer != value) _cache?.Clear(); _layer = value; }
        }

        public string Style
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _style;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (_style != value) _cache?.Clear(); _style = value; }
        }

        public string TileMatrixSet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tileMatrixSet;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (_tileMatrixSet != value) _cache?.Clear(); _tileMatrixSet = value; }
        }

        /// <summary>
        /// Picks both the capabilities URL form in EnsureService and the tile URL form in
        /// GetTileUri. Any value other than RESTful is treated as KVP.
        /// </summary>
        public WmtsEncoding Encoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _encoding;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _encoding = value;
        }

        /// <summary>
        /// Read only while tile matrix sets are parsed, where YX swaps the two TopLeftCorner
        /// numbers. Parsing happens once per instance, so setting it after the first open does not
        /// change the matrices.
        /// </summary>
        public WmtsAxisOrder AxisOrder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _axisOrder;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _axisOrder = value;
        }

        /// <summary>
        /// Filled by ParseTileMatrixSets on open. GetImageToDraw throws NotSupportedException when
        /// TileMatrixSet is not a key here.
        /// </summary>
        public KeyedCollection<WmtsTileMatrixSetInfo> TileMatrixSets
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _tileMatrixSets;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => _tileMatrixSets = value;
        }

        public Dictionary<string, string> Parameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _parameters;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => _parameters = value;
        }

        public Dictionary<string, string> Dimensions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _dimensions;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => _dimensions = value;
        }

        public double DotsPerInch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _dpi;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _dpi = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OpenCore()
        {
            // The base open runs first. EnsureService then reads capabilities only until one open
            // of this instance has parsed them.
            base.OpenCore();
            EnsureService();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CloseCore()
        {
            base.CloseCore();
            // _hasOpened stays set here, so a later open reuses the parsed TileMatrixSets and
            // Layers instead of reading capabilities again.
            _cache?.Clear();
        }

        /// <summary>Gets the image for according to the specified resolution and bounding box.</summary>
        /// <param name="drawingBound">The bounding box.</param>
        /// <param name="imageWidth">The error in wich image width.</param>
        /// <param name="imageHeight">The error in wich image height.</param>
        /// <returns>An image for according to the specified resolution and bounding box.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // The selected set must come from the parsed capabilities, so the source must already
            // be open with a matching TileMatrixSet name.
            if (!TileMatrixSets.Contains(TileMatrixSet))
                throw new NotSupportedException("TileMatrixSet cannot be found, please set a valid TileMatrixSet name.");

            var tileMatrixSet = TileMatrixSets[TileMatrixSet];
            var unit = tileMatrixSet.Unit;
            // The scale comes from the drawing bound, the image width and the set's unit. It is
            // then snapped to one of the ScaleLevels values before a matrix level is chosen.
            var scale = GeoCommonHelper.GetScale(drawingBound, imageWidth, unit);

            //处理当前分辨率
            var scales = new ScaleLevels().GetScales();
            var snappedScale = GeoCommonHelper.GetSnappedScale(scale, scales);

            // Takes the first scale of each matrix, skipping NaN, as the list for
            // GetDrawingMatrix. The index it returns is then used as a position in
            // tileMatrixSet.TileMatrixes.
            var tileMatrixes = tileMatrixSet.TileMatrixes.Select(m => m.Scales.FirstOrDefault()).Where(d => !double.IsNaN(d));
            var drawingLevel = GetDrawingMatrix(snappedScale, tileMatrixes);

            var drawingTileMatrix = tileMatrixSet.TileMatrixes[drawingLevel];
            //计算出绘制的瓦片
            var drawingTileCollection = drawingTileMatrix.Query(drawingBound, drawingTileMatrix.Scales.First());
            // The cache key is column, row and Zoom, so setting Zoom to the level index gives
            // tiles at different levels different cache entries even when their column and row
            // match.
            drawingTileCollection.Tiles.ForEach(t => t.Zoom = drawingLevel);

            // Tiles outside the layer's TileMatrixLimits for this matrix are dropped. When Layer
            // names no parsed layer the list is empty, and the method returns a blank image of the
            // requested size.
            var tiles = GetFinalTiles(drawingTileCollection, drawingTileMatrix.Id);
            //并行请求
            Parallel.ForEach(tiles, drawingTile =>
            {
                var tileUri = GetTileUri(drawingTile, drawingLevel, Encoding);

                //try/finally 防止对异常的混淆
                try
                {
                    // The finally block releases the lock on every path: after the early return
                    // when no stream comes back, and when GeoImage construction throws.
                    _rwlocker.EnterWriteLock();
                    if (_cache != null)
                    {
                        var imageTemp = _cache.Query(drawingTile.Column, drawingTile.Row, drawingTile.Zoom);
                        if (imageTemp != null)
                        {
                            drawingTile.Image = imageTemp;
                        }
                    }
                    if (drawingTile.Image == null)
                    {
                        var result = GetStreamFormUri(tileUri);
                        // A tile with no stream keeps a null Image and is skipped when drawing, so
                        // it leaves a gap in the result.
                        if (result.Stream == null)
                            return;
                        drawingTile.Image = new GeoImage(result.Stream);
                        // Later draws at the same level find this image in the cache and make no
                        // new request for the tile.
                        _cache?.Add(drawingTile.Column, drawingTile.Row, drawingTile.Zoom, drawingTile.Image);
                    }
                }
                finally
                {
                    _rwlocker.ExitWriteLock();
                }
            });

            //计算出实际的渲染分辨率
            var resolution = (scale * _dpi / 96.0) / tileMatrixSet.TileMatrixes[drawingLevel].Scales.First();

            // The output takes the requested pixel size and the drawing bound. Each tile is placed
            // at the upper-left corner of its own bound.
            var finalImage = new GeoImage(imageWidth, imageHeight);
            finalImage.Bound = drawingBound;
            var renderer = Renderer.Open(finalImage, unit);
            try
            {
                //绘制
                foreach (var tile in tiles.Where(t => t.Image != null))
                {
                    // Each tile is drawn one unit wider and taller than its size at this
                    // resolution.
                    var width = drawingTileMatrix.TileWidth / resolution + 1;
                    var height = drawingTileMatrix.TileHeight / resolution + 1;
                    // A cached GeoImage can be handed to several draws at once, so drawing locks
                    // its native image to keep them from using it together.
                    lock (tile.Image.NativeImage)
                    {
                        renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft), new GeoSize(width, height));
                    }
                }
            }
            finally
            {
                // The renderer is closed even when a draw throws. finalImage is returned only when
                // drawing completes.
                renderer.Close();
            }

            return finalImage;
        }

        /// <summary>Gets the bounding rectangle of known WMTS layer.Override this method to calculate the layer bounding rectangle.</summary>
        /// <returns>An instance of <see cref="GeoBound"/> indicating the bounding rectangle.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override GeoBound GetBoundCore()
        {
            // Returns null when Layer names no parsed layer or that layer had no WGS84BoundingBox.
            // Otherwise it returns the WGS84 box, projected into the set's SRID unless that SRID
            // is 4326.
            var targetLayerInfo = (Layers.Contains(Layer)) ? Layers[Layer] : null;
            if (targetLayerInfo == null) return null;
            var extent = targetLayerInfo.BoundInWgs84;
            if (extent == null) return null;
            var tileMatrixSet = TileMatrixSets[TileMatrixSet];
            if (tileMatrixSet.Srid == 4326) return extent;
            var projection = new Proj4Projection(SpatialReferences.GetWgs84(), SpatialReference.ParseSrid(tileMatrixSet.Srid));
            var result = projection.ConvertToTarget(extent);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Uri GetCapabilitiesUri(WmtsEncoding encodingMode)
        {
            string uriString = string.Empty;
            switch (encodingMode)
            {
                case WmtsEncoding.RESTful:
                    // For a base path ending in /wmts/, this gives
                    // /wmts/1.0.0/WMTSCapabilities.xml. The trailing slash is trimmed first so it
                    // is not doubled.
                    uriString = Uri.AbsoluteUri.TrimEnd('/') + "/1.0.0/WMTSCapabilities.xml";
                    break;
                case WmtsEncoding.Kvp:
                default:
                    // Appends to any existing query. A base with no query gets
                    // ?service=WMTS&request=GetCapabilities, while one ending in ?key=a gets
                    // &service=WMTS&request=GetCapabilities after it. The default branch catches
                    // every other encoding value.
                    uriString = Uri.AbsoluteUri + (string.IsNullOrEmpty(Uri.Query) ? "?" : "&") + "service=WMTS&request=GetCapabilities";
                    break;
            }

            return new Uri(uriString);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            // Uri, Encoding, Layer, Style, Format and TileMatrixSet are added to the base state;
            // AxisOrder, DotsPerInch, Parameters and Dimensions are neither saved nor restored.
            var element = base.SaveAsXml();
            element.SetUriValue("Uri", Uri);
            element.SetEnumValue("Encoding", Encoding);
            element.SetElementValue("Layer", Layer);
            element.SetElementValue("Style", Style);
            element.SetElementValue("Format", Format);
            element.SetElementValue("TileMatrixSet", TileMatrixSet);
            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // A missing Layer, Style, Format or TileMatrixSet element restores null, because
            // casting a null XElement to string yields null.
            Uri = state.GetUriValue("Uri");
            Encoding = state.GetEnumValue<WmtsEncoding>("Encoding");
            Layer = (string)state.Element("Layer");
            Style = (string)state.Element("Style");
            Format = (string)state.Element("Format");
            TileMatrixSet = (string)state.Element("TileMatrixSet");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Uri GetTileUri(Tile drawingTile, int level, WmtsEncoding encodingMode)
        {
            // Any encoding value other than RESTful and Kvp falls through to the KVP form below.
            switch (encodingMode)
            {
                case WmtsEncoding.RESTful:
                    return GetRestfulUri(drawingTile, level);
                case WmtsEncoding.Kvp:
                    return GetKvpUri(drawingTile, level);
            }
            return GetKvpUri(drawingTile, level);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Uri GetRestfulUri(Tile drawingTile, int level)
        {
            // The first ResourceURL of the selected layer is used, whatever its format or
            // resourceType. The URL is built from Uri in a fixed path order only when the layer is
            // unknown or declares no ResourceURL.
            var targetLayerInfo = (Layers.Contains(Layer)) ? Layers[Layer] : null;
            if (targetLayerInfo != null && targetLayerInfo.ResourceUrls.Count > 0)
            {
                //分析返回的url地址是否有专属格式
                var resourceUrl = targetLayerInfo.ResourceUrls.First().Template;
                var valueMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                valueMap["Style"] = Style;
                valueMap["TileCol"] = drawingTile.Column.ToString(CultureInfo.InvariantCulture);
                valueMap["TileRow"] = drawingTile.Row.ToString(CultureInfo.InvariantCulture);
                // The template receives the matrix Id of the drawing level.
                valueMap["TileMatrix"] = TileMatrixSets[TileMatrixSet].TileMatrixes[level].Id;
                valueMap["TileMatrixSet"] = TileMatrixSet;
                // Each dimension the layer declares gets a value: the caller's entry in Dimensions
                // if there is one, otherwise its declared Default. Names in Dimensions that the
                // layer does not declare are ignored.
                foreach (var item in targetLayerInfo.Dimensions)
                {
                    var name = item.Id;
                    if (!_dimensions.ContainsKey(name))
                        valueMap[name] = item.Default;
                    else
                        valueMap[name] = _dimensions[name];
                }
                // Example: a template ending in {TileMatrix}/{TileRow}/{TileCol}.png, with matrix
                // Id 5, row 10 and column 20, ends in 5/10/20.png after these replacements.
                foreach (var pair in valueMap)
                {
                    // string.Replace is case-sensitive, so placeholders must match the keys as
                    // written here, with dimension names as their identifiers. The braces keep
                    // {TileMatrix} from matching inside {TileMatrixSet}.
                    resourceUrl = resourceUrl.Replace($"{{{ pair.Key }}}", pair.Value);
                }
                return new Uri(resourceUrl);
            }
            else
            {
                // Builds base/1.0.0/Layer/Style/TileMatrixSet/level/row/column.extension. This
                // path uses the numeric level index rather than the matrix Id, and puts row before
                // column. With level 3, row 2, column 7 and Format image/png, it ends in
                // 3/2/7.png.
                var builder = new StringBuilder(Uri.AbsoluteUri.TrimEnd('/') + "/");
                builder.Append("1.0.0/");
                builder.Append($"{Layer}/");
                builder.Append($"{Style}/");
                builder.Append($"{TileMatrixSet}/");
                builder.Append($"{level}/");
                builder.Append($"{drawingTile.Row.ToString(CultureInfo.InvariantCulture)}/");
                builder.Append($"{drawingTile.Column.ToString(CultureInfo.InvariantCulture)}");
                builder.Append($".{Format.Split('/').LastOrDefault().ToLowerInvariant()}");
                // Parameters are appended as key=value pairs exactly as stored, and the trailing
                // '&' is trimmed afterwards. With no parameters, no '?' is added.
                if (_parameters.Count > 0)
                {
                    builder.Append("?");
                    foreach (var pair in _parameters)
                    {
                        builder.Append($"{pair.Key}={pair.Value}&");
                    }
                }
                return new Uri(builder.ToString().TrimEnd('&'));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Uri GetKvpUri(Tile drawingTile, int level)
        {
            // Setting builder.Query replaces any query already in Uri, so only the pairs built
            // here are sent.
            var builder = new UriBuilder(Uri.AbsoluteUri);
            // Uses the default case-sensitive comparer. A Parameters key replaces a built-in pair
            // only when spelled the same way, as layer does; LAYER would add a second pair.
            var valueMap = new Dictionary<String, String>();
            valueMap["service"] = "WMTS";
            valueMap["request"] = "GetTile";
            valueMap["version"] = "1.0.0";
            valueMap["layer"] = Layer;
            valueMap["style"] = Style;
            valueMap["format"] = Format.ToLowerInvariant();
            valueMap["tilematrixset"] = TileMatrixSet;
            // Sends the matrix Id of the drawing level, as the RESTful template path does.
            valueMap["tilematrix"] = TileMatrixSets[TileMatrixSet].TileMatrixes[level].Id;
            valueMap["tilerow"] = drawingTile.Row.ToString(CultureInfo.InvariantCulture);
            valueMap["tilecol"] = drawingTile.Column.ToString(CultureInfo.InvariantCulture);
            // Caller parameters are copied after the built-in pairs, so a key matching one of them
            // overrides its value.
            foreach (var pair in _parameters)
            {
                valueMap[pair.Key] = pair.Value;
            }
            var param = new StringBuilder();
            foreach (var pair in valueMap)
            {
                param.Append($"{pair.Key}={pair.Value}&");
            }
            builder.Query = param.ToString().TrimEnd('&');
            return builder.Uri;
        }

        /// <summary>Gets the final tile collection that doesn't contain invalid rows and cols to draw.</summary>
        /// <param name="tileMatrixResult">The tile matrix result that contains all tiles to user to draw.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<Tile> GetFinalTiles(TileMatrixResult tileMatrixResult, string tileMatrixId)
        {
            // An unknown Layer yields an empty list, so nothing is drawn. A layer that declares no
            // limits at all keeps every queried tile.
            var drawingTiles = new List<Tile>();
            var layerInfo = (Layers.Contains(Layer)) ? Layers[Layer] : null;
            if (layerInfo == null) return drawingTiles;
            if (layerInfo.TileMatrixLimits.Count == 0) return new List<Tile>(tileMatrixResult.Tiles);
            // Only limits of the drawing TileMatrixSet count, its name matched without regard to
            // case as in TileMatrixSets. When none carries exactly this matrix Id every tile is
            // kept; Equals here compares case-sensitively.
            var tileMatrixLimit = layerInfo.TileMatrixLimits.FirstOrDefault(l => string.Equals(l.TileMatrixSet, TileMatrixSet, StringComparison.OrdinalIgnoreCase) && l.Id.Equals(tileMatrixId));
            if (tileMatrixLimit == null) return new List<Tile>(tileMatrixResult.Tiles);

            // Both column and row bounds are inclusive. With columns 2 to 5 and rows 0 to 3, a
            // tile at column 5, row 3 is kept, and one at column 5, row 4 is dropped.
            foreach (var tile in tileMatrixResult.Tiles)
            {
                if (tile.Column >= tileMatrixLimit.MinTileCol && tile.Column <= tileMatrixLimit.MaxTileCol
                    && tile.Row >= tileMatrixLimit.MinTileRow && !(tile.Row > tileMatrixLimit.MaxTileRow))
                {
                    drawingTiles.Add(tile);
                }
            }

            return drawingTiles;
        }

        /// <summary>Parses the capabilities.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void EnsureService()
        {
            // Synchronized locks on this instance, so concurrent opens parse only once. _hasOpened
            // is set only after parsing succeeds, so a failed open lets the next open try again.
            if (_hasOpened) return;
            if (Uri == null)
                throw new ArgumentNullException("WMTS server uri is null, please set the Uri property and try again.");
            var capabilitiesUri = GetCapabilitiesUri(Encoding);
            //以url的hashcode作为文件名称
            var hash = capabilitiesUri.AbsoluteUri.GetHashCode().ToString(CultureInfo.InvariantCulture);
            var lastDirectory = Path.Combine(Path.GetTempPath(), "NorvoTix", "Wmts", "Capabilities");
            var temFileName = Path.Combine(lastDirectory, $"{hash}.xml");
            if (!File.Exists(temFileName))
            {
                // A download error is thrown from SaveToLocalFile before the file is created.
                SaveToLocalFile(capabilitiesUri, temFileName);
            }
            // With DtdProcessing.Ignore, a DTD in the document is skipped instead of making the
            // load throw, which the default Prohibit setting would do.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (var fileStream = File.OpenRead(temFileName))
            using (var reader = XmlReader.Create(fileStream, readerSettings))
            {
                _doc = XDocument.Load(reader);
            }
            // Fills TileMatrixSets before Layers. Drawing and URL building read both collections.
            ParseContents(_doc);
            _hasOpened = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseContents(XDocument document)
        {
            var root = document.Root;
            // Both parsers read only direct children of Contents in the WMTS 1.0 namespace.
            var contents = root.Element(WmtsNS.Wmtsns + "Contents");
            ParseTileMatrixSets(contents);
            ParseLayers(contents);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseTileMatrixSets(XElement contents)
        {
            // Clearing first means each parse replaces earlier content. When a set Identifier
            // repeats, the first occurrence is kept and the later one is skipped whole.
            TileMatrixSets.Clear();
            var tileMatrixSetNodes = contents.Elements(WmtsNS.Wmtsns + "TileMatrixSet");
            foreach (var tileMatrixSetNode in tileMatrixSetNodes)
            {
                var id = tileMatrixSetNode.Element(WmtsNS.Ows + "Identifier").Value;
                if (TileMatrixSets.Contains(id))
                    continue;
                var crsValue = tileMatrixSetNode.Element(WmtsNS.Ows + "SupportedCRS").Value;
                // Keeps the text after the last colon. A SupportedCRS of
                // urn:ogc:def:crs:EPSG::3857 gives 3857, and one ending in CRS84 gives CRS84,
                // which ParseSrid maps to 4326.
                crsValue = crsValue.Substring(crsValue.LastIndexOf(':') + 1);
                var srid = ParseSrid(crsValue);
                // The unit turns each ScaleDenominator into a resolution and becomes the unit of
                // every matrix in this set.
                var unit = GetUnit(srid);
                var tileMatrixSet = new WmtsTileMatrixSetInfo(id, srid, unit);
                TileMatrixSets.Add(tileMatrixSet);
                var matrixCollection = tileMatrixSetNode.Elements(WmtsNS.Wmtsns + "TileMatrix");
                foreach (var matrixNode in matrixCollection)
                {
                    var matrixId = matrixNode.Element(WmtsNS.Ows + "Identifier").Value;
                    var scale = Convert.ToDouble(matrixNode.Element(WmtsNS.Wmtsns + "ScaleDenominator").Value, CultureInfo.InvariantCulture);
                    var tileWidth = Convert.ToInt32(matrixNode.Element(WmtsNS.Wmtsns + "TileWidth").Value, CultureInfo.InvariantCulture);
                    var tileHeight = Convert.ToInt32(matrixNode.Element(WmtsNS.Wmtsns + "TileHeight").Value, CultureInfo.InvariantCulture);
                    var matrixWidth = Convert.ToInt64(matrixNode.Element(WmtsNS.Wmtsns + "MatrixWidth").Value, CultureInfo.InvariantCulture);
                    var matrixHeight = Convert.ToInt64(matrixNode.Element(WmtsNS.Wmtsns + "MatrixHeight").Value, CultureInfo.InvariantCulture);
                    var topLeft = matrixNode.Element(WmtsNS.Wmtsns + "TopLeftCorner").Value.Split(' ');
                    // The extent is tile size times matrix size times resolution, measured from
                    // the top-left corner. With 256-pixel tiles, a 4 by 4 matrix, resolution 10
                    // and corner (0, 10000), width and height are 10240, and the bound runs from
                    // (0, -240) to (10240, 10000).
                    var res = GeoConversion.ConvertToResolution(scale, unit);
                    var width = tileWidth * matrixWidth * res;
                    var height = tileHeight * matrixHeight * res;
                    var topLeftX = Convert.ToDouble(topLeft[0], CultureInfo.InvariantCulture);
                    var topLeftY = Convert.ToDouble(topLeft[1], CultureInfo.InvariantCulture);
                    // In YX order the corner text is read as y then x, so the two numbers are
                    // swapped before the bound is built.
                    if (AxisOrder == WmtsAxisOrder.YX)
                        Swap(ref topLeftX, ref topLeftY);
                    var bound = new GeoBound(topLeftX, topLeftY - height, topLeftX + width, topLeftY);
                    // Each TileMatrix gets one scale, its ScaleDenominator. GetImageToDraw reads
                    // it back through Scales.First().
                    var tileMatrix = new TileMatrix(bound, unit, tileWidth, tileHeight, new[] { scale });
                    tileMatrix.DotsPerInch = _dpi;
                    tileMatrix.Id = matrixId;
                    tileMatrixSet.TileMatrixes.Add(tileMatrix);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseLayers(XElement contents)
        {
            Layers.Clear();
            var layers = contents.Elements(WmtsNS.Wmtsns + "Layer");
            foreach (var layerNode in layers)
            {
                var wmtsLayerInfo = ParseLayerNode(layerNode);
                Layers.Add(wmtsLayerInfo);
            }
        }

        #region Parse Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WmtsLayerInfo ParseLayerNode(XElement layerNode)
        {
            // Builds one WmtsLayerInfo per Layer element. Title, Identifier, WGS84BoundingBox and
            // Style are skipped when absent, and each repeated element adds one entry to its list.
            var wmtsLayerInfo = new WmtsLayerInfo();
            ParseTitle(layerNode, wmtsLayerInfo);
            ParseIdentifier(layerNode, wmtsLayerInfo);
            ParseBoundInWgs84(layerNode, wmtsLayerInfo);
            ParseStyle(layerNode, wmtsLayerInfo);
            ParseFormat(layerNode, wmtsLayerInfo);
            ParseInfoFormat(layerNode, wmtsLayerInfo);
            ParseTileMatrixSetLink(layerNode, wmtsLayerInfo);
            ParseDimensions(layerNode, wmtsLayerInfo);
            ParseResourceUrl(layerNode, wmtsLayerInfo);
            return wmtsLayerInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseResourceUrl(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            // GetRestfulUri uses only the first entry added here.
            var resourceUrls = layerNode.Elements(WmtsNS.Wmtsns + "ResourceURL");
            if (resourceUrls == null) return;
            foreach (var resourceUrl in resourceUrls)
            {
                var resourceUrlInfo = new WmtsResourceUrlInfo();
                resourceUrlInfo.Format = resourceUrl.Attribute("format").Value;
                resourceUrlInfo.ResourceType = resourceUrl.Attribute("resourceType").Value;
                resourceUrlInfo.Template = resourceUrl.Attribute("template").Value;
                wmtsLayerInfo.ResourceUrls.Add(resourceUrlInfo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseDimensions(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var dimensions = layerNode.Elements(WmtsNS.Wmtsns + "Dimension");
            if (dimensions == null) return;
            foreach (var dimension in dimensions)
            {
                var dimensionInfo = new WmtsDimensionInfo()
                {
                    Id = dimension.Element(WmtsNS.Ows + "Identifier").Value,
                    Default = dimension.Element(WmtsNS.Wmtsns + "Default").Value,
                };
                // Default goes into Values ahead of the listed Value elements, so a default that
                // is also listed as a Value appears twice.
                dimensionInfo.Values.Add(dimensionInfo.Default);
                var valueNodes = dimension.Elements(WmtsNS.Wmtsns + "Value");
                if (valueNodes == null) continue;
                foreach (var valueNode in valueNodes)
                {
                    dimensionInfo.Values.Add(valueNode.Value);
                }
                wmtsLayerInfo.Dimensions.Add(dimensionInfo);

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseTileMatrixSetLink(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var tileMatrixSetLinks = layerNode.Elements(WmtsNS.Wmtsns + "TileMatrixSetLink");
            if (tileMatrixSetLinks == null) return;
            foreach (var tileMatrixSetLink in tileMatrixSetLinks)
            {
                var tileMatrixSet = tileMatrixSetLink.Element(WmtsNS.Wmtsns + "TileMatrixSet").Value;
                var limitsNode = tileMatrixSetLink.Element(WmtsNS.Wmtsns + "TileMatrixSetLimits");
                // A link without TileMatrixSetLimits adds no limits. GetFinalTiles then finds no
                // limit for that set and keeps every tile.
                if (limitsNode != null)
                {
                    foreach (var limitNode in limitsNode.Elements(WmtsNS.Wmtsns + "TileMatrixLimits"))
                    {
                        var tileMatrix = limitNode.Element(WmtsNS.Wmtsns + "TileMatrix").Value;
                        var minTileRow = int.Parse(limitNode.Element(WmtsNS.Wmtsns + "MinTileRow").Value, CultureInfo.InvariantCulture);
                        var maxTileRow = int.Parse(limitNode.Element(WmtsNS.Wmtsns + "MaxTileRow").Value, CultureInfo.InvariantCulture);
                        var minTileCol = int.Parse(limitNode.Element(WmtsNS.Wmtsns + "MinTileCol").Value, CultureInfo.InvariantCulture);
                        var maxTileCol = int.Parse(limitNode.Element(WmtsNS.Wmtsns + "MaxTileCol").Value, CultureInfo.InvariantCulture);
                        var limit = new WmtsTileMatrixLimitsInfo(tileMatrix, minTileRow, maxTileRow, minTileCol, maxTileCol) { TileMatrixSet = tileMatrixSet };
                        // Limits from every TileMatrixSetLink go into one list, each with the name
                        // of its set, so only the limits of the drawing set are used.
                        wmtsLayerInfo.TileMatrixLimits.Add(limit);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseInfoFormat(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var infoFormatNodes = layerNode.Elements(WmtsNS.Wmtsns + "InfoFormat");
            if (infoFormatNodes == null) return;
            foreach (var infoFormat in infoFormatNodes)
            {
                wmtsLayerInfo.InfoFormats.Add(infoFormat.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseFormat(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var formatNodes = layerNode.Elements(WmtsNS.Wmtsns + "Format");
            if (formatNodes == null) return;
            foreach (var formatNode in formatNodes)
            {
                wmtsLayerInfo.Formats.Add(formatNode.Value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseStyle(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            // Only the first Style element is read, so a layer listing several styles records just
            // the first Identifier.
            var styleNode = layerNode.Element(WmtsNS.Wmtsns + "Style");
            if (styleNode != null)
                wmtsLayerInfo.Style = styleNode.Element(WmtsNS.Ows + "Identifier").Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseBoundInWgs84(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var boundInWgs84Node = layerNode.Element(WmtsNS.Ows + "WGS84BoundingBox");
            if (boundInWgs84Node != null)
            {
                var lowerCorner = boundInWgs84Node.Element(WmtsNS.Ows + "LowerCorner").Value.Split(' ');
                var upperCorner = boundInWgs84Node.Element(WmtsNS.Ows + "UpperCorner").Value.Split(' ');
                // Builds a closed WKT polygon from the corner texts as given: lower-left,
                // lower-right, upper-right, upper-left, then back to the start. Corners of -180
                // -90 and 180 90 give POLYGON((-180 -90,180 -90,180 90,-180 90,-180 -90)).
                var builder = new StringBuilder("POLYGON((");
                builder.Append($"{lowerCorner[0]} {lowerCorner[1]},");
                builder.Append($"{upperCorner[0]} {lowerCorner[1]},");
                builder.Append($"{upperCorner[0]} {upperCorner[1]},");
                builder.Append($"{lowerCorner[0]} {upperCorner[1]},");
                builder.Append($"{lowerCorner[0]} {lowerCorner[1]}");
                builder.Append("))");
                wmtsLayerInfo.BoundInWgs84 = new GeoBound(builder.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseTitle(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var titleNode = layerNode.Element(WmtsNS.Ows + "Title");
            if (titleNode != null) wmtsLayerInfo.Title = titleNode.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ParseIdentifier(XElement layerNode, WmtsLayerInfo wmtsLayerInfo)
        {
            var identifierNode = layerNode.Element(WmtsNS.Ows + "Identifier");
            if (identifierNode != null) wmtsLayerInfo.Id = identifierNode.Value;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveToLocalFile(Uri uri, string fileName)
        {
            // Creates the temp folder when needed. The response stream is disposed after
            // WriteStream copies it into the file.
            var path = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var state = GetStreamFormUri(uri);
            if (state.Error != null) throw state.Error;
            using (var stream = state.Stream)
            {
                using (var fs = File.OpenWrite(fileName))
                {
                    WriteStream(stream, fs);
                }
            }
        }

        /// <summary>Parses the specified SRS name that in form of 'EPSG::XXXX' into an integer.</summary>
        /// <param name="name">The specified SRS name that in form of 'EPSG::XXXX'.</param>
        /// <returns>An integer that indicates the spatial reference id(SRID).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ParseSrid(string name)
        {
            // CRS84 and WGS84G both map to 4326. Any other text must be a whole number, which
            // Convert.ToInt32 parses with the current culture and rejects with FormatException
            // otherwise.
            if ("CRS84".Equals(name, StringComparison.OrdinalIgnoreCase)) return 4326;
            if ("WGS84G".Equals(name, StringComparison.OrdinalIgnoreCase)) return 4326;
            return Convert.ToInt32(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoUnit GetUnit(int srid)
        {
            // 900913 gets Meter directly, without going through SpatialReference.ParseSrid.
            if (srid == 900913)
                return GeoUnit.Meter;
            var spatialReference = SpatialReference.ParseSrid(srid);
            return spatialReference.Unit;
        }

        /// <summary>Gets the drawing matrix equal or greater than the current scale.</summary>
        /// <param name="currentScale">The current scale.</param>
        /// <param name="scales">The specified scale collection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetDrawingMatrix(double currentScale, IEnumerable<double> scales)
        {
            // The loop expects scales in descending order. It keeps the last index whose scale is
            // at least currentScale and stops at the first smaller one. With scales 1000, 500,
            // 250, 125 and currentScale 300, it stops at index 1; since 300 - 250 = 50 is less
            // than 500 - 300 = 200, the nearer-neighbour step moves it to 2.
            var index = 0;
            var values = scales.ToList();
            for (var i = 0; i < values.Count; i++)
            {
                if (currentScale <= values[i])
                {
                    index = i;
                }
                else
                {
                    break;
                }
            }

            // The nearer-neighbour step is skipped at the first and last index. In the list above,
            // a scale of 900 or 2000 stays at index 0, and one below 125 ends at the last index.
            if (index != values.Count - 1 && index != 0)
            {
                //当含有特定值的时候,如primap.png中当比例尺为7533387时,7022759最接近,而index=6不等于5的环境下（最后一个）,将会选择7743824
                if (currentScale - values[index + 1] < values[index] - currentScale)
                {
                    index++;
                }
            }

            //处理当前分辨率值特别大的情况
            if (index >= values.Count) index = values.Count - 1;
            else if (index < 0) index = 0;
            return index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Swap<T>(ref T obj1, ref T obj2)
        {
            var tempObj = obj1;
            obj1 = obj2;
            obj2 = tempObj;
        }

        /// <summary>Represents a wrapper class for the OGC Web Map Tile Service(<c>WMTS</c>) namespaces.</summary>
        private static class WmtsNS
        {
            /// <summary>
            /// Identifier, Title, SupportedCRS and the WGS84BoundingBox corners are read in the OWS
            /// 1.1 namespace. Every other capability element is read in the WMTS 1.0 namespace.
            /// </summary>
            public static XNamespace Wmtsns = "http://www.opengis.net/wmts/1.0";
            public static XNamespace Xlink = "http://www.w3.org/1999/xlink";
            public static XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            public static XNamespace Ows = "http://www.opengis.net/ows/1.1";
        }
    }
}
