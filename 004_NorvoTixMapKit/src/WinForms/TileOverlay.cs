/*
 * Draws a map layer either as one screen-sized bitmap or as a grid of fixed-size tiles, with the
 * pixels of each tile supplied by the subclass through DrawTileCore. In multi-tile mode DrawCore
 * holds a lock on _loadingTiles while it asks a TileMatrix which tiles cover the view. It cancels
 * loads that are no longer needed, reuses cached TileHosts, and starts a background task for each
 * missing tile. Until that task finishes, the tile shows a ghost bitmap scaled up from a cached
 * coarser level. A finished task swaps in its bitmap, requests a refresh, caches the host unless
 * the renderer reported an error, and removes itself from _loadingTiles. OnPaint snaps
 * neighbouring tile rectangles together before drawing them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// Represents a base class of all tile overlay layers.
    /// </summary>
    public abstract class TileOverlay : Overlay
    {
        #region Private Fields

        /// <summary>
        /// Turned into a lowest zoom index in DrawTile; the large default clamps that index to 0,
        /// so ghost images may come from any coarser level.
        /// </summary>
        private uint _ghostLevelCount = int.MaxValue;
        /// <summary>
        /// Hosts painted by OnPaint; DrawTile and DrawBitmap rebuild this list on every draw.
        /// </summary>
        private readonly List<TileHost> _tiles = new List<TileHost>();
        /// <summary>
        /// Finished tile hosts, keyed by column, row and zoom.
        /// </summary>
        private readonly MemoryCache<TileHost> _cache = new MemoryCache<TileHost>();
        /// <summary>
        /// Tiles whose background load is still running, each mapped to the host shown meanwhile;
        /// worker tasks also modify it, so every access takes a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Tile, TileHost> _loadingTiles = new Dictionary<Tile, TileHost>();

        private TileMode _tileMode;
        private readonly int _tileSize;
        #endregion //Private Fields

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TileOverlay" /> class.
        /// </summary>
        protected TileOverlay()
        {
            // Used as both tile width and height in the tile matrix, and as the base size when
            // scaling ghost images.
            _tileSize = 256;
        }

        #endregion //Protected Constructors

        #region Public Properties

        /// <summary>
        /// Gets a list of tiles created by this overlay.
        /// </summary>
        /// <value>
        /// A list of tiles created by this overlay.
        /// </value>
        public List<TileHost> Tiles
        {
            get { return _tiles; }
        }

        /// <summary>
        /// Gets or sets how the overlay refresh itself after the map has beed changed, such as panning, zooming etc.
        /// </summary>
        /// <value>
        /// One of the <see cref="TileMode" /> enumeration values that indicates how the overlay refresh itself after the map has beed changed. The default value is <see cref="TileMode.MultiTile" />.
        /// </value>
        public TileMode TileMode
        {
            get { return _tileMode; }
            set { _tileMode = value; }
        }

        /// <summary>
        /// Gets the pixel size of this tile.
        /// </summary>
        /// <value>
        /// The size of the tile, in pixel.
        /// </value>
        public int TileSize
        {
            get { return _tileSize; }
        }

        /// <summary>
        /// Gets or sets the number of preview images by zooming.
        /// </summary>
        /// <value>
        /// The number of preview images by zooming. The default value is <see cref="int.MaxValue" />, which means each time when user zooming,new image will draw to fill the empty background until it compeletes.
        /// </value>
        public uint GhostLevelCount
        {
            get { return _ghostLevelCount; }
            set { _ghostLevelCount = value; }
        }

        #endregion //Public Properties

        #region Protected Methods

        /// <summary>
        /// Core logic of drawing a tile.
        /// </summary>
        /// <param name="renderer">Renderer used to render this tile.</param>
        /// <param name="spatialReference"> Indicates the spatial reference of the tile.</param>
        /// <param name="cancellationTokenSource">Cancellation token used to stop the asynchronous task.</param>
        protected abstract void DrawTileCore(Renderer renderer, SpatialReference spatialReference, CancellationTokenSource cancellationTokenSource);
        #endregion //Protected Methods

        #region Internal Methods

        protected override void DrawCore(MapInfo mapInfo)
        {
            // Returns only when both dimensions are zero.
            if (mapInfo.ScreenWidth == 0 && mapInfo.ScreenHeight == 0)
            {
                return;
            }

            // Any TileMode value other than the two below draws nothing.
            switch (TileMode)
            {
                case TileMode.SingleTile:
                    DrawBitmap(mapInfo);
                    return;
                case TileMode.MultiTile:
                    // The tile tasks remove their finished tiles from _loadingTiles on worker threads.
                    lock (_loadingTiles)
                    {
                        DrawTile(mapInfo);
                    }
                    return;
            }
        }

        /// <summary>
        /// Drops all tiles, pending loads and cached hosts, so the next draw renders everything
        /// again.
        /// </summary>
        protected internal override void Invalidate(MapInfo mapInfo)
        {
            ClearAll();
        }

        public override XElement SaveAsXml()
        {
            var xElement = base.SaveAsXml();
            // Only TileMode is added to the base state; LoadFromXml reads it back under the same
            // name.
            xElement.AppendEnum("TileMode", TileMode);
            return xElement;
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            TileMode = state.ReadEnum<TileMode>("TileMode");
        }
        #endregion //Internal Methods

        #region Protected Methods

        protected internal override void OnPaint(Graphics graphics, MapInfo mapInfo)
        {
            base.OnPaint(graphics, mapInfo);

            //Arrange the position and size of each tile in order to fix the blank problem.
            //Because when drawing tile graphics with an angle, the edges of the adjacent tiles may not exactly align.
            Dictionary<TileHost, Rectangle> tileRectangles = new Dictionary<TileHost, Rectangle>();
            // Rectangles are computed once, and the loop then moves edges that lie within one
            // pixel of a neighbour's edge.
            _tiles.ForEach(t => tileRectangles.Add(t, t.GetDrawingRectangle(mapInfo)));
            for (int i = 0; i < _tiles.Count; i++)
            {
                var tile = _tiles[i];
                Rectangle tileRect = tileRectangles[tile];
                foreach (KeyValuePair<TileHost, Rectangle> item in tileRectangles)
                {
                    if (!ReferenceEquals(item.Key, tile))
                    {
                        Rectangle rect = item.Value;
                        // Example: Left 101 and a neighbour's Right 100 give distance 1, so X
                        // becomes 100 and Width grows by 1; the right edge stays where it was. An
                        // overlap of one pixel (distance -1) is handled the same way.
                        var distance = tileRect.Left - rect.Right;
                        if (distance > -2 && distance < 2)
                        {
                            tileRect.X = rect.Right;
                            tileRect.Width += distance;
                        }

                        distance = tileRect.Top - rect.Bottom;
                        if (distance > -2 && distance < 2)
                        {
                            tileRect.Y = rect.Bottom;
                            tileRect.Height += distance;
                        }
                    }
                }

                // Stored back at once, so tiles later in the list compare against this tile's
                // adjusted rectangle.
                tileRectangles[tile] = tileRect;
            }

            _tiles.ForEach(t => t.Draw(graphics, mapInfo, tileRectangles[t]));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                ClearAll();
            }
        }

        #endregion //Protected Methods

        #region Private Methods

        private void DrawTile(MapInfo mapInfo)
        {
            MapInfo currentMapInfo = mapInfo;

            TileMatrix mat = new TileMatrix(currentMapInfo.MaxBound, currentMapInfo.MapUnit, TileSize, TileSize, currentMapInfo.Scales);
            // The axis-aligned box around the rotated view; tiles outside it are skipped below
            // even if the matrix returned them.
            var displayBound = currentMapInfo.CurrentBound.GetRotation(currentMapInfo.Rotation).GetBound();

            TileMatrixResult result = mat.Query(currentMapInfo.DrawingBound, currentMapInfo.CurrentScale);

            //rmove all useless tiles
            foreach (var activeTileItem in _loadingTiles.ToList())
            {
                if (result.Tiles.All(t => !t.Equals(activeTileItem.Key)))
                {
                    if (activeTileItem.Value != null)
                    {
                        activeTileItem.Value.Cancel();
                    }

                    if (activeTileItem.Key != null)
                    {
                        _loadingTiles.Remove(activeTileItem.Key);
                    }
                }
            }

            // Example: scale level 10 with GhostLevelCount 3 gives 7, so ghost images are searched
            // from the tile's zoom minus 1 down to level 7.
            int ghostIndex = currentMapInfo.ScaleLevelIndex - (int)_ghostLevelCount;
            if (ghostIndex < 0)
            {
                ghostIndex = 0;
            }

            // Not disposed here, because the hosts remain held by the cache or by _loadingTiles.
            Tiles.Clear();

            foreach (Tile item in result.Tiles)
            {
                if (displayBound.Intersects(item.Bound))
                {
                    TileHost tempTileHost = _cache.Query(item.Column, item.Row, item.Zoom);
                    if (tempTileHost != null)
                    {
                        Tiles.Add(tempTileHost);
                    }
                    else
                    {
                        // Matches keys with Equals, the same test the query result uses.
                        bool hasTask = _loadingTiles.Keys.Any(k => k.Equals(item));
                        if (!hasTask)
                        {
                            var tokenSource = new CancellationTokenSource();

                            //load ghost image
                            Bitmap tempGhostBmp = LoadGhostImage(mapInfo, ghostIndex, item);

                            // This same host later receives the rendered bitmap, so the entry
                            // added to Tiles updates in place when the task completes.
                            TileHost ghostTileItem = new TileHost(tempGhostBmp, item.Bound.UpperLeft, item.Scale, 0, tokenSource);
                            _loadingTiles[item] = ghostTileItem;

                            // The token is also passed to StartNew, so a load cancelled before it
                            // starts never runs.
                            Task.Factory.StartNew(() =>
                            {
                                bool hasError = false;
                                Bitmap bmp = new Bitmap(item.Width, item.Height);
                                using (Renderer renderer = Renderer.Open(bmp, item.Bound, currentMapInfo.MapUnit))
                                {
                                    DrawTileCore(renderer, currentMapInfo.SpatialReference, tokenSource);

                                    hasError = renderer.Error != null;
                                }

                                // A cancelled load throws its bitmap away; whoever cancelled it
                                // has already removed its entry from _loadingTiles.
                                if (tokenSource.IsCancellationRequested)
                                {
                                    bmp.Dispose();
                                    return;
                                }

                                ghostTileItem.Bitmap = bmp;

                                // The rendered bitmap is assigned before the refresh is requested,
                                // and the ghost bitmap is disposed after the request.
                                RequestRefreshAction?.Invoke();

                                tempGhostBmp?.Dispose();

                                // A tile whose renderer reported an error is shown but not cached,
                                // so a later draw loads it again.
                                if (!hasError)
                                {
                                    _cache.Add(item.Column, item.Row, item.Zoom, ghostTileItem);
                                }

                                // Taken because DrawCore walks _loadingTiles under the same lock.
                                lock (_loadingTiles)
                                {
                                    _loadingTiles.Remove(item);
                                }
                            }, tokenSource.Token);

                            Tiles.Add(_loadingTiles[item]);
                        }
                        else
                        {
                            // A load already in progress is reused, with its current ghost or
                            // finished bitmap.
                            Tiles.Add(_loadingTiles[_loadingTiles.Keys.First(key => key.Equals(item))]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks coarser levels from tile.Zoom - 1 down to minIndex and takes the first cached host
        /// that covers the tile's centroid. That host is drawn enlarged into a new bitmap over the
        /// tile's bound. Returns null when no level has a cached bitmap.
        /// </summary>
        private Bitmap LoadGhostImage(MapInfo mapInfo, int minIndex, Tile tile)
        {
            Bitmap tempGhostBmp = null;

            for (int i = tile.Zoom - 1; i >= minIndex; i--)
            {
                TileHost th = QueryTile(i, tile.Bound.GetCentroid(), mapInfo);

                if (th != null && th.Bitmap != null)
                {
                    tempGhostBmp = new Bitmap(tile.Width, tile.Height);
                    using (Renderer r = Renderer.Open(tempGhostBmp, tile.Bound, mapInfo.MapUnit))
                    {
                        // Each level of difference doubles the size: one level coarser gives 256 *
                        // 2 = 512, and two levels give 1024.
                        var width = TileSize * Math.Pow(2, tile.Zoom - i);
                        r.DrawImage(new GeoImage(th.Bitmap), new GeoPoint(th.WorldUpperLeft), new GeoSize(width, width));
                    }

                    break;
                }
            }

            return tempGhostBmp;
        }

        private TileHost QueryTile(int zoom, GeoPoint latLon, MapInfo mapInfo)
        {
            // The overlay's own MaxBound takes precedence over the map's.
            GeoBound extent = MaxBound ?? mapInfo.MaxBound;
            //First to get the resolution at the zoom level
            double resolution = GeoConversion.ConvertToResolution(mapInfo.Scales[zoom], mapInfo.MapUnit);
            // A tile's span in map units is its pixel size times the resolution. Example: with
            // resolution 10 the span is 2560, so a point 6000 right of the extent's left edge
            // falls in column 2; rows count downward from the top.
            var tileSize = TileSize * resolution;
            int x = (int)Math.Floor((latLon.X - extent.UpperLeft.X) / tileSize);
            int y = (int)Math.Floor((extent.UpperLeft.Y - latLon.Y) / tileSize);
            var z = zoom;
            return _cache.Query(x, y, z);
        }

        /// <summary>
        /// Keeps a single host across draws and reuses its bitmap unless the rounded-up screen size
        /// has changed. The upper-left corner is rotated around the view centre to match the map
        /// rotation.
        /// </summary>
        private void DrawBitmap(MapInfo mapInfo)
        {
            var currentMapInfo = mapInfo;

            TileHost tileHost = Tiles.FirstOrDefault();
            if (tileHost == null)
            {
                tileHost = new TileHost();
            }

            Tiles.Clear();
            Tiles.Add(tileHost);

            tileHost.WorldScale = currentMapInfo.CurrentScale;
            tileHost.Rotation = currentMapInfo.Rotation;
            tileHost.WorldUpperLeft = currentMapInfo.CurrentBound.UpperLeft.Clone();
            tileHost.WorldUpperLeft.Rotate(currentMapInfo.Rotation, currentMapInfo.CurrentCenter.ToCoordinate());

            var smallTile = tileHost.Bitmap;

            if (smallTile == null || smallTile.Width != Math.Ceiling(currentMapInfo.ScreenWidth)
             || smallTile.Height != Math.Ceiling(currentMapInfo.ScreenHeight))
            {
                smallTile?.Dispose();
                smallTile = new Bitmap((int)Math.Ceiling(currentMapInfo.ScreenWidth), (int)Math.Ceiling(currentMapInfo.ScreenHeight));
            }

            using (var g = Graphics.FromImage(smallTile))
            {
                g.Clear(Color.Transparent);
                // Renders synchronously with no cancellation source, unlike the tiled path.
                MapHelper.DrawLayers(g, currentMapInfo, renderer => DrawTileCore(renderer, currentMapInfo.SpatialReference, null));
            }

            tileHost.Bitmap = smallTile;
        }

        /// <summary>
        /// Disposes the painted hosts, cancels and forgets pending loads under the same lock the
        /// workers use, then empties the cache.
        /// </summary>
        private void ClearAll()
        {
            _tiles.ForEach(t => t.Dispose());
            _tiles.Clear();
            lock (_loadingTiles)
            {
                _loadingTiles.ForEach(t => t.Value.Cancel());
                _loadingTiles.Clear();
            }
            _cache.Clear();
        }

        #endregion //Private Methods
    }
}
