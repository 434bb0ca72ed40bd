/*
 * Opens a GeoTIFF with LibTiff.Net and serves it as a raster layer. OpenCore reads the size, the
 * strip or tile layout, the photometric value, the geo keys and the list of differently sized
 * directories, and works out a world file, so GetBoundCore and GetImageToDraw need the source
 * opened first. GetImageToDraw clips the requested bound to the image. It then either picks the
 * pyramid level nearest the requested scale or reads the base image by strips, by a whole-image
 * RGBA buffer (photometric value 3) or by raw tiles in two-by-two blocks. The TIFF handle, its
 * current directory and the rgbaArray buffer are shared across calls, and every path resamples to
 * the requested output width.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Runtime.CompilerServices;
    using Geometries;
    using Symbologies;
    using Utilities;
    using System.Drawing.Imaging;
    using BitMiracle.LibTiff.Classic;

    /// <summary>
    /// Represents a GeoTIFF image.
    /// </summary>
    public class GeoTiffSource : RasterSource
    {
        private string filePath;
        private WorldFile worldFile;
        /// <summary>
        /// Bytes per output pixel in the strip reader: blue, green, red and alpha.
        /// </summary>
        private int imageByteCount_Bgra32 = 4;
        private int tileCount;
        private int imageWidth;
        private int imageHeight;
        private int planarConfig;
        /// <summary>
        /// The strip reader allocates this as imageWidth by varRowsPerStrip pixels and the
        /// whole-image reader as imageWidth by imageHeight; each keeps an existing buffer when one
        /// is already set.
        /// </summary>
        private int[] rgbaArray;
        /// <summary>
        /// Set equal to the image size in OpenCore; the whole-image reader re-reads the raster when
        /// these differ from imageWidth and imageHeight.
        /// </summary>
        private int buffTileWidth;
        private int buffTileHeight;
        private GeoBound inputWorldBound;
        private Tiff image;
        private string worldFilePath;
        private bool tiled;
        private int varRowsPerStrip;
        private int sampleSize;
        private int photo;
        /// <summary>
        /// Maps a directory index to the full pixel size of that pyramid level, with one entry per
        /// distinct width.
        /// </summary>
        private Dictionary<short, ScreenBoundF> imageLevels;
        private short imageLevelAmount;
        private int epsg;
        private int varTileWidth;
        private int varTileDepth;
        private int varTileHeight;
        private long[] varTileOffsetArray;
        private long[] varTilesByteCountsArray;
        private short varSamplesPerPixel;
        private int captureImageWidth;
        private int captureImageHeight;
        private long fileLength;

        /// <summary>
        /// Static, so it is shared by every instance; it serializes drawing onto the shared block
        /// renderer in DrawWholeImageWithTasks.
        /// </summary>
        private static object _captureImageLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoTiffSource"/> class.
        /// </summary>
        /// <param name="imageFilePath">The file path of a GeoTIFF image file to be opened.</param>
        public GeoTiffSource(string imageFilePath)
        {
            // Defaults used until OpenCore runs. The path is stored as given, without the
            // expansion the FilePath setter applies.
            this.tiled = false;
            this.varRowsPerStrip = 0;
            this.planarConfig = 1;
            this.filePath = imageFilePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoTiffSource"/> class.
        /// </summary>
        /// <remarks>
        /// <para>In this constructor, it's need to specify a image file path and a ESRI world file (also known as world file) path.</para>
        /// </remarks>
        /// <param name="imageFilePath">The file path of a GeoTIFF image file to be opened.</param>
        /// <param name="worldFilePath">The file path of a ESRI World File </param>
        public GeoTiffSource(string imageFilePath, string worldFilePath)
        {
            this.tiled = false;
            this.varRowsPerStrip = 0;
            this.planarConfig = 1;
            this.filePath = imageFilePath;
            // GetWorldFile reads the world file from this path; if the file does not exist, the
            // embedded GeoTIFF tags are used instead.
            this.worldFilePath = worldFilePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoTiffSource"/> class.
        /// </summary>
        /// <param name="imageFilePath">The file path of a GeoTIFF image file to be opened.</param>
        /// <param name="imageWorldBound">The bound of an image in world coordinate.</param>
        public GeoTiffSource(string imageFilePath, GeoBound imageWorldBound)
        {
            this.tiled = false;
            this.varRowsPerStrip = 0;
            this.planarConfig = 1;
            this.filePath = imageFilePath;
            // A bound given here takes precedence over any world file or embedded tags in
            // GetWorldFile.
            this.inputWorldBound = imageWorldBound;
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            set
            {
                this.filePath = value;

                // Null or empty becomes an empty string. A path with no colon is treated as
                // relative and made absolute against the current directory, while a path such as
                // C:\maps\a.tif is kept as it is.
                if (!string.IsNullOrEmpty(this.filePath))
                {
                    // full path
                    if (this.filePath.IndexOf(@":", StringComparison.CurrentCultureIgnoreCase) == -1)
                    {
                        this.filePath = Path.GetFullPath(this.filePath);
                    }
                }
                else
                {
                    this.filePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the bounding box (min X, min Y, max X, max Y) of the spatial data in GeoTIFF image.
        /// </summary>
        /// <returns>A <see cref="GeoBound"/> structure that indicates the spatial extent of the image.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override GeoBound GetBoundCore()
        {
            // worldFile is set only by OpenCore, so this works only after opening; the bound is
            // the world file applied to the base image's pixel width and height.
            return this.worldFile.GetBound(this.imageWidth, this.imageHeight);
        }

        /// <summary>
        /// Opens the GeoTIFF image and gets its information.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OpenCore()
        {
            // The handle stays open until CloseCore, and every later read goes through it.
            this.image = Tiff.Open(this.filePath, "r");
            // The file length bounds the tile byte counts that HasTileByteCount accepts.
            this.fileLength = new FileInfo(this.filePath).Length;
            this.tiled = this.image.IsTiled();

            // read geo-tiff image information
            FieldValue[] rowsPerStrip = this.image.GetField(TiffTag.ROWSPERSTRIP);
            // A missing tag falls back to zero, here and for the width and height below.
            this.varRowsPerStrip = (rowsPerStrip == null || rowsPerStrip.Length == 0) ? 0 : rowsPerStrip[0].ToInt();

            FieldValue[] imageWidths = this.image.GetField(TiffTag.IMAGEWIDTH);
            this.imageWidth = (imageWidths == null || imageWidths.Length == 0) ? 0 : imageWidths[0].ToInt();

            FieldValue[] imageHeights = this.image.GetField(TiffTag.IMAGELENGTH);
            this.imageHeight = (imageHeights == null || imageHeights.Length == 0) ? 0 : imageHeights[0].ToInt();

            FieldValue[] varPlanarConfig = this.image.GetField(TiffTag.PLANARCONFIG);
            this.planarConfig = (varPlanarConfig == null || varPlanarConfig.Length <= -1) ? 1 : varPlanarConfig[0].ToInt();
            FieldValue[] geoKeyDirectoryTag = this.image.GetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG);

            FieldValue[] varTileLengths = this.image.GetField(TiffTag.TILELENGTH);
            FieldValue[] varTileDepths = this.image.GetField(TiffTag.TILEDEPTH);
            FieldValue[] varTileWidths = this.image.GetField(TiffTag.TILEWIDTH);
            FieldValue[] varTileOffsets = this.image.GetField(TiffTag.TILEOFFSETS);
            FieldValue[] varTileBytecounts = this.image.GetField(TiffTag.TILEBYTECOUNTS);

            FieldValue[] varSamplesPerPixels = this.image.GetField(TiffTag.SAMPLESPERPIXEL);
            if (varSamplesPerPixels != null && varSamplesPerPixels.Length != 0)
            {
                this.varSamplesPerPixel = varSamplesPerPixels[0].ToShort();
            }

            FieldValue[] varPhotometrics = this.image.GetField(TiffTag.PHOTOMETRIC);
            if (varPhotometrics != null && varPhotometrics.Length != 0)
            {
                this.photo = varPhotometrics[0].ToInt();
            }

            // Tile geometry, offsets and byte counts are kept only for tiled files; strip files
            // leave them at their defaults.
            if (this.image.IsTiled())
            {
                if (varTileLengths != null && varTileLengths.Length != 0)
                {
                    this.varTileHeight = varTileLengths[0].ToInt();
                }

                if (varTileDepths != null && varTileDepths.Length != 0)
                {
                    this.varTileDepth = varTileDepths[0].ToInt();
                }

                if (varTileWidths != null && varTileWidths.Length != 0)
                {
                    this.varTileWidth = varTileWidths[0].ToInt();
                }

                if (varTileOffsets != null && varTileOffsets.Length != 0)
                {
                    this.varTileOffsetArray = varTileOffsets[0].TolongArray();
                }

                if (varTileBytecounts != null && varTileBytecounts.Length != 0)
                {
                    this.varTilesByteCountsArray = varTileBytecounts[0].TolongArray();
                }
            }

            // The directory tag is taken as a count followed by raw bytes. The bytes are read as
            // 16-bit values, capped at both the count and half the buffer length so a short buffer
            // is not overrun. Entry 27, when present and non-zero, overrides entry 15 for epsg.
            if (geoKeyDirectoryTag != null && geoKeyDirectoryTag.Length > 1)
            {
                Collection<short> uList = new Collection<short>();
                byte[] buffer = geoKeyDirectoryTag[1].ToByteArray();
                int count = buffer == null ? 0 : Math.Min(geoKeyDirectoryTag[0].ToInt(), buffer.Length / 2);
                for (int i = 0; i < count; i++)
                {
                    uList.Add(BitConverter.ToInt16(buffer, 2 * i));
                }

                if (uList.Count > 15)
                {
                    this.epsg = uList[15];
                }

                if (uList.Count > 27 && uList[27] != 0)
                {
                    this.epsg = uList[27];
                }
            }

            this.tileCount = this.image.NumberOfTiles();
            // Because these start at the image size, the whole-image reader reads the raster only
            // while rgbaArray is still null.
            buffTileWidth = imageWidth;
            buffTileHeight = imageHeight;

            // Needs imageWidth and imageHeight already read, since a bound-based world file is
            // built from them.
            this.worldFile = GetWorldFile();

            FieldValue[] fv_samples_pixel = this.image.GetField(TiffTag.SAMPLESPERPIXEL);
            this.sampleSize = fv_samples_pixel[0].ToInt();

            // create image pyramid for GeoTIFF file
            short levels = this.image.NumberOfDirectories();
            // The dictionary is created only when the file reports at least one directory.
            if (levels > 0)
            {
                this.imageLevels = new Dictionary<short, ScreenBoundF>();
            }

            // Widths already recorded; a later directory with the same width is skipped, so each
            // level key belongs to the first directory of that width.
            Collection<int> usedWidth = new Collection<int>();

            // Saved because ReadDirectory advances through the file; it is restored after the walk
            // so later reads start from it.
            var currentDir = this.image.CurrentDirectory();
            // Each pass reads the next directory and records its pixel size under the index
            // reported after advancing. A base of 4000 pixels followed by overviews of 2000 and
            // 1000 gives three levels.
            while (this.image.ReadDirectory())
            {
                short indexDir = this.image.CurrentDirectory();
                this.image.SetDirectory(indexDir);

                FieldValue[] imageWidthAll = this.image.GetField(TiffTag.IMAGEWIDTH);
                int oriWidth = (imageWidthAll == null || imageWidthAll.Length == 0) ? 0 : imageWidthAll[0].ToInt();
                FieldValue[] imageHeightAll = this.image.GetField(TiffTag.IMAGELENGTH);
                int oriHeight = (imageHeightAll == null || imageHeightAll.Length == 0) ? 0 : imageHeightAll[0].ToInt();

                bool exists = false;
                foreach (int width in usedWidth)
                {
                    if (oriWidth == width)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    usedWidth.Add(oriWidth);
                    imageLevels.Add(indexDir, new ScreenBoundF(0, 0, oriWidth, oriHeight));
                }
            }

            // More than one level switches GetImageToDraw to the pyramid reader.
            this.imageLevelAmount = (short)this.imageLevels.Count;
            this.image.SetDirectory(currentDir);
        }

        /// <summary>
        /// Closes the GeoTIFF image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CloseCore()
        {
            // Base cleanup runs first, then the LibTiff handle is closed.
            base.CloseCore();
            this.image.Close();
        }

        /// <summary>
        /// Gets the image to draw from a file.
        /// </summary>
        /// <param name="drawingBound">Bound of drawing.</param>
        /// <param name="imageWidth">Width of a drawing image.</param>
        /// <param name="imageHeight">Height of a drawing image.</param>
        /// <returns>A <see cref="GeoImage"/> to be drawn.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            GeoBound imageBounds = GetBoundCore();
            GeoBound adjustBound = imageBounds.GetIntersection(drawingBound);
            // The clipped bound in base-image pixels, used by the single-level readers.
            ScreenBoundF screenF = GeoConversion.ConvertToScreenBound(adjustBound, imageBounds, this.imageWidth, this.imageHeight);

            int width = 0;
            int height = 0;
            // When the drawing bound lies inside the image, the clip leaves it unchanged and the
            // full output size is used. Otherwise the output shrinks in proportion: clipping a
            // 200-unit-wide drawing bound to 100 units at 512 pixels gives ceil(100 × 512 / 200) =
            // 256 pixels.
            if (adjustBound.Width == drawingBound.Width && adjustBound.Height == drawingBound.Height)
            {
                width = imageWidth;
                height = imageHeight;
            }
            else
            {
                width = (int)Math.Ceiling(adjustBound.Width * imageWidth / drawingBound.Width);
                height = (int)Math.Ceiling(adjustBound.Height * imageHeight / drawingBound.Height);
            }

            GeoImage finalImage = null;
            // A zero width or height means none of the image falls inside the drawing bound.
            if (width != 0 && height != 0)
            {
                // check is pyramid image or not
                if (imageLevelAmount > 1)
                {
                    // get scale when taking image
                    GeoUnit lengthUnit = GeoUnit.Meter;
                    // A bound fully inside ±180 by ±90, with a small tolerance, is taken as
                    // geographic degrees; anything else is taken as metres.
                    if ((imageBounds.UpperLeft.X > -180.00001) && (imageBounds.UpperLeft.Y < 90.00001) &&
                        (imageBounds.LowerRight.X < 180.00001) && (imageBounds.LowerRight.Y > -90.00001))
                    {
                        lengthUnit = GeoUnit.Degree;
                    }

                    // The scale is used only to pick the pyramid level.
                    double scale = GeoConversion.ConvertToScale(drawingBound, imageWidth, imageHeight, lengthUnit);

                    finalImage = nupg_ReadImageWithPyramid(imageBounds, adjustBound, width, height, scale);
                }
                else
                {
                    // The float pixel bound is truncated to whole pixel offsets and sizes.
                    finalImage = this.nupg_ReadImage((int)screenF.MinX, (int)screenF.MinY, (int)screenF.Width, (int)screenF.Height, width, height);
                }
            }
            else
            {
                // a bound that misses the image gets a blank image over the whole drawing
                return new GeoImage(imageWidth, imageHeight) { Bound = drawingBound };
            }

            // The result is placed at the clipped bound, not the requested one, so it covers only
            // the area where the image has data.
            finalImage.Bound = adjustBound;
            return finalImage;
        }

        /// <summary>
        /// Picks the pyramid level whose world size per pixel is closest to the requested scale and
        /// reads every tile of that level that touches the clipped bound into one mosaic. It crops
        /// the mosaic to the bound's exact pixel range and resamples it to readWidth, with the
        /// height following the crop's aspect ratio. The chosen directory stays selected on the
        /// shared handle after return.
        /// </summary>
        private GeoImage nupg_ReadImageWithPyramid(GeoBound imageBounds, GeoBound adjustBound, int readWidth, int readHeight, double scale)
        {
            GeoImage finalImage = null;

            if (readWidth == 0 || readHeight == 0)
            {
                return finalImage;
            }

            // get all scale of whole layer by its width and height
            Dictionary<short, double> scaleWidthDict = this.GetScaleWidthDict(imageBounds);
            Dictionary<short, double> scaleheightDict = this.GetScaleHeightDict(imageBounds);

            // get real image pixel size
            double imagePixelSize = scale / 96 * 0.0253999862840074;

            // find closest image pixel size
            double sizeDifference = double.MaxValue;
            // A linear search for the smallest difference, using widths only; on a tie, the level
            // enumerated first keeps the match.
            short imageLevelMatched = short.MaxValue;
            foreach (KeyValuePair<short, double> eachKeyValue in scaleWidthDict)
            {
                if (Math.Abs(eachKeyValue.Value - imagePixelSize) < sizeDifference)
                {
                    sizeDifference = Math.Abs(eachKeyValue.Value - imagePixelSize);
                    imageLevelMatched = eachKeyValue.Key;
                }
            }

            // The matched level's pixel size becomes the capture size used to map the bound into
            // that level's pixels.
            ScreenBoundF matchedImageLevelInfo = imageLevels[imageLevelMatched];
            this.captureImageWidth = (int)matchedImageLevelInfo.Width;
            this.captureImageHeight = (int)matchedImageLevelInfo.Height;

            short dirIndex = imageLevelMatched;
            // Key 1 is read through directory 0; every other key is read through its own index.
            if (dirIndex == 1)    // the first one
            {
                dirIndex = 0;
            }

            this.image.SetDirectory(dirIndex);

            // The clipped bound in the matched level's pixel space.
            ScreenBoundF boundOfMatchedImage = GeoConversion.ConvertToScreenBound(adjustBound, imageBounds, this.captureImageWidth, this.captureImageHeight);

            ScreenCoordinateF upperLeftScreenF = new ScreenCoordinateF(boundOfMatchedImage.MinX, boundOfMatchedImage.MinY);
            ScreenCoordinateF bottomRightScreenF = new ScreenCoordinateF(boundOfMatchedImage.MaxX, boundOfMatchedImage.MaxY);

            // anaylse whole image to many tile images

            // need to get tile info include width, height, sample in one pixel
            FieldValue[] fv_widthes = this.image.GetField(TiffTag.TILEWIDTH);
            // Tile size and samples per pixel are read from the selected directory, since levels
            // can differ.
            int tileWidth = fv_widthes[0].ToInt();
            FieldValue[] fv_heights = this.image.GetField(TiffTag.TILELENGTH);
            int tileHeight = fv_heights[0].ToInt();

            FieldValue[] fv_samples_pixel = this.image.GetField(TiffTag.SAMPLESPERPIXEL);
            int sample = fv_samples_pixel[0].ToInt();

            // get start x and y in tiled images
            int startTileX = (int)Math.Floor((double)(upperLeftScreenF.X / tileWidth));
            // With 256-pixel tiles and a bound spanning x 300 to 700, the start tile is 1 (pixel
            // 256) and the end boundary is ceil(700 / 256) = 3 (pixel 768), so tiles 1 and 2 are
            // read.
            int startTileY = (int)Math.Floor((double)(upperLeftScreenF.Y / tileHeight));
            int upperLeftTileByX = startTileX * tileWidth;
            int upperLeftTileByY = startTileY * tileHeight;

            double upperLeftTileWorldX = ((upperLeftScreenF.X / tileWidth) - startTileX) * scaleWidthDict[imageLevelMatched];
            double upperLeftTileWorldY = ((upperLeftScreenF.Y / tileWidth) - startTileY) * scaleheightDict[imageLevelMatched];

            int endTileX = (int)Math.Ceiling((double)(bottomRightScreenF.X / tileWidth));
            int endTileY = (int)Math.Ceiling((double)(bottomRightScreenF.Y / tileHeight));

            int bottomRightTileByX = endTileX * tileWidth;
            int bottomRightTileByY = endTileY * tileHeight;

            // create image
            int upperLeftDiffX = (int)(upperLeftScreenF.X % tileWidth);
            // Margins to trim: 300 % 256 = 44 pixels before the bound and 256 − 700 % 256 = 68
            // after it. The 512-pixel mosaic therefore crops to 400 pixels, the bound's own width.
            int upperLeftDiffY = (int)(upperLeftScreenF.Y % tileHeight);
            int bottomRightDiffX = (int)(tileWidth - (bottomRightScreenF.X % tileWidth));
            int bottomRightDiffY = (int)(tileHeight - (bottomRightScreenF.Y % tileHeight));

            // The mosaic covers whole tiles from the start tile to the end boundary, at the
            // level's native resolution.
            using (GeoImage bigImage = new GeoImage(bottomRightTileByX - upperLeftTileByX, bottomRightTileByY - upperLeftTileByY))
            {
                Renderer bigRenderer = Renderer.Open(bigImage, GeoUnit.Unknown);

                for (int y = upperLeftTileByY; y < bottomRightTileByY; y += tileHeight)
                {
                    for (int x = upperLeftTileByX; x < bottomRightTileByX; x += tileWidth)
                    {
                        // A fresh buffer per tile, sized to the library's decoded tile size.
                        byte[] buff = new byte[this.image.TileSize()];
                        // Reads the tile that contains pixel (x, y) in the selected directory;
                        // readCount limits the byte swap below.
                        int readCount = this.image.ReadTile(buff, 0, x, y, 0, 0);

                        using (GeoImage geoTiffImage = new GeoImage(tileWidth, tileHeight))
                        {
                            // Swaps the first and third byte of each pixel, stepping by samples
                            // per pixel, to turn RGB order into the BGR order that Format24bppRgb
                            // expects.
                            for (int i = 0; i + 2 < readCount && i + 2 < buff.Length; i += sample)
                            {
                                byte t = buff[i];
                                buff[i] = buff[i + 2];
                                buff[i + 2] = t;
                            }

                            geoTiffImage.LoadFromImageData(buff, PixelFormat.Format24bppRgb);

                            int imageX = x - upperLeftTileByX;
                            int imageY = y - upperLeftTileByY;

                            // Each tile is placed by its offset from the mosaic's top-left tile
                            // corner.
                            bigRenderer.DrawImage(geoTiffImage, new ScreenCoordinateF(imageX, imageY));
                        }
                    }
                }

                bigRenderer.Close();

                // draw image we need
                GeoSize bigImageSize = bigImage.GetSize();
                // Drawing the mosaic at minus the leading margins drops them, and the canvas size
                // leaves out the trailing margins.
                using (GeoImage cutImage = new GeoImage((int)(bigImageSize.Width - Math.Abs(upperLeftDiffX) - Math.Abs(bottomRightDiffX)), (int)(bigImageSize.Height - Math.Abs(upperLeftDiffY) - Math.Abs(bottomRightDiffY))))
                {
                    bigRenderer = Renderer.Open(cutImage, GeoUnit.Unknown);
                    bigRenderer.DrawImage(bigImage, new ScreenCoordinateF(-upperLeftDiffX, -upperLeftDiffY));
                    bigRenderer.Close();

                    GeoSize cutImageSize = cutImage.GetSize();
                    // The output keeps readWidth and derives the height from the crop's aspect
                    // ratio, replacing the readHeight passed in.
                    double ratio = cutImageSize.Width / readWidth;
                    readHeight = (int)(cutImageSize.Height / ratio);

                    using (GeoImage image = new GeoImage(readWidth, readHeight))
                    {
                        bigRenderer = Renderer.Open(image, GeoUnit.Unknown);
                        bigRenderer.DrawImage(cutImage, new ScreenCoordinateF(0, 0), new GeoSize(readWidth, readHeight));
                        bigRenderer.Close();

                        using (MemoryStream memory = new MemoryStream())
                        {
                            // The scaled image is saved as PNG to memory and reloaded, since it is
                            // disposed at the end of this using block.
                            image.Save(memory, ImageFormat.Png);
                            finalImage = new GeoImage(memory);
                        }
                    }
                }
            }

            return finalImage;
        }

        /// <summary>
        /// Divides the full image's world width by each level's pixel width, keyed like
        /// imageLevels.
        /// </summary>
        private Dictionary<short, double> GetScaleWidthDict(GeoBound boundsToCapture)
        {
            Dictionary<short, double> returnDict = new Dictionary<short, double>();
            foreach (KeyValuePair<short, ScreenBoundF> eachKeyValue in imageLevels)
            {
                returnDict.Add(eachKeyValue.Key, boundsToCapture.Width / eachKeyValue.Value.Width);
            }

            return returnDict;
        }

        /// <summary>
        /// Same as the width version, using world height over each level's pixel height.
        /// </summary>
        private Dictionary<short, double> GetScaleHeightDict(GeoBound boundsToCapture)
        {
            Dictionary<short, double> returnDict = new Dictionary<short, double>();
            foreach (KeyValuePair<short, ScreenBoundF> eachKeyValue in imageLevels)
            {
                returnDict.Add(eachKeyValue.Key, boundsToCapture.Height / eachKeyValue.Value.Height);
            }

            return returnDict;
        }

        /// <summary>
        /// Tiled files with photometric value 3 go through the whole-image RGBA reader, other tiled
        /// files through the raw tile reader, and strip files through the strip reader. Each reader
        /// returns an encoded image stream that is loaded into a GeoImage.
        /// </summary>
        private GeoImage nupg_ReadImage(int screenX, int screenY, int devWidth, int devHeight, int imageWidth, int imageHeight)
        {
            Stream s;
            if (this.tiled)
            {
                if (this.photo == 3)
                {
                    s = this.nupg_ReadTileImage(screenX, screenY, devWidth, devHeight, imageWidth, imageHeight);
                }
                else
                {
                    s = this.nupg_ReadTileImageOthers(screenX, screenY, devWidth, devHeight, imageWidth, imageHeight);
                }
            }
            else
            {
                s = this.nupg_ReadRowImage(screenX, screenY, devWidth, devHeight, imageWidth, imageHeight);
            }

            GeoImage img = new GeoImage(s);
            return img;
        }

        /// <summary>
        /// Samples the base image by nearest neighbour: output pixel (x, y) reads source pixel
        /// (screenX + x × devWidth / imageWidth, screenY + y × devHeight / imageHeight), truncated.
        /// Strips are decoded as RGBA, and a strip is decoded again only when a row falls in a
        /// different strip from the previous row.
        /// </summary>
        private Stream nupg_ReadRowImage(int screenX, int screenY, int devWidth, int devHeight, int imageWidth, int imageHeight)
        {
            // Sized to one strip and kept in the field across calls.
            this.rgbaArray = this.rgbaArray ?? new int[this.imageWidth * this.varRowsPerStrip];

            float scalex = (float)devWidth / (float)imageWidth;
            float scalexy = (float)devHeight / (float)imageHeight;

            int lastStrip = -1;

            byte[] imgBytes = new byte[imageWidth * imageHeight * this.imageByteCount_Bgra32];

            // Rows run bottom to top, and consecutive rows usually share a strip, so the lastStrip
            // check avoids decoding again.
            for (int y = imageHeight - 1; y > -1; y--)
            {
                int realY = (int)(y * scalexy + screenY); // The Y value at which data is want to be read from the file
                int strip = this.image.ComputeStrip(realY, (short)this.planarConfig);

                // The first image row of the strip: with 16 rows per strip, row 37 lies in strip
                // 2, which starts at row 32.
                int nLine = strip * this.varRowsPerStrip;

                if (strip != lastStrip)
                {
                    // Read the strip
                    this.image.ReadRGBAStrip(nLine, this.rgbaArray);
                    lastStrip = strip;
                }

                for (int x = 0; x < imageWidth; x++)
                {
                    int realX = (int)(x * scalex + screenX);

                    int v;

                    // For the last strip the number of lines may be less than the rows per strip
                    // 'nLine' is the Y value of the first scanline in the strip
                    if (nLine + this.varRowsPerStrip > this.imageHeight)
                    {
                        // ReadRGBAStrip gives rows bottom-up, so rows are counted from the strip's
                        // bottom; in a 40-row image, row 37 maps to 39 − 37 = 2 rows up.
                        v = ((this.imageHeight - 1) - realY) * this.imageWidth + realX;
                    }
                    else
                    {
                        // In a full strip, row 37 with nLine 32 and 16 rows per strip maps to 16 −
                        // 5 − 1 = 10 rows up from the strip's bottom.
                        v = (this.varRowsPerStrip - (realY - nLine) - 1) * this.imageWidth + realX;
                    }

                    int rgba = this.rgbaArray[v];
                    int r = Tiff.GetR(rgba);
                    int g = Tiff.GetG(rgba);
                    int b = Tiff.GetB(rgba);
                    int alpha = Tiff.GetA(rgba);

                    // Written in blue, green, red, alpha order, the in-memory layout of
                    // Format32bppArgb.
                    int pos = (y * imageWidth + x) * this.imageByteCount_Bgra32;
                    imgBytes[pos] = (byte)b;
                    imgBytes[pos + 1] = (byte)g;
                    imgBytes[pos + 2] = (byte)r;
                    imgBytes[pos + 3] = (byte)alpha;
                }
            }

            using (var bitmap = new GeoImage(imageWidth, imageHeight))
            {
                bitmap.LoadFromImageData(imgBytes, PixelFormat.Format32bppArgb);
                MemoryStream imageStream = new MemoryStream();
                // The memory stream outlives the bitmap, which is disposed when the using block
                // exits.
                bitmap.Save(imageStream);
                return imageStream;
            }
        }

        /// <summary>
        /// Reads the whole image once into rgbaArray, copies the requested window out of it row by
        /// row, then scales that window to imageWidth by imageHeight.
        /// </summary>
        private Stream nupg_ReadTileImage(int screenX, int screenY, int devWidth, int devHeight, int imageWidth, int imageHeight)
        {
            // ReadRGBAImage stores rows bottom-up, so the window's top is converted to a count
            // from the bottom: for a 100-row image, screenY 10 with devHeight 20 covers raster
            // rows 70 to 89.
            screenY = this.imageHeight - screenY;

            if ((this.rgbaArray == null) || (!((this.imageWidth == this.buffTileWidth) && (this.imageHeight == this.buffTileHeight))))
            {
                this.rgbaArray = new int[this.imageWidth * this.imageHeight];
                this.image.ReadRGBAImage(this.imageWidth, this.imageHeight, this.rgbaArray);
            }

            int strnBytes = devWidth * 4;
            byte[] ResBytes = new byte[strnBytes * devHeight];
            int endRow = screenX + devWidth;
            int startfoRow = screenY - devHeight;
            // Output rows fill from the bottom up, so raster row 70, which is image row 29, lands
            // on output row 19; this undoes the bottom-up order.
            int ins = devHeight - 1;

            for (int j = startfoRow; j < screenY; j++)
            {
                int pos = 0;
                for (int i = screenX; i < endRow; i++)
                {
                    int pos1 = (j * this.imageWidth) + i;
                    int color = this.rgbaArray[pos1];
                    // The low byte of each packed value is red, so these writes give blue, green,
                    // red, alpha.
                    ResBytes[(ins * strnBytes) + pos++] = (byte)((color >> 16) & 0xff);
                    ResBytes[(ins * strnBytes) + pos++] = (byte)((color >> 8) & 0xff);
                    ResBytes[(ins * strnBytes) + pos++] = (byte)(color & 0xff);
                    ResBytes[(ins * strnBytes) + pos++] = (byte)((color >> 24) & 0xff);
                }

                ins--;
            }

            using (var bitmap = new GeoImage(devWidth, devHeight))
            {
                bitmap.LoadFromImageData(ResBytes, PixelFormat.Format32bppRgb);
                using (var gdiBitmap = new GeoImage(imageWidth, imageHeight))
                {
                    using (Renderer renderer = Renderer.Open(gdiBitmap, GeoUnit.Unknown))
                    {
                        // Stretches the copied window to the requested output size.
                        renderer.DrawImage(bitmap, new ScreenCoordinateF(0, 0), new GeoSize(imageWidth, imageHeight));
                    }

                    MemoryStream ms = new MemoryStream();
                    gdiBitmap.Save(ms);
                    return ms;
                }
            }
        }

        /// <summary>
        /// Reads raw tile data for non-palette tiled files. It aligns the window to the tile grid
        /// and walks it in blocks of two by two tiles, drawing each block scaled into one
        /// intermediate image. It then draws that image at the requested size, shifted left and up
        /// by the alignment margin.
        /// </summary>
        private Stream nupg_ReadTileImageOthers(int screenX, int screenY, int devWidth, int devHeight, int imageWidth, int imageHeight)
        {
            // Output pixels per source pixel: a devWidth of 1000 drawn at an imageWidth of 500
            // gives 0.5.
            float scaleX = (float)imageWidth / (float)devWidth;
            float scaleY = (float)imageHeight / (float)devHeight;
            int screenStartX = screenX;
            int screenStartY = screenY;
            int screenEndX = screenX + devWidth;
            int screenEndY = screenY + devHeight;

            // Get the number of tiles row and column to draw
            int startTileX = this.image.ComputeTile(screenX, screenY, 0, this.varSamplesPerPixel);
            // Both are tile indices in the same tile row, so their difference counts tile columns;
            // adding one tile width less one rounds the end up to the next tile.
            int endTileX = this.image.ComputeTile(screenEndX + this.varTileWidth - 1, screenY, 0, this.varSamplesPerPixel);

            // With 256-pixel tiles, a window starting at x 300 begins 44 pixels into tile column
            // 1; at scale 0.5 that becomes 22 output pixels to trim.
            int tileToCaptureStartingX = screenStartX % this.varTileWidth;
            int tileToCaptureStartingY = screenStartY % this.varTileHeight;
            float widthDiff = tileToCaptureStartingX * scaleX;
            float heightDiff = tileToCaptureStartingY * scaleY;

            // the blocks are read from the corner of the first tile, so the last tile row and column are reached
            screenX = screenStartX -= tileToCaptureStartingX;
            screenY = screenStartY -= tileToCaptureStartingY;

            // draw image with
            int drawingTilesWidth = (endTileX - startTileX) * this.varTileWidth;
            // The intermediate height uses the window rounded down and up to multiples of 64.
            int yStart = (screenY / 64) * 64;
            int yEnd = ((screenEndY % 64) > 0) ? ((screenEndY / 64) + 1) * 64 : screenEndY;

            int actualHeight = yEnd - yStart;

            int wholeImageWidth = (int)(drawingTilesWidth * scaleX);
            int wholeImageHeight = (int)(actualHeight * scaleY);

            GeoImage mainImage = null;
            Renderer mainRenderer = null;
            MemoryStream returnValue;

            try
            {
                mainImage = new GeoImage(imageWidth, imageHeight);
                mainRenderer = Renderer.Open(mainImage, GeoUnit.Unknown);
                using (GeoImage drawingWholeImage = new GeoImage(wholeImageWidth, wholeImageHeight))
                {
                    Renderer drawingWholeRenderer = Renderer.Open(drawingWholeImage, GeoUnit.Unknown);

                    try
                    {
                        float screenStartPositionX = 0;
                        float screenStartPositionY = 0;
                        // Each block spans twice the tile size, drawn at the output scale: 512
                        // source pixels at 0.5 become 256.
                        float drawingWholeImageWidth = this.varTileWidth * 2 * scaleX;
                        float drawingWholeImageHeight = this.varTileHeight * 2 * scaleY;

                        // The lambda changes the captured screenX and screenY and the position
                        // offsets as it walks the blocks left to right, then down.
                        Task task = new Task(() =>
                        {
                            while (screenY <= screenEndY)
                            {
                                GeoTiffTileInfo info = new GeoTiffTileInfo(screenX, screenY, screenStartX, screenStartY, screenEndX, screenEndY, screenStartPositionX, screenStartPositionY, drawingWholeImageWidth, drawingWholeImageHeight, drawingWholeRenderer);
                                this.DrawWholeImageWithTasks(info);

                                screenX += 2 * this.varTileWidth;
                                screenStartPositionX = screenStartPositionX + drawingWholeImageWidth;
                                // Past the right edge, the walk returns to the aligned left column
                                // and moves two tile rows down.
                                if (screenX > screenEndX)
                                {
                                    screenX = screenStartX;
                                    screenY += 2 * this.varTileHeight;
                                    screenStartPositionY = screenStartPositionY + drawingWholeImageHeight;
                                    screenStartPositionX = 0;
                                }
                            }
                        });

                        // Starting the task and waiting at once runs the walk on a worker thread
                        // while this thread blocks, so the blocks are drawn one after another.
                        task.Start();
                        task.Wait();
                    }
                    finally
                    {
                        if (drawingWholeRenderer != null)
                        {
                            drawingWholeRenderer.Dispose();
                        }
                    }

                    // Shifting by the scaled margin drops the part of the aligned grid that lies
                    // before the requested window.
                    mainRenderer.DrawImage(drawingWholeImage, new ScreenCoordinateF(-widthDiff, -heightDiff));
                }
            }
            finally
            {
                mainRenderer?.Dispose();
            }

            using (mainImage)
            {
                returnValue = new MemoryStream();
                mainImage.Save(returnValue);
            }

            // Rewound so the reader starts at the encoded image's first byte.
            returnValue.Seek(0, SeekOrigin.Begin);
            return returnValue;
        }

        /// <summary>
        /// Builds one two-by-two tile block and draws it onto the shared intermediate renderer at
        /// the block's position and scaled size. A state that is not a GeoTiffTileInfo is ignored.
        /// </summary>
        private void DrawWholeImageWithTasks(object state)
        {
            GeoTiffTileInfo info = state as GeoTiffTileInfo;
            if (info == null)
            {
                return;
            }

            using (GeoImage mainImage = new GeoImage(this.varTileWidth * 2, this.varTileHeight * 2))
            {
                using (Renderer mainRenderer = Renderer.Open(mainImage, GeoUnit.Unknown))
                {
                    // now read first one
                    this.CaptureImagePortion(info, mainRenderer, new ScreenCoordinateF(0, 0));

                    info.ScreenX = info.ScreenX + this.varTileWidth; // read two
                    if (info.ScreenX < info.ScreenEndX)
                    {
                        this.CaptureImagePortion(info, mainRenderer, new ScreenCoordinateF(this.varTileWidth, 0));
                    }

                    info.ScreenY = info.ScreenY + this.varTileHeight;
                    if (info.ScreenY < info.ScreenEndY)
                    {
                        this.CaptureImagePortion(info, mainRenderer, new ScreenCoordinateF(this.varTileWidth, this.varTileHeight));
                    }

                    info.ScreenX = info.ScreenX - this.varTileWidth;
                    // Relies on the tile checks in CaptureImagePortion to skip a quarter that
                    // falls outside the file.
                    this.CaptureImagePortion(info, mainRenderer, new ScreenCoordinateF(0, this.varTileHeight));
                }

                // The static lock serializes draws onto the shared renderer.
                lock (_captureImageLock)
                {
                    info.MainRenderer.DrawImage(
                        mainImage,
                        new ScreenCoordinateF(info.ScreenStartPositionX, info.ScreenStartPositionY),
                        new GeoSize(info.MainImageWidth, info.MainImageHeight));
                }
            }
        }

        /// <summary>
        /// Maps the block's current pixel position to a tile index and draws the decoded tile at
        /// the given quarter offset. An index at or past the tile count, or one without a usable
        /// byte count, is skipped, which leaves that quarter blank.
        /// </summary>
        private void CaptureImagePortion(GeoTiffTileInfo info, Renderer renderer, ScreenCoordinateF point)
        {
            int dir = this.image.ComputeTile(info.ScreenX, info.ScreenY, 0, this.varSamplesPerPixel);

            if (dir < this.tileCount && this.HasTileByteCount(dir))
            {
                using (GeoImage imageDrew = this.ReadImageFromBuffer(dir))
                {
                    renderer.DrawImage(imageDrew, point, new GeoSize(this.varTileWidth, this.varTileHeight));
                }
            }
        }

        private bool HasTileByteCount(int tile)
        {
            // An index outside the array, or a missing byte count array, means there is no tile.
            if (tile < 0 || this.varTilesByteCountsArray == null || tile >= this.varTilesByteCountsArray.Length)
            {
                return false;
            }

            long byteCount = this.varTilesByteCountsArray[tile];
            // Accepts only counts that fit an int and the file length, since ReadImageFromBuffer
            // allocates a byte array of that size and casts it to int.
            return byteCount >= 0 && byteCount <= int.MaxValue && byteCount <= this.fileLength;
        }

        /// <summary>
        /// Reads a tile's stored bytes with ReadRawTile, without decoding, and loads them as pixels
        /// at the tile size.
        /// </summary>
        private GeoImage ReadImageFromBuffer(int col)
        {
            // read buffer
            byte[] buff = new byte[this.varTilesByteCountsArray[col]];
            this.image.ReadRawTile(col, buff, 0, (int)this.varTilesByteCountsArray[col]);

            // create image with the buffer
            PixelFormat pixelFormat = PixelFormat.Format24bppRgb;
            // Four samples per pixel load as 32-bit with alpha; any other count loads as 24-bit.
            if (this.varSamplesPerPixel == 4)
            {
                pixelFormat = PixelFormat.Format32bppArgb;
            }

            // change from RGB to BGR then create image
            for (int i = 0; i + 2 < buff.Length; i += System.Drawing.Image.GetPixelFormatSize(pixelFormat) / 8)
            {
                byte t = buff[i];
                buff[i] = buff[i + 2];
                buff[i + 2] = t;
            }

            GeoImage img = new GeoImage(this.varTileWidth, this.varTileHeight);
            img.LoadFromImageData(buff, pixelFormat);

            return img;
        }

        /// <summary>
        /// Sources are tried in order: a bound given to the constructor, then a world file at the
        /// given path or beside the image with a .tfw extension, then the ModelTiePoint and
        /// ModelPixelScale tags. Throws FileNotFoundException when none of them exists.
        /// </summary>
        private WorldFile GetWorldFile()
        {
            WorldFile worldFile = null;
            if (this.inputWorldBound != null)
            {
                worldFile = new WorldFile(this.inputWorldBound, this.imageWidth, this.imageHeight);
            }
            else
            {
                if (string.IsNullOrEmpty(this.worldFilePath))
                {
                    this.worldFilePath = Path.ChangeExtension(this.filePath, ".tfw");
                }

                if (File.Exists(this.worldFilePath))
                {
                    worldFile = new WorldFile(this.worldFilePath);
                }
                else
                {
                    // get information from GeoTiff file inner metadata
                    FieldValue[] geoTransformation = this.image.GetField(TiffTag.GEOTIFF_MODELTRANSFORMATIONTAG);
                    FieldValue[] geoTiePoint = this.image.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG);
                    FieldValue[] geoPixelScale = this.image.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);

                    // Without both tags, no bound can be derived.
                    if ((geoTiePoint == null) || (geoPixelScale == null))
                    {
                        throw new FileNotFoundException(string.Format(@"The attribute file {0} doesn't exist.", this.worldFilePath));
                    }

                    // This default is returned as it is when the tags are too short to use.
                    worldFile = new WorldFile();

                    // read ModelTiePointTag info from GeoTiff
                    double[] modelTransformationValues = null;
                    if (geoTiePoint.Length > 1)
                    {
                        byte[] buffer = geoTiePoint[1].ToByteArray();
                        // The count is capped at the declared count and at the eight-byte doubles
                        // that fit the buffer, and is never negative.
                        int count = buffer == null ? 0 : Math.Max(0, Math.Min(geoTiePoint[0].ToInt(), buffer.Length / 8));
                        modelTransformationValues = new double[count];

                        for (int i = 0; i < count; i++)
                        {
                            double val = BitConverter.ToDouble(buffer, i * 8);
                            modelTransformationValues[i] = val;
                        }
                    }

                    // read PixelScaleTag info from GeoTiff
                    double[] pixelScaleValues = null;
                    if ((geoPixelScale != null) && (geoPixelScale.Length > 1))
                    {
                        byte[] buffer = geoPixelScale[1].ToByteArray();
                        int count = buffer == null ? 0 : Math.Max(0, Math.Min(geoPixelScale[0].ToInt(), buffer.Length / 8));
                        pixelScaleValues = new double[count];

                        for (int i = 0; i < count; i++)
                        {
                            double val = BitConverter.ToDouble(buffer, i * 8);
                            pixelScaleValues[i] = val;
                        }
                    }

                    // Tie points are stored as pixel I, J, K followed by model X, Y, Z, so indices
                    // 3 and 4 are the model X and Y; the pixel scale's second value is the Y size.
                    if ((modelTransformationValues != null) && (pixelScaleValues != null) &&
                        (modelTransformationValues.Length > 4) && (pixelScaleValues.Length > 1))
                    {
                        // the tie point is the outer corner of the first pixel, a world file names its centre
                        worldFile = new WorldFile(pixelScaleValues[0], pixelScaleValues[1], 0, 0, modelTransformationValues[3] + pixelScaleValues[0] / 2, modelTransformationValues[4] - pixelScaleValues[1] / 2);
                    }
                }
            }

            return worldFile;
        }
    }
}
