/*
 * Keeps rendered tiles as image files on disk, one file per tile, laid out as
 * {directory}/{name}/{scale}/{column}/{row}.{extension}. Query asks the tile matrix for the tiles
 * covering a bound and attaches any image file already stored for each one. Save and Remove write
 * or delete the single file for one tile, and Clear deletes the cache's folder. Every tile path
 * comes from GetTileFileName, so saving, querying and removing agree on where a tile lives, and an
 * empty Directory falls back to the system temp folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.WebApi
{
    public class FileTileCache : TileCache
    {
        public FileTileCache()
            : this(string.Empty)
        {
            
        }

        public FileTileCache(string name)
            : this(name, Path.GetTempPath())
        {
        }
        public FileTileCache(string name, string directory)
            : this(name, directory, ImageFormat.Png)
        {
        }
        public FileTileCache(string name, string directory, ImageFormat imageFormat)
            : base(name, imageFormat)
        {
            Directory = directory;
        }
        public string Directory { get; set; }

        public override void Clear()
        {
            try
            {
                // Uses the same root as GetTileFileName, so Clear works on the same folder the
                // tiles were written to.
                var cacheDirectory = Path.Combine(string.IsNullOrEmpty(Directory) ? Path.GetTempPath() : Directory, Name ?? string.Empty);
                if (System.IO.Directory.Exists(cacheDirectory))
                {
                    // Without a name the tiles lie in the directory itself, under {scale}/{column}/{row}: only their scale folders are removed.
                    var ownDirectories = string.IsNullOrEmpty(Name)
                        ? System.IO.Directory.GetDirectories(cacheDirectory).Where(d => double.TryParse(Path.GetFileName(d), NumberStyles.Float, CultureInfo.InvariantCulture, out var scale) && scale.ToString("F6", CultureInfo.InvariantCulture) == Path.GetFileName(d)).ToArray()
                        : new[] { cacheDirectory };
                    foreach (var ownDirectory in ownDirectories)
                    {
                        System.IO.Directory.Delete(ownDirectory, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a file that is held open, is written to the console and
                // swallowed, so Clear does not throw.
                Console.WriteLine(e);
            }
        }

        protected override Collection<Tile> QueryCore(GeoBound bound, double scale, TileMatrix tileMatrix)
        {
            var result = tileMatrix.Query(bound, scale);
            foreach (var tile in result.Tiles)
            {
                // The offsets compare each tile's corners with the requested bound. When both
                // corners match within 1e-6, the request covers exactly one tile, as in an XYZ
                // tile request, and only that tile is returned.
                var offsetToUpperLeft = tile.Bound.UpperLeft - bound.UpperLeft;
                var offsetToLowerRight = tile.Bound.LowerRight - bound.LowerRight;
                var path = GetTileFileName(Directory, Name, tile, ImageFormat);
                // A missing file leaves Image null, which MapModel treats as a tile still to be
                // rendered and saved.
                if (File.Exists(path))
                {
                    tile.Image = new GeoImage(path);
                }
                if (Math.Abs(offsetToUpperLeft.X) < 1e-6 && Math.Abs(offsetToUpperLeft.Y) < 1e-6
                    && Math.Abs(offsetToLowerRight.X) < 1e-6 && Math.Abs(offsetToLowerRight.Y) < 1e-6)
                {
                    return new Collection<Tile>() { tile };
                }
            }
            return result.Tiles;
        }

        protected override void RemoveCore(Tile tile)
        {
            ValidatorHelper.CheckParameterIsNotNull(tile, "tile");
            var tileFilePath = GetTileFileName(Directory, Name, tile, ImageFormat);
            if (File.Exists(tileFilePath)) File.Delete(tileFilePath);
        }

        protected override void SaveCore(Tile tile)
        {
            ValidatorHelper.CheckParameterIsNotNull(tile, "tile");
            var tileFilePath = GetTileFileName(Directory, Name, tile, ImageFormat);
            try
            {
                // An old file is deleted first, and the column folder is created if it is absent.
                // Failures are logged to the console rather than thrown, and MapModel calls Save
                // from a background task where nothing awaits it.
                if (File.Exists(tileFilePath)) File.Delete(tileFilePath);
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(tileFilePath))) System.IO.Directory.CreateDirectory(Path.GetDirectoryName(tileFilePath));
                tile.Image?.Save(tileFilePath, ImageFormat);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private static string GetTileFileName(string cacheDirectory, string cacheId, Tile tile, ImageFormat imageFormat)
        {
            if (string.IsNullOrEmpty(cacheDirectory)) cacheDirectory = Path.GetTempPath();
            if (string.IsNullOrEmpty(cacheId)) cacheId = string.Empty;
            // Example: directory /tmp, name "roads", scale 1234.5, column 3, row 7 and PNG give
            // /tmp/roads/1234.500000/3/7.png. The fixed F6 invariant-culture scale keeps the
            // folder name the same across cultures.
            return Path.Combine(cacheDirectory, cacheId, tile.Scale.ToString("F6", CultureInfo.InvariantCulture), tile.Column.ToString(), string.Format("{0}.{1}", tile.Row, ImageFormatToFileExtension(imageFormat)));
        }

        private static string ImageFormatToFileExtension(ImageFormat imageFormat)
        {
            // Formats not listed below fall back to the png extension.
            var extension = "png";
            if (imageFormat.Equals(ImageFormat.Bmp))
            {
                extension = "bmp";
            }
            else if (imageFormat.Equals(ImageFormat.MemoryBmp))
            {
                extension = "BMP";
            }
            else if (imageFormat.Equals(ImageFormat.Wmf))
            {
                extension = "emf";
            }
            else if (imageFormat.Equals(ImageFormat.Gif))
            {
                extension = "gif";
            }
            else if (imageFormat.Equals(ImageFormat.Jpeg))
            {
                extension = "jpeg";
            }
            else if (imageFormat.Equals(ImageFormat.Tiff))
            {
                extension = "tiff";
            }
            else if (imageFormat.Equals(ImageFormat.Exif))
            {
                extension = "exif";
            }
            else if (imageFormat.Equals(ImageFormat.Icon))
            {
                extension = "ico";
            }
            return extension;
        }
    }
}
