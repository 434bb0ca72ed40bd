using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using TileMode = NorvoTix.MapKit.Controls.TileMode;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Represent an overlay which contains tiles.
    /// </summary>
    public abstract partial class TileOverlay : Overlay, IDelayRefreshable
    {
        /// <summary>
        /// Only set while TileMode is SingleTile; the mode change and EnsureSingleTileContainer are
        /// the only places that create or drop them.
        /// </summary>
        Image _singleTileImage;
        SingleTileContainer _singleTileContainer;
        /// <summary>
        /// Shared by every instance and shown when fetching a tile throws; it is loaded once, in
        /// the static constructor.
        /// </summary>
        private static readonly BitmapImage _notDataImage;

        private int _tileSize;
        private int _totalTileCount;
        private int _drawnTileCount;
        private int _ghostCellLevelCount;

        private TileMode _tileMode;
        private PanningTilesStrategy _panningTilesStrategy;
        private Duration _tileFadeInDuration;
        private MemoryCache<ImageSource> _cache;
        private Collection<TileContainer> _tiles;
        /// <summary>
        /// Maps each coarser cached tile drawn as a placeholder to the missing tiles it stands in
        /// for, each with the clip rectangle cut out for that tile.
        /// </summary>
        private Dictionary<TileContainer, Collection<Tuple<TileContainer, RectangleGeometry>>> _ghostCells;

        /// <summary>
        /// Get or set the size, in pixel, of the tiles. 
        /// The tiles are always squares, so this value represents both its height and width.
        /// The default value is 256.
        /// </summary>
        public int TileSize
        {
            get { return _tileSize; }
            set { _tileSize = value; }
        }


        /// <summary>
        /// Gets or sets how many levels of higher zoom tiles are cached, and when this zoom tile is not existing, use thsese higher zoom tiles to draw the ghost tile.
        /// </summary>
        /// <remarks>The behavior of this property is undefined when TileMode is set to SingleTile.</remarks>
        public int GhostLevelCount
        {
            get { return _ghostCellLevelCount; }
            set { _ghostCellLevelCount = value; }
        }

        /// <summary>
        /// Gets the total number of tiles that must be drawn to satisfy the current view.
        /// </summary>
        public int TotalTileCount
        {
            get { return _totalTileCount; }
        }


        /// <summary>
        /// Gets the number of tiles that are currently drawn in the current view.
        /// </summary>
        public int DrawnTileCount
        {
            get { return _drawnTileCount; }
        }


        /// <summary>
        /// Gets or sets the tile refresh mode.
        /// </summary>
        /// <remarks>If there are existing tiles, they are removed.</remarks>
        public TileMode TileMode
        {
            get { return _tileMode; }
            set
            {
                if (this._tileMode != value)
                {
                    // Everything drawn by the old mode is dropped and the cache emptied, so the
                    // next draw starts with no leftovers from either mode.
                    this.Container.Children.Clear();
                    this._singleTileContainer = null;
                    this._singleTileImage = null;
                    this._cache.Clear();
                    this._ghostCells.Clear();
                    // Walks backwards because RemoveTile takes the tile out of _tiles during the
                    // loop.
                    for (int i = this._tiles.Count - 1; i >= 0; i--)
                    {
                        this.RemoveTile(this._tiles[i]);
                    }

                    _tileMode = value;
                }
            }
        }
        bool IDelayRefreshable.RequireRefresh
        {
            // Only the whole-view image has to be fetched again after the view changes; tiles are
            // fetched one by one as they come into view.
            get { return this.TileMode == TileMode.SingleTile; }
        }

        /// <summary>
        /// Gets or sets the panning tiles strategy.
        /// </summary>
        public PanningTilesStrategy PanningTilesStrategy
        {
            get { return _panningTilesStrategy; }
            set { _panningTilesStrategy = value; }
        }

        /// <summary>
        /// Gets or sets the fade in duration of tiles.
        /// </summary>
        public Duration TileFadeInDuration
        {
            get { return _tileFadeInDuration; }
            set { _tileFadeInDuration = value; }
        }

        /// <summary>
        /// Gets the image of the specified tile.
        /// </summary>
        /// <param name="tile">The tile to get the image for.</param>
        /// <param name="mapInfo">The current state of the map.</param>
        /// <param name="cancellationTokenSource">The source that cancels the request; can be null.</param>
        /// <returns>The image of the tile.</returns>
        public abstract GeoImage GetImageSource(Tile tile, MapInfo mapInfo, CancellationTokenSource cancellationTokenSource);

        /// <summary>
        /// Clears the rendered tiles.
        /// </summary>
        protected internal override void Invalidate(MapInfo mapInfo)
        {
            switch (_tileMode)
            {
                case TileMode.SingleTile:
                    {
                        // This will force the image be get refreshed
                        // by calling the image server again.
                        ClearSingleTileContainer();
                        break;
                    }

                case TileMode.MultiTile:
                default:
                    this._cache.Clear();

                    // Backwards for the same reason as in the TileMode setter: RemoveTile shrinks
                    // _tiles.
                    for (int i = this._tiles.Count - 1; i >= 0; i--)
                    {
                        this.RemoveTile(this._tiles[i]);
                    }

                    break;
            }
        }

        /// <summary>
        /// Draws the tiles that are currently in the view.
        /// </summary>
        protected override void DrawCore(MapInfo mapInfo)
        {
            switch (this._tileMode)
            {
                case TileMode.SingleTile:
                    {
                        EnsureSingleTileContainer(mapInfo).Reposition(mapInfo);

                        break;
                    }

                case TileMode.MultiTile:
                default:
                    {
                        DrawMultiTile(mapInfo);
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates the settings of this rendering layer to values provided in the XML element 
        /// that was created previously by a call to the <see cref="SaveAsXml"/> method.
        /// </summary>
        /// <param name="state">The <see cref="XElement"/> that contains the values of the settings of the rendering layer.</param>
        /// <exception cref="System.ArgumentNullException">state is null.</exception>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            this.TileSize = state.ReadInt("TileSize");
            this.GhostLevelCount = state.ReadInt("GhostLevelCount");
            this.PanningTilesStrategy = state.ReadEnum<PanningTilesStrategy>("PanningTilesStrategy");
            this.TileFadeInDuration = new Duration(state.ReadTimeSpan("TileFadeInDuration"));
            // TileMode is set last because changing it clears the container, the cache and all
            // tiles.
            this.TileMode = state.ReadEnum<TileMode>("TileMode");
        }

        /// <summary>
        /// Gets the XML element that describes the settings of this rendering layer.
        /// </summary>
        /// <returns>The XML element that describes the settings of this rendering layer.</returns>
        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();

            StorageHelper.AppendInt(element, "TileSize", this.TileSize);
            StorageHelper.AppendInt(element, "GhostLevelCount", this.GhostLevelCount);
            StorageHelper.AppendEnum(element, "PanningTilesStrategy", this.PanningTilesStrategy);
            StorageHelper.AppendTimeSpan(element, "TileFadeInDuration", this.TileFadeInDuration.TimeSpan);
            StorageHelper.AppendEnum(element, "TileMode", this.TileMode);

            return element;
        }

        /// <summary>
        /// Overloads to set the bound and the size of tile matrix of the rendering layer.
        /// </summary>
        /// <param name="maxBound">Represents the maximum range of the rendering layer</param>
        /// <param name="mapUnit">Represents the unit of the map.</param>
        protected virtual TileMatrix GetTileMatrix(GeoBound maxBound, GeoUnit mapUnit, Collection<double> scales)
        {
            return new TileMatrix(maxBound, mapUnit, this._tileSize, this._tileSize, scales);
        }

        private void DrawMultiTile(MapInfo mapInfo)
        {
            // Tiles are chosen by the bounding box of the rotated view, so corners that rotation
            // brings into sight are covered.
            GeoBound drawingBound = mapInfo.CurrentBound.GetRotation(mapInfo.Rotation).GetBound();

            // Unless the strategy is KeepExistingTiles and tiles of this scale level are shown,
            // tiles at another zoom or outside the view are cancelled and removed. MapInfo already
            // holds this draw's view, so the zoom of the tiles shown tells whether the level changed.
            if (!(this.PanningTilesStrategy == PanningTilesStrategy.KeepExistingTiles
                  && this._tiles.Any(i => i.Zoom == mapInfo.ScaleLevelIndex)))
            {
                // cancel all out side tiles and remove them
                foreach (TileContainer tile in this._tiles.Where(i => i.Zoom != mapInfo.ScaleLevelIndex || i.Bound.Disjoints(drawingBound)).ToList())
                {
                    RemoveTile(tile);
                }
            }

            // update all existing tiles
            foreach (var tile in this._tiles.Concat(this._ghostCells.Select(t => t.Key)))
            {
                RepositionTiles(tile, mapInfo);
            }

            // With KeepExistingTiles while tiles of this scale level are shown, existing tiles are
            // only moved and no new tiles are requested; after an invalidation or a zoom change the
            // view is loaded.
            if (this._tiles.Any(i => i.Zoom == mapInfo.ScaleLevelIndex) && this.PanningTilesStrategy == PanningTilesStrategy.KeepExistingTiles)
            {
                return;
            }



            // Only cells with no existing container are created, so a pan adds tiles just at the
            // newly exposed edges.
            foreach (var cell in GetTileCollection(mapInfo, drawingBound).Where(b => !this._tiles.Any(i => i.TileInfo.Equals(b))))
            {
                TileContainer tile = new TileContainer();
                tile.TileInfo = cell;
                tile.Width = tile.Height = this._tileSize;
                this.Container.Children.Add(tile);
                this._tiles.Add(tile);
                this.RepositionTiles(tile, mapInfo);
                // Looks for a coarser cached tile to show in this cell while its own image loads.
                this.GetGhostCell(tile, mapInfo);
                this.Draw(tile, mapInfo);
            }
        }


        private Collection<Tile> GetTileCollection(MapInfo mapInfo, GeoBound drawingBound)
        {
            GeoBound maxBound = this.MaxBound ?? mapInfo.MaxBound;

            // A view that is wholly outside the layer's extent yields no tiles rather than
            // querying the tile matrix.
            if (!drawingBound.Intersects(maxBound))
            {
                return new Collection<Tile>();
            }

            return this.GetTileMatrix(maxBound, mapInfo.MapUnit, mapInfo.Scales).Query(drawingBound, mapInfo.CurrentScale).Tiles;
        }

        private void Draw(TileContainer tile, MapInfo mapInfo)
        {
            Task<Tuple<ImageSource, int>> task = this.GetTileImageSource(tile, mapInfo);

            task.ContinueWith(t =>
            {
                tile.Dispatcher.BeginInvoke(new System.Action<object>((obj) =>
                {
                    var tile2 = (Tuple<ImageSource, int>)obj;
                    var imageSource = tile2.Item1;
                    // The thread id check drops results from an older request for this container;
                    // the task stores its own id in CurrentThreadId when it starts, so a later
                    // request overwrites it.
                    if (imageSource != null && tile2.Item2 == tile.CurrentThreadId)
                    {
                        tile.Source = imageSource;

                        // Progress is counted from the real tiles only; ghost tiles are not in
                        // _tiles.
                        _totalTileCount = _tiles.Count;
                        _drawnTileCount = _tiles.Count(i => i.Source != null);

                        var e = new DrawingProgressChangedEventArgs(_totalTileCount, _drawnTileCount);
                        this.OnDrawingTilesProgressChanged(e);

                        // With no fade-in time set, the tile is shown at once and its ghost cover
                        // is taken away right away.
                        if (!this._tileFadeInDuration.HasTimeSpan)
                        {
                            this.ProcessGhostCells(tile);
                            tile.Opacity = 1.0;
                            return;
                        }

                        var anim = new DoubleAnimation(0.0, 1.0, this._tileFadeInDuration, FillBehavior.HoldEnd);
                        // The ghost cover is only removed once the fade-in has finished, so no gap
                        // shows while the tile is still see-through.
                        anim.Completed += (b, c) => this.ProcessGhostCells(tile);
                        tile.BeginAnimation(UIElement.OpacityProperty, anim);
                    }
                }), t.Result);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);

            // The task is created cold and only started after the continuation is attached.
            task.Start();
        }

        private Task<Tuple<ImageSource, int>> GetTileImageSource(TileContainer tile, MapInfo mapInfo)
        {
            return new Task<Tuple<ImageSource, int>>(() =>
            {
                tile.CurrentThreadId = Thread.CurrentThread.ManagedThreadId;

                ImageSource imageSource = _cache.Query(tile.Column, tile.Row, tile.Zoom);

                if (imageSource == null)
                {
                    try
                    {
                        var geoImage = this.GetImageSource(tile.TileInfo, mapInfo, tile.CancellationTokenSource);

                        imageSource = ImageSourceHelper.GetImage(geoImage);

                        // imageSource can be null.
                        if (!tile.IsCanceled && geoImage.Error == null && imageSource != null && tile.CurrentThreadId == Thread.CurrentThread.ManagedThreadId)
                        {
                            this._cache.Add(tile.Column, tile.Row, tile.Zoom, imageSource);
                        }
                    }
                    catch
                    {
                        // Any failure in fetching or decoding shows the no-data image, and that
                        // image is not cached.
                        imageSource = _notDataImage;
                    }
                }

                return new Tuple<ImageSource, int>(imageSource, Thread.CurrentThread.ManagedThreadId);
            }, tile.CancellationTokenSource.Token);
        }

        private void RepositionTiles(TileContainer tile, MapInfo mapInfo)
        {
            double scale = GeoCommonHelper.GetScale(mapInfo.CurrentBound, new GeoSize(mapInfo.ScreenWidth, mapInfo.ScreenHeight), mapInfo.MapUnit);

            // For example, a tile made at scale 1:20000 shown at 1:10000 gets ratio 2 and is drawn
            // twice its pixel size.
            double ratio = tile.TileInfo.Scale / scale;
            double unitPerPixel = GeoConversion.ConvertToResolution(scale, mapInfo.MapUnit);

            double offsetX = ((tile.Bound.UpperLeft.X - mapInfo.CurrentBound.UpperLeft.X) / unitPerPixel);
            double offsetY = ((mapInfo.CurrentBound.UpperLeft.Y - tile.Bound.UpperLeft.Y) / unitPerPixel);

            // Scale first, then translate, then rotate about the screen centre; the offsets are in
            // screen pixels, so moving them before the scale would scale them too.
            var transform = Matrix.Identity;
            transform.Scale(ratio, ratio);
            transform.Translate(offsetX, offsetY);

            transform.RotateAt(mapInfo.Rotation, mapInfo.ScreenWidth * .5, mapInfo.ScreenHeight * .5);

            ((MatrixTransform)tile.RenderTransform).Matrix = transform;
        }

        private void RemoveTile(TileContainer tile)
        {
            tile.Cancel();

            this.Container.Children.Remove(tile);

            tile.Source = null;

            // Ghost tiles are not in _tiles, so for them this only cancels the request and
            // detaches the tile from the view.
            if (this._tiles.Any(t => t.TileInfo.Equals(tile.TileInfo)))
            {
                this._tiles.Remove(tile);
                ProcessGhostCells(tile);
            }
        }

        /// <summary>
        /// Conditionally remove ghost tiles that are not used.
        /// </summary>
        private void ProcessGhostCells(TileContainer tile)
        {
            foreach (var item in this._ghostCells.Where(i => i.Value.Any(t => t.Item1 == tile)).ToList())
            {
                // Each ghost tile's clip holds one rectangle per tile it still covers; taking this
                // tile's rectangle away uncovers that cell.
                GeometryGroup group = (GeometryGroup)item.Key.Clip;
                var pair = this._ghostCells[item.Key].First(t => t.Item1 == tile);
                group.Children.Remove(pair.Item2);

                // A loaded tile keeps its entry and only loses its clip area; a cancelled one is
                // dropped from the list entirely.
                if (tile.IsCanceled)
                {
                    this._ghostCells[item.Key].Remove(pair);
                }

                // When no cell is left to cover, the ghost tile is removed too.
                if (!group.Children.Any())
                {
                    this._ghostCells.Remove(item.Key);
                    this.RemoveTile(item.Key);
                }
            }
        }

        private void GetGhostCell(TileContainer tile, MapInfo mapInfo)
        {
            // GhostLevelCount starts at int.MaxValue, so by default every coarser level down to
            // zoom 0 is searched.
            int startZoom = tile.Zoom - _ghostCellLevelCount;
            if (startZoom < 0)
            {
                startZoom = 0;
            }

            // Walks from the next coarser level outwards and stops at the first cached or already
            // shown tile, so the closest match is used.
            for (int level = (tile.Zoom - 1); level >= startZoom; level--)
            {
                Tile tempCell = GetCell(level, tile.Bound.GetCentroid(), mapInfo);
                TileContainer keyTile = this._ghostCells.Keys.FirstOrDefault(t => t.TileInfo.Equals(tempCell));
                if (keyTile == null)
                {
                    var imageSource = this._cache.Query(tempCell.Column, tempCell.Row, tempCell.Zoom);
                    if (imageSource != null)
                    {
                        keyTile = new TileContainer() { Width = this._tileSize, Height = this._tileSize, Opacity = 1.0, TileInfo = tempCell };
                        this.Container.Children.Add(keyTile);
                        GeometryGroup geometryGroup = new GeometryGroup();
                        keyTile.Clip = geometryGroup;
                        RectangleGeometry rect = CreateRectangleGeometry(tile, mapInfo, keyTile);
                        geometryGroup.Children.Add(rect);
                        keyTile.Source = imageSource;
                        this.RepositionTiles(keyTile, mapInfo);
                        this._ghostCells[keyTile] = new Collection<Tuple<TileContainer, RectangleGeometry>>();
                        this._ghostCells[keyTile].Add(new Tuple<TileContainer, RectangleGeometry>(tile, rect));
                        break;
                    }
                }
                else if (!this._ghostCells[keyTile].Any(t => t.Item1 == tile))
                {
                    RectangleGeometry rect = CreateRectangleGeometry(tile, mapInfo, keyTile);
                    ((GeometryGroup)keyTile.Clip).Children.Add(rect);
                    this._ghostCells[keyTile].Add(new Tuple<TileContainer, RectangleGeometry>(tile, rect));
                    break;
                }
            }
        }

        private static RectangleGeometry CreateRectangleGeometry(TileContainer tile, MapInfo mapInfo, TileContainer keyTile)
        {
            double unitPerPixel = GeoConversion.ConvertToResolution(keyTile.TileInfo.Scale, mapInfo.MapUnit);

            // Rectangle in the ghost tile's own pixels; Y grows down from the top edge at MaxY,
            // which is why bottom is computed from tile.MaxY.
            double left = (tile.Bound.MinX - keyTile.Bound.MinX) / unitPerPixel;
            double right = (tile.Bound.MaxX - keyTile.Bound.MinX) / unitPerPixel;
            double bottom = (keyTile.Bound.MaxY - tile.Bound.MaxY) / unitPerPixel;
            double top = (keyTile.Bound.MaxY - tile.Bound.MinY) / unitPerPixel;
            RectangleGeometry rect = new RectangleGeometry(new Rect(left, bottom, right - left, top - bottom));
            return rect;
        }

        private Tile GetCell(int level, GeoPoint point, MapInfo mapInfo)
        {
            GeoBound bound = this.MaxBound ?? mapInfo.MaxBound;

            double resolution = GeoConversion.ConvertToResolution(mapInfo.Scales[level], mapInfo.MapUnit);
            double actualTileResolution = this._tileSize * resolution;

            Tile tile = new Tile();
            tile.Width = tile.Height = this._tileSize;
            // For example, with 256 px tiles at 10 units per pixel a tile covers 2560 units, so a
            // point 6000 units right of the edge falls in column 2.
            tile.Column = (int)System.Math.Floor((point.X - bound.UpperLeft.X) / actualTileResolution);
            tile.Row = (int)System.Math.Floor((bound.UpperLeft.Y - point.Y) / actualTileResolution);
            tile.Zoom = level;
            tile.Scale = mapInfo.Scales[level];

            double left = bound.UpperLeft.X + tile.Column * actualTileResolution;
            double top = bound.UpperLeft.Y - tile.Row * actualTileResolution;
            tile.Bound = new GeoBound(left, top, left + actualTileResolution, top - actualTileResolution);

            return tile;
        }

        static TileOverlay()
        {
            _notDataImage = ImageSourceHelper.GetImage(Application.GetResourceStream(new Uri("/EvnoVik.Wpf;component/Images/NoData.png", UriKind.Relative)).Stream);
        }

        /// <summary>
        /// Initializes a new instance of TileOverlay class
        /// </summary>
        protected TileOverlay()
        {
            this._tileSize = 256;
            // No limit by default; see GetGhostCell.
            this._ghostCellLevelCount = int.MaxValue;
            this._cache = new MemoryCache<ImageSource>();
            this._tiles = new Collection<TileContainer>();
            this._ghostCells = new Dictionary<TileContainer, Collection<Tuple<TileContainer, RectangleGeometry>>>();
        }
    }
}
