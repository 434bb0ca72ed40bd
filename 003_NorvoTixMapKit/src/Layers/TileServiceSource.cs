using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Base for sources that build a view image from fixed-size square tiles. Fetched tiles are
    /// kept in an in-memory cache keyed by column, row and zoom.
    /// </summary>
    public abstract class TileServiceSource : ServiceSource
    {
        #region Fields

        private MemoryCache<GeoImage> imageCache;
        private int tileWidth;
        private int tileHeight;
        private readonly TileMatrix matrix;

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new instance of the <see cref="TileServiceSource"/> class with the default tile width and tile height of 256.
        /// </summary>
        protected TileServiceSource()
        {
            // The tile size must be set before GetTileMatrix runs, because derived classes build
            // their matrix from TileWidth and TileHeight. The matrix is built once, so changing
            // the size later does not resize it.
            TileWidth = 256;
            TileHeight = 256;
            imageCache = new MemoryCache<GeoImage>();
            // This calls a virtual method from the constructor, so the override runs before any
            // field initializers or constructor body of the derived class.
            matrix = GetTileMatrix();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the tile width.
        /// </summary>
        public int TileWidth
        {
            get { return tileWidth; }
            set { tileWidth = value; }
        }

        /// <summary>
        /// Get or set the tile height.
        /// </summary>
        public int TileHeight
        {
            get { return tileHeight; }
            set { tileHeight = value; }
        }

        /// <summary>
        /// Get the tile matrix instance.
        /// </summary>
        public TileMatrix Matrix
        {
            get { return matrix; }
        }

        /// <summary>
        /// Get or set the capability of tile cache, it determines how many tiles to be cached. If you want to disable cache, set this property to value 0.
        /// </summary>
        public int TileCacheCapability
        {
            get { return imageCache.MaxCapacity; }
            set
            {
                imageCache.MaxCapacity = value;
                // Tiles cached before are dropped, so each later draw fetches its tiles and releases them.
                if (value == 0)
                {
                    imageCache.Clear();
                }
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Get or set the image cache which contains different tiles.
        /// </summary>
        protected MemoryCache<GeoImage> ImageCache
        {
            get { return imageCache; }
            set { imageCache = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the request Uri by the specified tile.
        /// </summary>
        /// <param name="tile">Specifies the tile. </param>
        /// <returns>Returns the request Uri.</returns>
        public Uri GetRequestingUri(Tile tile)
        {
            return GetRequestingUri(tile.Row, tile.Column, tile.Zoom);
        }

        /// <summary>
        /// Get the image with the specified drawing bound and image size and optionally sets a System.Threading.CancellationTokenSource for the task.
        /// </summary>
        /// <param name="drawingBound">Specifies the bound to draw.</param>
        /// <param name="imageWidth">Specifies the image width.</param>
        /// <param name="imageHeight">Specifies the image height.</param>
        /// <param name="cancellationTokenSource">A System.Threading.CancellationTokenSource that can be used to cancel the task.</param>
        /// <returns>Returns the image.</returns>
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // The scale comes from the bound and the pixel size. The matrix then picks the tiles
            // at the zoom level that matches that scale.
            var drawingScale = GeoCommonHelper.GetScale(drawingBound, new GeoSize(imageWidth, imageHeight), Matrix.Unit);
            var matrixResult = Matrix.Query(drawingBound, drawingScale);
            // A single tile is fetched on the calling thread, which avoids the overhead of
            // Parallel.ForEach. With zero tiles nothing is fetched, and the merged image is empty.
            if (matrixResult.Tiles.Count == 1)
            {
                SetTileImgeAndCheck(matrixResult.Tiles[0], cancellationTokenSource);
            }
            else if (matrixResult.Tiles.Count > 1)
            {
                // Tiles are fetched concurrently. Each call catches its own failure and stores a
                // placeholder image on the tile, so one failing tile does not abort the others.
                System.Threading.Tasks.Parallel.ForEach(matrixResult.Tiles, tile => SetTileImgeAndCheck(tile, cancellationTokenSource));
            }
            // Only the first tile error is reported on the returned image. Other tiles may have
            // failed as well.
            var firstError = matrixResult.Tiles.FirstOrDefault(t => t.Image?.Error != null)?.Image?.Error;
            var image = MergeTileImages(matrixResult).ClipTo(drawingBound, imageWidth, imageHeight);
            image.Error = firstError;
            return image;
        }

        /// <summary>
        /// Merge all tile images to a single image
        /// </summary>
        /// <param name="matrixResult">Specifies the tile matrix result.</param>
        /// <returns>Returns the single image.</returns>
        protected GeoImage MergeTileImages(TileMatrixResult matrixResult)
        {
            // The canvas covers the union of all tiles, so it is usually larger than the view.
            // ClipTo trims it to the requested bound afterwards.
            var rawImage = new GeoImage(matrixResult.TilesWidth, matrixResult.TilesHeight);
            rawImage.Bound = matrixResult.TilesBound;
            using (Renderer renderer = Renderer.Open(rawImage, matrixResult.TilesBound, GeoUnit.Meter))
            {
                for (int i = 0; i < matrixResult.Tiles.Count; i++)
                {
                    var tile = matrixResult.Tiles[i];
                    try
                    {
                        // A tile may carry the no-image placeholder together with an error. It is
                        // still drawn, and the error is copied onto the merged image. A fetch that
                        // returned no stream leaves tile.Image null, and that tile is skipped.
                        if (tile.Image == null)
                        {
                            continue;
                        }
                        if (tile.Image.Error != null)
                        {
                            rawImage.Error = tile.Image.Error;
                        }
                        renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft), new GeoSize(tile.Width, tile.Height));
                    }
                    finally
                    {
                        // A capacity of 0 means tiles are not cached. The image is disposed here
                        // so each fetched tile is released once it has been drawn. With caching
                        // on, the cache owns the images, so they are left alive.
                        if (imageCache.MaxCapacity == 0)
                        {
                            tile.Image?.Dispose();
                            tile.Image = null;
                        }
                    }
                }
                renderer.Close();
            }
            return rawImage;
        }

        /// <summary>
        /// Save the data source as xml element.
        /// </summary>
        /// <returns>Returns the the data source as xml element.</returns>
        public override XElement SaveAsXml()
        {
            var element = base.SaveAsXml();
            StorageHelper.AppendInt(element, "TileHeight", TileHeight);
            StorageHelper.AppendInt(element, "TileWidth", TileWidth);
            return element;
        }

        /// <summary>
        /// Load the data source from xml element.
        /// </summary>
        /// <param name="state">Specifies the xml element</param>
        public override void LoadFromXml(XElement state)
        {
            // The base state is read first, then the tile size. The tile matrix is not rebuilt, so
            // a loaded size does not change tiling for this instance.
            base.LoadFromXml(state);
            TileWidth = StorageHelper.ReadInt(state, "TileWidth");
            TileHeight = StorageHelper.ReadInt(state, "TileHeight");
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Get the request Uri by the specified row index, column index and zoom level.
        /// </summary>
        /// <param name="row">Specifies the row index.</param>
        /// <param name="column">Specifies the column index.</param>
        /// <param name="zoom">Specifies the zoom level.</param>
        /// <returns>Return the request Uri.</returns>
        public abstract Uri GetRequestingUri(int row, int column, int zoom);

        /// <summary>
        /// Get the <see cref="TileMatrix"/> instance. This method will be called only once at the time of initialization.
        /// For performance considerations, you must ensure that the method always returns the same result.
        /// If you override the <see cref="GetTileMatrix"/> in a derived class, it is not necessary to call the base class implementation.
        /// </summary>
        /// <returns>Returns the tile matrix used by <see cref="GetImageToDraw"/>.</returns>
        protected abstract TileMatrix GetTileMatrix();

        #endregion

        #region Private Methods

        /// <summary>
        /// Set the tile image and optionally sets a CancellationTokenSource for the task.
        /// </summary>
        /// <param name="tile">Specifies the tile.</param>
        /// <param name="cancellationTokenSource">A System.Threading.CancellationTokenSource that can be used to cancel the task.</param>
        private void SetTileImgeAndCheck(Tile tile, CancellationTokenSource cancellationTokenSource)
        {
            // Any failure, including cancellation, becomes a placeholder image that carries the
            // exception, rather than propagating out.
            try
            {
                tile.Image = GetTileImage(tile, cancellationTokenSource);
            }
            catch (Exception error)
            {
                tile.Image = new GeoImage(GetNoImageStream()) { Error = error };
            }
        }

        /// <summary>
        /// Get the tile image by the specified tile and a System.Threading.CancellationTokenSource that can be used to cancel the task.
        /// </summary>
        /// <param name="tile">Specifies the tile.</param>
        /// <param name="cancellationTokenSource">A System.Threading.CancellationTokenSource that can be used to cancel the task.</param>
        /// <returns>Returns the image.</returns>
        private GeoImage GetTileImage(Tile tile, CancellationTokenSource cancellationTokenSource)
        {
            // The token is checked before the cache lookup and again after the download, so a
            // cancelled request neither starts a fetch nor stores a late result.
            cancellationTokenSource?.Token.ThrowIfCancellationRequested();
            var image = imageCache.Query(tile.Column, tile.Row, tile.Zoom);
            if(image==null)
            {
                var requestingUri = GetRequestingUri(tile);
                var result = GetStreamFormUri(requestingUri);
                if(result.Error!=null)
                {
                    // Service errors are rethrown so that SetTileImgeAndCheck can turn them into a
                    // placeholder with the error attached.
                    throw result.Error;
                }
                cancellationTokenSource?.Token.ThrowIfCancellationRequested();
                // A null stream without an error leaves image null, and nothing is cached for that
                // tile.
                if(result.Stream!=null)
                {
                    image = new GeoImage(result.Stream);
                    imageCache.Add(tile.Column, tile.Row, tile.Zoom, image);
                }
            }
            return image;
        }


        /// <summary>
        /// Get the  stream which is shown in tiled image when request tile error.
        /// </summary>
        /// <returns>Returns the stream of no image.</returns>
        internal static Stream GetNoImageStream()
        {
            var stream = PlatformSharedHelper.GetManifestResourceStream("NorvoTix.MapKit.Resources.Images.no-image.png");
            // The stream is rewound so the image decoder always reads from the first byte.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        #endregion
    }

}
