using System;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WebApi
{
    /// <summary>
    /// Provides method for rendering layers
    /// </summary>
    public class MapModel : IKey
    {
        /// <summary>
        /// Layers are only drawn through this group, either straight into the renderer or per tile
        /// when a cache is set.
        /// </summary>
        private readonly LayerGroup layerGroup;
        private TileMatrix tileMatrix;
        private TileMatrix tempTileMatrix;
        private DateTime lastDrawnTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapModel" /> class.
        /// </summary>
        public MapModel()
            : this(GeoUnit.Degree)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapModel" /> class.
        /// </summary>
        /// <param name="mapUnit">The geographical unit of map.</param>
        public MapModel(GeoUnit mapUnit)
            : this(mapUnit, new System.Collections.Generic.List<Layer>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MapModel" /> class.
        /// </summary>
        /// <param name="mapUnit">The geographical unit of map.</param>
        /// <param name="layers">Layers to be rendered.</param>
        public MapModel(GeoUnit mapUnit, System.Collections.Generic.IEnumerable<Layer> layers)
        {
            MapUnit = mapUnit;
            layerGroup = new LayerGroup(layers);
            ThrowError = false;
            IsInUsing = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this model is in using.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in using; otherwise, <c>false</c>.
        /// </value>
        public bool IsInUsing { get; set; }

        /// <summary>
        /// Gets the layers to be rendered.
        /// </summary>
        /// <value>The layers.</value>
        public KeyedCollection<Layer> Layers
        {
            get { return layerGroup.Layers; }
        }

        /// <summary>
        /// Gets or sets the geographical unit of map.
        /// </summary>
        /// <value>
        /// The geographical unit of map.
        /// </value>
        public GeoUnit MapUnit { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to throw error while rendering.
        /// </summary>
        /// <value>
        /// <c>true</c> if throw error while rendering; otherwise, <c>false</c>.
        /// </value>
        public bool ThrowError { get; set; }

        /// <summary>
        /// Gets or sets the tile cache.
        /// </summary>
        /// <value>The tile cache.</value>
        public TileCache TileCache { get; set; }

        /// <summary>
        /// Gets or sets the tile matrix.
        /// </summary>
        /// <value>The tile matrix.</value>
        public TileMatrix TileMatrix
        {
            // With no matrix set, the getter builds one from the full extent of MapUnit the first
            // time it is read and keeps it. Changing MapUnit later does not rebuild it.
            get
            {
                if (tileMatrix != null) return tileMatrix;
                return tempTileMatrix ?? (tempTileMatrix = new TileMatrix(GeoCommonHelper.GetMaxBound(MapUnit), MapUnit));
            }
            set { tileMatrix = value; }
        }

        /// <summary>
        /// Closes this layer.
        /// </summary>
        public void Close()
        {
            layerGroup.Close();
        }

        /// <summary>
        /// Renders the layers in the specified renderer.
        /// </summary>
        /// <param name="renderer">The renderer to render map.</param>
        public void Draw(Renderer renderer)
        {
            DrawCore(renderer);
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <param name="bound">The bound to be gotten.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <returns>Image.</returns>
        public virtual GeoImage GetImage(GeoBound bound, int width, int height)
        {
            System.Drawing.Bitmap image;
            GdiPlusRenderer renderer;
            try
            {
                image = new System.Drawing.Bitmap(width, height);
                renderer = new GdiPlusRenderer(image, bound, MapUnit);
                renderer.Open();
            }
            catch
            {
                // Drawing ends the model's use (DrawCore); with no drawing it ends here.
                IsInUsing = false;
                throw;
            }
            // DrawCore sets IsInUsing back to false and records the draw time, so the pool can
            // reuse this model and time its idleness.
            Draw(renderer);
            renderer.Close();
            return new GeoImage(image);
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetKey()
        {
            return Name;
        }

        /// <summary>
        /// This is the time since the last draw finished. Before any draw, lastDrawnTime is
        /// default(DateTime), so the duration is very large.
        /// </summary>
        public TimeSpan GetSuspendedDuration()
        {
            return DateTime.Now - lastDrawnTime;
        }

        /// <summary>
        /// Opens this layer.
        /// </summary>
        public void Open()
        {
            layerGroup.Open();
        }

        #region Draw Methods

        /// <summary>
        /// Renders the layers in the specified renderer.
        /// </summary>
        /// <param name="renderer">The renderer to render map.</param>
        /// <exception cref="System.ArgumentNullException">renderer</exception>
        protected virtual void DrawCore(Renderer renderer)
        {
            // The flag stays true during the draw so that MapModelManager neither hands this model
            // out nor closes it mid-draw.
            IsInUsing = true;
            try
            {
                if (TileCache == null)
                {
                    layerGroup.Draw(renderer);
                }
                else
                {
                    TileCacheDraw(renderer);
                }
            }
            catch (Exception e)
            {
                // With ThrowError false, the error is replaced by the NoData image over the whole
                // output, and the request still gets an image.
                if (ThrowError) throw;
                DrawException(renderer, e);
            }
            finally
            {
                // This runs in finally, so the draw time and the release of the model are recorded
                // even when rendering throws.
                lastDrawnTime = DateTime.Now;
                IsInUsing = false;
            }
        }

        /// <summary>
        /// Draw exception.
        /// </summary>
        /// <param name="renderer">The renderer.</param>
        /// <param name="e">Exception.</param>
        /// <exception cref="System.ArgumentNullException">renderer</exception>
        protected virtual void DrawException(Renderer renderer, Exception e)
        {
            ValidatorHelper.CheckParameterIsNotNull(renderer, "renderer");
            // The resource image is disposed after it is drawn.
            var image = Properties.Resources.NoData;
            try
            {
                renderer.DrawImage(new GeoImage(image), new ScreenCoordinateF(0, 0), new GeoSize(renderer.Width, renderer.Height));
            }
            finally
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// Cached tiles are drawn as they are. Missing tiles are rendered with the layers at tile
        /// size and bound, drawn at their upper-left corner, then handed to the cache.
        /// </summary>
        private void TileCacheDraw(Renderer renderer)
        {
            var tiles = TileCache.Query(renderer.RenderBound, renderer.RenderScale, TileMatrix);
            foreach (var tile in tiles)
            {
                if (tile.Image != null)
                {
                    renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft));
                }
                else
                {
                    var image = new System.Drawing.Bitmap(tile.Width, tile.Height);
                    var tileRenderer = new GdiPlusRenderer(image, tile.Bound, renderer.RenderUnit);
                    tileRenderer.Open();
                    layerGroup.Draw(tileRenderer);
                    tileRenderer.Close();

                    tile.Image = new GeoImage(image);
                    renderer.DrawImage(tile.Image, new GeoPoint(tile.Bound.UpperLeft));

                    // The save is started on a task and not awaited, so the response does not wait
                    // for the disk write.
                    System.Threading.Tasks.Task.Factory.StartNew(() => { this.TileCache.Save(tile); });
                }
            }
        }

        #endregion 
    }
}
