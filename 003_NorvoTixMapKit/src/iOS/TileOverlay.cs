/*
 * Draws a raster map layer on iOS as tile views inside the overlay's Container, either as a grid
 * of fixed-size tiles per zoom level or as one image covering the drawing area. DrawCore picks the
 * path from TileMode. In multi-tile mode each draw drops tiles no longer needed, moves the
 * remaining ones with affine transforms, and adds views for missing tiles whose images load on a
 * background task through the abstract GetImageSource. Loaded images are cached by column, row and
 * zoom. While a tile loads, a cached image from a coarser zoom is shown through a mask as a ghost,
 * and it is removed once the tile has faded in or been removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using UIKit;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.iOS
{
    public abstract class TileOverlay : Overlay
    {
        /// <summary>
        /// Shown in place of any tile or single image whose fetch throws; loaded once and shared by
        /// all instances.
        /// </summary>
        private static readonly UIImage noTileImageSource = UIImage.FromBundle("Images/NoData.png");

        /// <summary>
        /// Both counts change only when a tile image arrives in DrawTileAsync, and are then
        /// reported through OnDrawingTilesProgressChanged.
        /// </summary>
        private int totalTileCount;
        private int drawnTileCount;
        /// <summary>
        /// Stored unsigned, but DrawGhostTile casts it back to int. A value of 0 or any negative
        /// value therefore disables ghosts: -1 gives a start of Zoom + 1, so the search loop never
        /// runs.
        /// </summary>
        private uint ghostLevelCount = int.MaxValue;
        private TileMode tileMode;
        private PanningTilesStrategy panningTilesStrategy;
        private double tileFadeInDuration = 0.2;
        /// <summary>
        /// Keyed by column, row and zoom; used both to skip refetching a tile and as the only
        /// source of ghost images.
        /// </summary>
        private MemoryCache<UIImage> tileImageCache = new MemoryCache<UIImage>();
        private Collection<TileContainer> activeTilesCache = new Collection<TileContainer>();
        /// <summary>
        /// Maps each ghost view to the pending tiles it stands in for, each paired with the
        /// rectangle cut into the ghost's mask for that tile.
        /// </summary>
        private Dictionary<TileContainer, Collection<Tuple<TileContainer, UIView>>> ghostTilesCache = new Dictionary<TileContainer, Collection<Tuple<TileContainer, UIView>>>();

        protected TileOverlay()
        {
            // Side length in pixels of every tile view; GetTile also uses it to work out the world
            // length of a tile.
            TileSize = 256;
        }

        public int TileSize { get; set; }

        public int GhostLevelCount
        {
            get { return (int)this.ghostLevelCount; }
            set { this.ghostLevelCount = (uint)value; }
        }

        public int TotalTileCount
        {
            get { return this.totalTileCount; }
        }

        public int DrawnTileCount
        {
            get { return this.drawnTileCount; }
        }

        public PanningTilesStrategy PanningTilesStrategy
        {
            get { return this.panningTilesStrategy; }
            set { this.panningTilesStrategy = value; }
        }

        public TileMode TileMode
        {
            get { return this.tileMode; }
            set
            {
                // Setting the same mode returns early so the caches survive.
                if (this.tileMode == value)
                {
                    return;
                }

                // A mode switch discards all cached images, ghosts and tile views. Clearing
                // Container also drops the single-tile view, so it is re-added and refetched on
                // the next single-tile draw.
                this.tileImageCache.Clear();
                this.ghostTilesCache.Clear();
                // Iterates backwards because RemoveTile removes the entry from activeTilesCache.
                for (int i = this.activeTilesCache.Count - 1; i >= 0; i--)
                {
                    this.RemoveTile(activeTilesCache[i]);
                }

                Container.ClearSubviews();
                this.tileMode = value;
            }
        }

        public double TileFadeInDuration
        {
            get { return this.tileFadeInDuration; }
            set { this.tileFadeInDuration = value; }
        }

        /// <summary>
        /// Implementations return the image for a tile. In multi-tile mode it is called on a pool
        /// thread with the tile's own cancellation source; in single-tile mode it is called on the
        /// calling thread with null. A thrown exception becomes the no-data image, and a null
        /// result leaves the tile blank.
        /// </summary>
        public abstract UIImage GetImageSource(Tile tile, MapInfo mapInfo, CancellationTokenSource cancellationTokenSource);

        protected internal override void Invalidate(MapInfo mapInfo)
        {
            switch (this.tileMode)
            {
                // Drops every cached image and tile view, so the next DrawCore fetches all visible
                // tiles again.
                case TileMode.MultiTile:
                    this.tileImageCache.Clear();

                    for (int i = this.activeTilesCache.Count - 1; i >= 0; i--)
                    {
                        this.RemoveTile(activeTilesCache[i]);
                    }

                    break;
                case TileMode.SingleTile:
                    // Removing the view makes the next GetSingleTile add it again and fetch a
                    // fresh image.
                    this.InvalidateSingleTile();
                    break;
            }
        }

        protected override void DrawCore(MapInfo mapInfo)
        {
            switch (this.tileMode)
            {
                case TileMode.MultiTile:
                    this.DrawMultiTile(mapInfo);
                    break;
                case TileMode.SingleTile:
                    // The image is fetched only when the view is not yet in Container; on later
                    // draws it is just repositioned.
                    this.GetSingleTile(mapInfo).Reposition(mapInfo);
                    break;
            }
        }

        /// <summary>
        /// Overridable hook. The default is a square grid of TileSize pixels over maxBound at each
        /// of the given scales.
        /// </summary>
        protected virtual TileMatrix GetTileMatrix(GeoBound maxBound, GeoUnit mapUnit, Collection<double> scales)
        {
            return new TileMatrix(maxBound, mapUnit, this.TileSize, this.TileSize, scales);
        }

        private void DrawMultiTile(MapInfo mapInfo)
        {
            // Bounding box of the rotated view, so tiles under the corners of a rotated screen
            // count as inside.
            GeoBound drawingBound = mapInfo.CurrentBound.GetRotation((float)mapInfo.Rotation).GetBound();
            // Tiles at another zoom or outside the view are removed unless KeepExistingTiles is
            // set and tiles of this zoom are shown; in that case the existing tiles are only moved.
            // MapInfo already holds this draw's view, so the zoom of the tiles shown tells whether
            // the zoom has changed.
            if (this.panningTilesStrategy != PanningTilesStrategy.KeepExistingTiles || !this.activeTilesCache.Any(i => i.Zoom == mapInfo.ScaleLevelIndex))
            {
                // Copied with ToList because RemoveTile changes activeTilesCache during the loop.
                foreach (TileContainer tile in this.activeTilesCache.Where(i => i.Zoom != mapInfo.ScaleLevelIndex || i.Bound.Disjoints(drawingBound)).ToList())
                {
                    this.RemoveTile(tile);
                }
            }

            // Ghosts are moved with the tiles so they stay aligned with the area they cover.
            foreach (var tile in this.activeTilesCache.Concat(this.ghostTilesCache.Select(t => t.Key)))
            {
                this.RepositionTile(tile, mapInfo);
            }

            // With KeepExistingTiles while tiles of this zoom are shown, no new tiles are requested
            // for the newly exposed area; after an invalidation or a zoom change the view is loaded.
            if (this.activeTilesCache.Any(i => i.Zoom == mapInfo.ScaleLevelIndex) && this.panningTilesStrategy == PanningTilesStrategy.KeepExistingTiles)
            {
                return;
            }

            // Tiles already present are not fetched again, unless they were created during an
            // animation and are still suspended.
            foreach (Tile tile in this.GetTilesForDrawing(mapInfo, drawingBound))
            {
                TileContainer existedTile = this.activeTilesCache.FirstOrDefault(k => k.TileInfo.Equals(tile));
                if (existedTile != null)
                {
                    if (existedTile.IsDrawingSuspended && !mapInfo.InAnimation)
                    {
                        existedTile.IsDrawingSuspended = false;
                        this.DrawTileAsync(existedTile, mapInfo);
                    }
                }
                else
                {
                    TileContainer newTile = new TileContainer();
                    newTile.TileInfo = tile;
                    // The frame stays at the origin; the tile is placed only by the transform set
                    // in RepositionTile.
                    newTile.Frame = new CGRect(0, 0, TileSize, TileSize);
                    Container.AddSubview(newTile);
                    this.activeTilesCache.Add(newTile);
                    RepositionTile(newTile, mapInfo);
                    // The ghost is set up before the fetch starts, so a coarser image fills the
                    // area while it loads.
                    DrawGhostTile(newTile, mapInfo);

                    // During an animation the fetch is deferred; the tile stays suspended until a
                    // draw outside an animation resumes it.
                    if (mapInfo.InAnimation)
                    {
                        newTile.IsDrawingSuspended = true;
                    }
                    else
                    {
                        this.DrawTileAsync(newTile, mapInfo);
                    }
                }
            }
        }

        private async void DrawTileAsync(TileContainer tile, MapInfo mapInfo)
        {
            Tuple<UIImage, int> imageSourceAndThread = await GetImageSourceAsync(tile, mapInfo);
            UIImage imageSource = imageSourceAndThread.Item1;

            // Each fetch stamps the tile with its pool thread id. If a later fetch for the same
            // view has since started on another thread, this result is stale and is dropped.
            if (imageSource != null && imageSourceAndThread.Item2 == tile.CurrentThreadId)
            {
                tile.Image = imageSource;
                // Counted over all active tiles, including ones kept from an earlier zoom that
                // have not yet been removed.
                this.totalTileCount = this.activeTilesCache.Count;
                this.drawnTileCount = this.activeTilesCache.Count(i => i.Image != null);
                DrawingProgressChangedEventArgs args = new DrawingProgressChangedEventArgs(totalTileCount, drawnTileCount);
                OnDrawingTilesProgressChanged(args);

                // With no fade, ghosts are removed at once. Otherwise they are removed in the
                // animation's completion, so they stay under the tile while it fades in.
                if (this.tileFadeInDuration == 0)
                {
                    RemoveRelatedGhosts(tile);
                    tile.Alpha = 1.0f;
                }
                else
                {
                    UIView.Animate(this.tileFadeInDuration, 
                        () =>
                        {
                            tile.Alpha = 1.0f;
                        },
                        () =>
                        {
                            RemoveRelatedGhosts(tile);
                        });
                }
            }
        }

        private async Task<Tuple<UIImage, int>> GetImageSourceAsync(TileContainer tile, MapInfo mapInfo)
        {
            return await Task.Run(() =>
            {
                // Recorded before the fetch; DrawTileAsync and the cache check below compare
                // against it to detect a newer fetch.
                tile.CurrentThreadId = Thread.CurrentThread.ManagedThreadId;
                UIImage imageSource = this.tileImageCache.Query(tile.Column, tile.Row, tile.Zoom);
                // A cache hit skips the fetch, so revisiting a tile costs no request until the
                // cache is cleared.
                if (imageSource == null)
                {
                    try
                    {
                        imageSource = GetImageSource(tile.TileInfo, mapInfo, tile.CancellationTokenSource);
                        // Results from canceled or superseded fetches are returned but not cached.
                        if (!tile.IsCanceled && imageSource != null && tile.CurrentThreadId == Thread.CurrentThread.ManagedThreadId)
                        {
                            this.tileImageCache.Add(tile.Column, tile.Row, tile.Zoom, imageSource);
                        }
                    }
                    catch
                    {
                        // The no-data image is not cached, so a later draw retries the fetch.
                        imageSource = noTileImageSource;
                    }
                }

                return new Tuple<UIImage, int>(imageSource, Thread.CurrentThread.ManagedThreadId);
            });
        }

        private void DrawGhostTile(TileContainer tile, MapInfo mapInfo)
        {
            // Subtracts GhostLevelCount, which starts at int.MaxValue; the start is clamped to zero,
            // so by default every lower zoom level is searched.
            int startZoomIndex = tile.Zoom - (int)ghostLevelCount;
            if (startZoomIndex < 0)
            {
                startZoomIndex = 0;
            }

            // Walks from the next coarser level downward, using the coarser tile that contains
            // this tile's centroid. It stops at the first level that has a cached image or an
            // existing ghost not yet covering this tile. A ghost that already covers it sends the
            // search one level lower.
            for (int i = tile.Zoom - 1; i >= startZoomIndex; i--)
            {
                var tempCell = GetTile(i, tile.Bound.GetCentroid(), mapInfo);
                var ghostTile = this.ghostTilesCache.Keys.FirstOrDefault(t => t.TileInfo.Equals(tempCell));

                if (ghostTile == null)
                {
                    UIImage ghostImageSource = this.tileImageCache.Query(tempCell.Column, tempCell.Row, tempCell.Zoom);
                    if (ghostImageSource != null)
                    {
                        ghostTile = new TileContainer();
                        ghostTile.Frame = new CGRect(0, 0, TileSize, TileSize);
                        ghostTile.Alpha = 255;
                        ghostTile.TileInfo = tempCell;
                        Container.AddSubview(ghostTile);
                        // Only the mask's subview rectangles show the ghost, so only the areas of
                        // tiles still loading are visible.
                        var mask = new UIView();
                        ghostTile.MaskView = mask;
                        var rectGeometry = GetRectangleGeometry(tile, mapInfo, ghostTile);
                        mask.AddSubview(rectGeometry);

                        ghostTile.Image = ghostImageSource;
                        RepositionTile(ghostTile, mapInfo);
                        this.ghostTilesCache[ghostTile] = new Collection<Tuple<TileContainer, UIView>>();
                        this.ghostTilesCache[ghostTile].Add(new Tuple<TileContainer, UIView>(tile, rectGeometry));
                        break;
                    }
                }
                else
                {
                    // A second pending tile under the same ghost opens another rectangle in the
                    // existing mask instead of adding another view.
                    if (!this.ghostTilesCache[ghostTile].Any(t => t.Item1 == tile))
                    {
                        var rectGeometry = GetRectangleGeometry(tile, mapInfo, ghostTile);
                        ghostTile.MaskView.AddSubview(rectGeometry);
                        this.ghostTilesCache[ghostTile].Add(new Tuple<TileContainer, UIView>(tile, rectGeometry));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the tile's world bound into the ghost's pixel space. For example, with a ghost at
        /// twice the tile's resolution and the tile in the ghost's upper-right quarter, MinX is
        /// 256r/2r = 128, MinY is 0, and the result is (128, 0, 128, 128).
        /// </summary>
        private static UIView GetRectangleGeometry(TileContainer tile, MapInfo mapInfo, TileContainer ghostTile)
        {
            double ghostTileResolution = ghostTile.TileInfo.Scale.ConvertToResolution(mapInfo.MapUnit);
            var normalizedMinX = (tile.Bound.MinX - ghostTile.Bound.MinX) / ghostTileResolution;
            var normalizedMaxX = (tile.Bound.MaxX - ghostTile.Bound.MinX) / ghostTileResolution;
            var normalizedMinY = (ghostTile.Bound.MaxY - tile.Bound.MaxY) / ghostTileResolution;
            var normalizedMaxY = (ghostTile.Bound.MaxY - tile.Bound.MinY) / ghostTileResolution;
            return new UIView(new CGRect(normalizedMinX, normalizedMinY, normalizedMaxX - normalizedMinX, normalizedMaxY - normalizedMinY)) { BackgroundColor = UIColor.White };
        }

        /// <summary>
        /// Columns grow east and rows grow south from the upper-left of maxBound. Example: TileSize
        /// 256 at resolution 10 gives a length of 2560; a point 6000 east of the left edge lands in
        /// column floor(2.34) = 2, which starts 5120 east of that edge.
        /// </summary>
        private Tile GetTile(int zoomLevelIndex, GeoPoint worldPoint, MapInfo mapInfo)
        {
            GeoBound maxBound = MaxBound ?? mapInfo.MaxBound;
            double resolution = mapInfo.Scales[zoomLevelIndex].ConvertToResolution(mapInfo.MapUnit);
            double length = this.TileSize * resolution;
            Tile t = new Tile();
            t.Width = t.Height = this.TileSize;
            t.Column = (int)Math.Floor((worldPoint.X - maxBound.UpperLeft.X) / length);
            t.Row = (int)Math.Floor((maxBound.UpperLeft.Y - worldPoint.Y) / length);
            t.Zoom = zoomLevelIndex;
            t.Scale = mapInfo.Scales[zoomLevelIndex];
            double startX = maxBound.UpperLeft.X + t.Column * length;
            double startY = maxBound.UpperLeft.Y - t.Row * length;
            t.Bound = new GeoBound(startX, startY, startX + length, startY - length);
            return t;
        }

        /// <summary>
        /// Falls back to the map's MaxBound when the overlay sets none; the same fallback is used
        /// in GetTile.
        /// </summary>
        private Collection<Tile> GetTilesForDrawing(MapInfo mapInfo, GeoBound drawingBound)
        {
            GeoBound maxBound = MaxBound ?? mapInfo.MaxBound;

            // Ensure no matrixes are drawn out of the map
            GeoBound rotatedBound = drawingBound.GetRotationToInclude(mapInfo.Rotation);
            if (rotatedBound.Disjoints(maxBound))
            {
                return new Collection<Tile>();
            }

            TileMatrix matrix = GetTileMatrix(maxBound, mapInfo.MapUnit, mapInfo.Scales);
            return matrix.Query(rotatedBound, mapInfo.CurrentScale).Tiles;
        }

        private void RepositionTile(TileContainer tile, MapInfo mapInfo)
        {
            // The current scale is derived from the visible bound and the screen size rather than
            // from the tile's zoom.
            var scale = GeoCommonHelper.GetScale(mapInfo.CurrentBound, new GeoSize(mapInfo.ScreenWidth, mapInfo.ScreenHeight), mapInfo.MapUnit);
            // The tile's own scale divided by the current one gives its drawn size. For example, a
            // tile from scale 2000 viewed at 1000 gives 2, so it is drawn twice as large.
            double relativeFactor = mapInfo.Scales[tile.Zoom] / scale;
            double mapUnitsPerPixel = scale.ConvertToResolution(mapInfo.MapUnit);
            // The offset of the tile's upper-left from the view's upper-left, in screen pixels at
            // the current resolution.
            var normalizedWorldX = (nfloat)((tile.Bound.UpperLeft.X - mapInfo.CurrentBound.UpperLeft.X) / mapUnitsPerPixel);
            var normalizedWorldY = (nfloat)((mapInfo.CurrentBound.UpperLeft.Y - tile.Bound.UpperLeft.Y) / mapUnitsPerPixel);

            CGAffineTransform transform = CGAffineTransform.MakeIdentity();
            transform.Scale((nfloat)relativeFactor, (nfloat)relativeFactor);
            transform.Translate(normalizedWorldX, normalizedWorldY);
            transform.Rotate((nfloat)mapInfo.Rotation);
            tile.Transform = transform;
            // The anchor is scaled by the inverse of the factor; a factor of 2 gives 0.25.
            tile.Layer.AnchorPoint = new CGPoint(0.5 / relativeFactor, 0.5 / relativeFactor);
        }

        private void RemoveTile(TileContainer tile)
        {
            // Cancel runs first; GetImageSourceAsync checks IsCanceled before caching a result.
            tile.Cancel();
            tile.RemoveFromSuperview();
            tile.Image = null;

            // Ghost views also pass through here, but they are not in activeTilesCache, so they
            // skip the removal and ghost cleanup below.
            if (this.activeTilesCache.Any(t => t.TileInfo.Equals(tile.TileInfo)))
            {
                this.activeTilesCache.Remove(tile);
                RemoveRelatedGhosts(tile);
            }
        }

        private void RemoveRelatedGhosts(TileContainer tempTile)
        {
            // Copied with ToList because ghosts may be removed from the dictionary inside the
            // loop.
            foreach (var ghost in this.ghostTilesCache.Where(i => i.Value.Any(t => t.Item1 == tempTile)).Select(i => i.Key).ToList())
            {
                var mask = ghost.MaskView;
                var tuple = this.ghostTilesCache[ghost].First(t => t.Item1 == tempTile);
                tuple.Item2.RemoveFromSuperview();

                // The pairing is forgotten only for a canceled tile. For a loaded tile it stays,
                // so DrawGhostTile will not open a new rectangle for that tile in this ghost.
                if (tempTile.IsCanceled)
                {
                    this.ghostTilesCache[ghost].Remove(tuple);
                }

                // A ghost whose mask has no rectangles left hides nothing useful, so its view and
                // entry are removed.
                if (!mask.Subviews.Any())
                {
                    this.ghostTilesCache.Remove(ghost);
                    this.RemoveTile(ghost);
                }
            }
        }

        /// <summary>
        /// Created lazily once and reused; removing it from Container is what triggers a refetch.
        /// </summary>
        private SingleTileContainer singleTile;

        private SingleTileContainer GetSingleTile(MapInfo mapInfo)
        {
            this.singleTile = this.singleTile ?? new SingleTileContainer();
            // Reached on the first single-tile draw, after InvalidateSingleTile, and after a
            // TileMode change clears Container.
            if (!Container.Subviews.Any(v => v == singleTile))
            {
                Container.AddSubview(this.singleTile);
                this.DrawSingleTile(mapInfo);
                this.singleTile.Update(mapInfo);
            }

            return singleTile;
        }

        private void InvalidateSingleTile()
        {
            var subView = Container.Subviews.FirstOrDefault(v => v == this.singleTile);
            if (subView != null)
            {
                subView.RemoveFromSuperview();
            }
        }

        private void DrawSingleTile(MapInfo mapInfo)
        {
            // One tile covers the whole drawing bound and drawing size at the current scale.
            Tile tile = new Tile();
            tile.Scale = mapInfo.CurrentScale;
            tile.Bound = mapInfo.DrawingBound;
            tile.Width = (int)mapInfo.DrawingSize.Width;
            tile.Height = (int)mapInfo.DrawingSize.Height;
            // The single-image fetch runs on the calling thread with no cancellation source. As
            // with a tile, a failure shows the no-data image until the next invalidation.
            try
            {
                this.singleTile.Image = GetImageSource(tile, mapInfo, null);
            }
            catch
            {
                this.singleTile.Image = noTileImageSource;
            }
        }
    }
}
