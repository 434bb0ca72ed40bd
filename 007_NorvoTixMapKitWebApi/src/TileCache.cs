/*
 * Defines a tile cache whose public Query, Save and Remove methods forward to overridable core
 * methods. Each storage kind therefore only supplies those cores and Clear. Name and ImageFormat,
 * which is PNG unless given, describe where and how a subclass stores tiles.
 */
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WebApi
{
    public abstract class TileCache
    {
        public TileCache()
            : this(string.Empty)
        {
        }

        public TileCache(string name)
            : this(name, ImageFormat.Png)
        {
        }

        public TileCache(string name, ImageFormat imageFormat)
        {
            Name = name;
            ImageFormat = imageFormat;
        }

        public ImageFormat ImageFormat { get; set; }
        public string Name { get; set; }

        public Collection<Tile> Query(GeoBound bound, double scale, TileMatrix tileMatrix)
        {
            return QueryCore(bound, scale, tileMatrix);
        }
        public void Save(Tile tile)
        {
            SaveCore(tile);
        }
        public void Remove(Tile tile)
        {
            RemoveCore(tile);
        }
        public void Remove(GeoBound bound, TileMatrix tileMatrix)
        {
            // The null checks run here rather than in the core, so overrides receive non-null
            // arguments.
            ValidatorHelper.CheckParameterIsNotNull(bound, "bound");
            ValidatorHelper.CheckParameterIsNotNull(tileMatrix, "tileMatrix");
            RemoveCore(bound, tileMatrix);
        }

        /// <summary>
        /// Clears all tile cache.
        /// </summary>
        public abstract void Clear();

        protected abstract Collection<Tile> QueryCore(GeoBound bound, double scale, TileMatrix tileMatrix);
        protected abstract void SaveCore(Tile tile);
        protected abstract void RemoveCore(Tile tile);
        protected virtual void RemoveCore(GeoBound bound, TileMatrix tileMatrix)
        {
            // Removing by bound walks every scale of the matrix, asks the matrix for the tiles it
            // returns for the bound at that scale, and removes each through Remove(Tile). One call
            // therefore clears that area at all zoom levels.
            foreach (var scale in tileMatrix.Scales)
            {
                var result = tileMatrix.Query(bound, scale);
                result.Tiles.ForEach(Remove);
            }
        }
    }
}
