/*
 * Draws a map area from fixed-size tiles. GetImageToDraw asks the tile matrix which tiles cover
 * the bound at the matching scale and fetches each tile's image. Each image comes from the memory
 * cache or from the subclass's GetRequestingUri plus GetStreamFormUri. The tiles are merged onto
 * one canvas spanning their combined bound, which is then clipped to the requested bound and pixel
 * size. A tile that fails becomes a placeholder image carrying its exception. The first such
 * error, or else the merged image's error, is reported on the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示使用瓦片矩阵进行显示的数据源。
    /// </summary>
    public abstract class TileServiceSource : ServiceSource
    {
        /// <summary>
        /// Keyed by column, row and zoom, as in the Query and Add calls in GetTileImage. Its
        /// MaxCapacity also decides whether MergeTileImages frees tile images.
        /// </summary>
        private MemoryCache<GeoImage> imageCache;

        /// <summary>
        /// 初始化 <see cref="TileServiceSource"/> 类的新实例。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected TileServiceSource()
        {
            TileWidth = 256;
            TileHeight = 256;
            imageCache = new MemoryCache<GeoImage>();
            // GetTileMatrix is a virtual call made from the base constructor, so an override runs
            // before the subclass constructor body. It can rely only on static state and on the
            // tile size set just above. The readonly matrix is built once, here.
            this.matrix = this.GetTileMatrix();
        }

        /// <summary>
        /// 获取或设置获取瓦片的宽度
        /// </summary>
        public int TileWidth { get; set; }

        /// <summary>
        /// 获取或设置获取瓦片的高度。
        /// </summary>
        public int TileHeight { get; set; }

        /// <summary>
        /// 设置获取一个包含
        /// <see cref="TileCacheCapability"/> 可以缓存的图像数的参数化值。
        /// </summary>
        /// <returns>
        /// 一个 <see cref="TileCacheCapability"/>。
        /// </returns>
        public int TileCacheCapability
        {
            get
            {
                return this.imageCache.MaxCapacity;
            }

            set
            {
                // Setting 0 makes MergeTileImages dispose and clear every tile image after drawing
                // it.
                this.imageCache.MaxCapacity = value;
            }
        }

        /// <summary>
        /// 获取或设置用于缓存的属性。
        /// </summary>
        /// <value>
        /// <see cref="MemoryCache{T}"/> 类型的值。
        /// </value>
        protected MemoryCache<GeoImage> ImageCache
        {
            get
            {
                return this.imageCache;
            }

            set
            {
                // Later lookups, adds and the MaxCapacity checks all go to whichever instance is
                // set here. BingMapsSource clears it when MapsType changes.
                this.imageCache = value;
            }
        }

        /// <summary>
        /// 获取 <see cref="TileServiceSource"/> 的瓦片矩阵。
        /// </summary>
        /// <value>
        /// 一个 <see cref="TileMatrix"/>。
        /// </value>
        public TileMatrix Matrix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.matrix; }
        }

        /// <summary>
        /// 获取图像的 URI。
        /// </summary>
        /// <param name="row">一个瓦片的行号</param>
        /// <param name="column">一个瓦片的列号</param>
        /// <param name="zoom">一个级别</param>
        /// <returns>一个资源标识符</returns>
        public abstract Uri GetRequestingUri(int row, int column, int zoom);

        /// <summary>
        /// 获取图像的 URI。
        /// </summary>
        /// <param name="tile">一个瓦片</param>
        /// <returns>一个资源标识符</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Uri GetRequestingUri(Tile tile)
        {
            // Passes row, column and zoom in that order. BingMapsSource's override uses column as
            // the quadkey's X and row as its Y.
            return this.GetRequestingUri(tile.Row, tile.Column, tile.Zoom);
        }

        /// <summary>
        /// 获取要在指定范围上绘制的文件图像。
        /// </summary>
        /// <param name="drawingBound">一个范围。</param>
        /// <param name="imageWidth">图像的宽度。</param>
        /// <param name="imageHeight">图像的高度。</param>
        /// <param name="cancellationTokenSource">用于取消绘制转储，创建图像的取消令牌</param>
        /// <returns>一个图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            var scale = GeoCommonHelper.GetScale(drawingBound, new GeoSize(imageWidth, imageHeight), this.Matrix.Unit);

            // The scale from the bound and pixel size is handed to the matrix, which snaps it to a
            // level. BingMapsSource raises level 0 to level 1 through the GottenSnappedScale
            // event.
            var matrixResult = this.Matrix.Query(drawingBound, scale);

            // A single tile is fetched on the calling thread. Several tiles are fetched in
            // parallel. With no tiles, nothing is fetched, but the merge and clip still run.
            if (matrixResult.Tiles.Count == 1)
            {
                this.GetTileImageToDraw(matrixResult.Tiles[0], cancellationTokenSource);
            }
            else if (matrixResult.Tiles.Count > 1)
            {
                // GetTileImageToDraw catches every exception per tile, so one failed or cancelled
                // tile does not stop the others or surface through Parallel.ForEach.
                Parallel.ForEach(matrixResult.Tiles, tile => this.GetTileImageToDraw(tile, cancellationTokenSource));
            }

            var mergeImage = this.MergeTileImages(matrixResult);
            var cropImage = mergeImage.ClipTo(drawingBound, imageWidth, imageHeight);
            // When TileCacheCapability is 0, the merge has already set every tile.Image to null.
            // The search then finds nothing and falls back to mergeImage.Error, which holds the
            // last tile error drawn.
            cropImage.Error = matrixResult.Tiles.FirstOrDefault(t => t.Image?.Error != null)?.Image.Error ?? mergeImage.Error;

            return cropImage;
        }

        /// <summary>
        /// 将一组瓦片图像合并为一个。
        /// </summary>
        /// <param name="matrixResult">瓦片结果</param>
        /// <returns>一个图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected GeoImage MergeTileImages(TileMatrixResult matrixResult)
        {
            // The canvas has the pixel size and bound of all queried tiles together, so it usually
            // extends beyond drawingBound until ClipTo trims it.
            var image = new GeoImage(matrixResult.TilesWidth, matrixResult.TilesHeight);
            image.Bound = matrixResult.TilesBound;
            using (var renderer = Renderer.Open(image, matrixResult.TilesBound, GeoUnit.Meter))
            {
                for (var i = 0; i < matrixResult.Tiles.Count; i++)
                {
                    var tile = matrixResult.Tiles[i];
                    try
                    {
                        // Reaching continue still runs the finally block. Tiles whose stream came
                        // back null carry no image and are skipped.
                        if (tile.Image == null)
                            continue;
                        // Each error overwrites the previous one, so the merged image keeps the
                        // last tile error in list order.
                        if (tile.Image.Error != null)
                            image.Error = tile.Image.Error;
                        // Each tile is placed at its bound's upper-left corner and drawn at its
                        // own pixel width and height.
                        renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft), new GeoSize(tile.Width, tile.Height));
                    }
                    finally
                    {
                        // 铺片默认没有缓存，手工释放每片图像，可以减少打开铺片数据源时的内存占用。也可以在出现内存不足异常时作为处理方案。
                        if (this.imageCache.MaxCapacity == 0)
                        {
                            tile.Image?.Dispose();
                            tile.Image = null;
                        }
                    }
                }
                renderer.Close();
            }

            return image;
        }

        /// <summary>
        /// 将当前数据源状态存储为一个可序列化的对象结构。
        /// </summary>
        /// <returns>一个<see cref="XElement"/>。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            var xml = base.SaveAsXml();
            xml.SetValue("TileHeight", this.TileHeight);
            xml.SetValue("TileWidth", this.TileWidth);
            // The key names must match those read in LoadFromXml.
            return xml;
        }

        /// <summary>
        /// 从可序列化的状态中加载。
        /// </summary>
        /// <param name="state">一个状态</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.TileWidth = state.GetValue<int>("TileWidth");
            // Only the properties change here. The matrix built in the constructor keeps its tile
            // size.
            this.TileHeight = state.GetValue<int>("TileHeight");
        }

        #region 私有方法

        /// <summary>
        /// 获取要在指定范围上绘制的瓦片图像。
        /// </summary>
        /// <param name="tile">一个瓦片。</param>
        /// <param name="cancellationTokenSource">CancellationToken </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetTileImageToDraw(Tile tile, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                tile.Image = this.GetTileImage(tile, cancellationTokenSource);
            }
            catch (Exception exception)
            {
                // This also catches the cancellation from GetTileImage and stream errors it
                // rethrows. The tile then shows the embedded no-image picture and keeps the
                // exception for GetImageToDraw.
                tile.Image = new GeoImage(UnknowTile()) { Error = exception };
            }
        }

        /// <summary>
        /// 获取要在指定范围上绘制的瓦片图像。
        /// </summary>
        /// <param name="tile">一个瓦片。</param>
        /// <param name="cancellationTokenSource">CancellationToken </param>
        /// <returns>一个图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private GeoImage GetTileImage(Tile tile, CancellationTokenSource cancellationTokenSource)
        {
            // Checked before the cache lookup so a cancelled draw stops early.
            cancellationTokenSource?.Token.ThrowIfCancellationRequested();
            GeoImage tileImage = this.imageCache.Query(tile.Column, tile.Row, tile.Zoom);
            if (tileImage == null)
            {
                var requestingUri = this.GetRequestingUri(tile);
                var stream = this.GetStreamFormUri(requestingUri);

                if (stream.Error != null)
                    throw stream.Error;

                // Checked again after the download and before decoding, so an image fetched for a
                // cancelled draw is never added to the cache.
                cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                // A null stream with no error leaves tileImage null. Nothing is cached, so the
                // tile is requested again on the next draw.
                if (stream.Stream != null)
                {
                    tileImage = new GeoImage(stream.Stream);
                    this.imageCache.Add(tile.Column, tile.Row, tile.Zoom, tileImage);
                }
            }

            return tileImage;
        }

        /// <summary>
        /// 获取未知的瓦片。
        /// </summary>
        /// <returns>一个图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Stream UnknowTile()
        {
            string imageName = "NorvoTix.MapKit.Resources.Images.no-image.png";
            var stream = PlatformSharedHelper.GetResourceStream(imageName);
            // Rewinds to the start so that building the GeoImage reads the whole resource.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        #endregion
        
        #region 字段

        /// <summary>
        /// 返回瓦片矩阵。
        /// </summary>
        /// <returns>一个封装了 <see cref="TileMatrix"/> 的变量。</returns>
        protected abstract TileMatrix GetTileMatrix();

        /// <summary>
        /// 缓存瓦片的作用范围。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TileMatrix matrix;

        #endregion
    }
}
