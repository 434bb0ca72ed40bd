using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    /// <summary>
    /// Raster and grid layers drawn onto a 100 x 100 map image. The images sit in the upper left or the bottom band,
    /// clear of the trial watermark that crosses the middle.
    /// </summary>
    public class RasterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ntx-raster-" + Guid.NewGuid().ToString("N"));

        public RasterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GeoTiffIsPlacedByItsGeoKeysAndDrawnInItsColours(bool tiled)
        {
            string path = WriteGeoTiff("map.tif", tiled, true);
            var layer = new GeoTiffLayer(path, null);

            // 64 x 32 pixels of one unit, the tie point (100, 60) at the upper left corner of the first pixel.
            GeoBound bound = layer.Source.GetBound();
            Assert.Equal(new[] { 100d, 28, 164, 60 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });

            Bitmap image = Draw(new GeoBound(100, -40, 200, 60), layer);
            Assert.Equal(Color.Lime.ToArgb(), image.GetPixel(20, 3).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(10, 20).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(80, 20).ToArgb());
            // A map beside the image draws none of it.
            Assert.Equal(Color.White.ToArgb(), Draw(new GeoBound(300, 0, 400, 100), layer).GetPixel(10, 10).ToArgb());
        }

        [Fact]
        public void TiledGeoTiffFillsABoundThatStartsInsideATile()
        {
            // Pixels 10-26 across and 12-28 down, all red: the bound starts inside the first tile and ends in the
            // second tile column and row, 6.25 map pixels a pixel.
            var layer = new GeoTiffLayer(WriteGeoTiff("map.tif", true, true), null);

            Bitmap image = Draw(new GeoBound(110, 32, 126, 48), layer);

            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(87, 12).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(12, 87).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(87, 87).ToArgb());
        }

        [Theory]
        [InlineData(1)] // palette
        [InlineData(4)] // RGBA
        public void TiledPaletteOrRgbaGeoTiffIsScaledInItsColours(int samples)
        {
            // Pixels 16-48 across and all 32 down fill the map, 3.125 map pixels a pixel: green in rows 0-25, below it
            // red left of column 50 and blue right of it. Every step of the drawing puts a watermark across the
            // middle of its own image, so the pixels read sit in the corners those leave clear.
            var layer = new GeoTiffLayer(WriteGeoTiff("map.tif", true, true, samples), null);

            Bitmap image = Draw(new GeoBound(116, 28, 148, 60), layer);

            Assert.Equal(Color.Lime.ToArgb(), image.GetPixel(12, 12).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(35, 84).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(80, 69).ToArgb());
        }

        [Fact]
        public void PngIsDrawnWhereTheWorldFileBesideItPlacesIt()
        {
            string path = WritePng("photo.png");
            // Two units a pixel, the first pixel centred on (11, 99): the 20 x 10 image covers (10, 80)-(50, 100).
            new WorldFile(2, -2, 0, 0, 11, 99).SaveAsFile(Path.ChangeExtension(path, ".pgw"));

            Bitmap image = Draw(new GeoBound(0, 0, 100, 100), new GeoImageLayer(path));

            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(20, 10).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(40, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(60, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(20, 30).ToArgb());
        }

        [Fact]
        public void ImageWithNothingToPlaceItIsRefused()
        {
            var png = new GeoImageLayer(WritePng("photo.png"));
            Exception noWorldFile = Assert.ThrowsAny<Exception>(() => Draw(new GeoBound(0, 0, 100, 100), png));
            Assert.Contains("Bound", noWorldFile.Message);

            var tiff = new GeoTiffLayer(WriteGeoTiff("plain.tif", false, false), null);
            Assert.Throws<FileNotFoundException>(() => tiff.GetBound());
        }

        [Fact]
        public void GridFromFourPointsIsInterpolatedReadBackAndDrawnByClassBreaks()
        {
            string path = Path.Combine(folder, "values.asc");
            var points = new[] { new GridPoint(0, 0, 10), new GridPoint(40, 0, 20), new GridPoint(0, 40, 30), new GridPoint(40, 40, 40) };
            GridFileSource.Create(path, points, new GeoBound(0, 0, 40, 40), 20);

            var source = new GridFileSource(path);
            source.Open();
            // The upper left cell, centred on (10, 30), lies 1000, 1800, 200 and 1000 squared units from the points:
            // weights 1/1000, 1/1800, 1/200, 1/1000 give (90 + 100 + 1350 + 360) / (9 + 5 + 45 + 9) = 1900 / 68.
            Assert.Equal(1900d / 68, source.GridInfo.CellValues[0, 0], 9);
            Assert.Equal(1100d / 68, source.GridInfo.CellValues[1, 0], 9);

            var layer = new GridLayer(source);
            layer.Styles.Add(new ClassBreakStyle("CellValue", new[]
            {
                new ClassBreak(double.MinValue, new Style[] { new FillStyle(GeoColors.Green) }),
                new ClassBreak(25, new Style[] { new FillStyle(GeoColors.Red) })
            }));
            Bitmap image = Draw(new GeoBound(0, -60, 100, 40), layer);

            // The grid covers pixels 0-40 of rows 0-40; the upper row of cells is at or above 25, the lower one below.
            Assert.Equal(Argb(GeoColors.Red), image.GetPixel(10, 10).ToArgb());
            Assert.Equal(Argb(GeoColors.Green), image.GetPixel(30, 30).ToArgb());
            Assert.Equal(Argb(GeoColors.White), image.GetPixel(60, 10).ToArgb());
        }

        [Fact]
        public void GridCellsKeepTheirPlaceWhenTheBoundCutsThem()
        {
            string path = Path.Combine(folder, "values.asc");
            var points = new[] { new GridPoint(0, 0, 10), new GridPoint(40, 0, 20) };

            // 30 units high in cells of 20: two rows down from the top edge, the lower one reaching to -10.
            GridFileSource.Create(path, points, new GeoBound(0, 0, 40, 30), 20);
            var source = new GridFileSource(path);
            source.Open();
            GeoBound bound = source.GetBound();
            Assert.Equal(new[] { 0d, -10, 40, 30 }, new[] { bound.MinX, bound.MinY, bound.MaxX, bound.MaxY });

            // A bound over half of the right column and half of the lower row still meets all four cells.
            var ids = source.GetFeaturesIntersectsBound(new GeoBound(0, 0, 30, 30), RequireColumnsType.All).Select(f => f.Id);
            Assert.Equal(new[] { "0-0", "0-1", "1-0", "1-1" }, ids.OrderBy(id => id));
        }

        [Fact]
        public void GridCellsOutsideABoundAreTheOnesItDoesNotMeet()
        {
            var points = new[] { new GridPoint(0, 0, 10), new GridPoint(40, 0, 20), new GridPoint(0, 40, 30), new GridPoint(40, 40, 40) };
            var source = new GridSource(GridSource.GenerateGridInfo(points, new GeoBound(0, 0, 40, 40), 20));

            // A bound inside the upper left cell leaves the other three outside; one beside the grid leaves all four.
            Assert.Equal(new[] { "0-1", "1-0", "1-1" }, source.GetFeaturesOutsideBound(new GeoBound(5, 25, 15, 35)).Select(f => f.Id).OrderBy(id => id));
            Assert.Equal(4, source.GetFeaturesOutsideBound(new GeoBound(100, 100, 110, 110)).Count());
        }

        /// <summary>
        /// A 64 x 32 RGB GeoTIFF in strips of 8 rows or tiles of 16 x 16: the top 8 rows green, below them red on the
        /// left half and blue on the right. With geo-keys it is placed at (100, 60), one unit a pixel, in UTM 31N.
        /// With 1 sample it is a palette image of the three colours, with 4 samples RGB and an opaque alpha.
        /// </summary>
        private string WriteGeoTiff(string name, bool tiled, bool geoKeys, int samples = 3)
        {
            string path = Path.Combine(folder, name);
            const int width = 64, height = 32, tileSize = 16;
            Func<int, int, Color> colorAt = (x, y) => y < 8 ? Color.Lime : x < width / 2 ? Color.Red : Color.Blue;
            var palette = new[] { Color.Lime, Color.Red, Color.Blue };
            Func<Color, byte[]> pixel = samples == 1 ? c => new[] { (byte)Array.IndexOf(palette, c) }
                : samples == 4 ? c => Rgb(c).Concat(new byte[] { 255 }).ToArray() : (Func<Color, byte[]>)Rgb;

            Tiff.TiffExtendProc parent = Tiff.SetTagExtender(tiff => tiff.MergeFieldInfo(new[]
            {
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELPIXELSCALETAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelPixelScale"),
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELTIEPOINTTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTiepoint"),
                new TiffFieldInfo(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, -1, -1, TiffType.SHORT, FieldBit.Custom, true, true, "GeoKeyDirectory")
            }, 3));
            try
            {
                using (Tiff tiff = Tiff.Open(path, "w"))
                {
                    tiff.SetField(TiffTag.IMAGEWIDTH, width);
                    tiff.SetField(TiffTag.IMAGELENGTH, height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, samples);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, samples == 1 ? Photometric.PALETTE : Photometric.RGB);
                    if (samples == 1)
                    {
                        tiff.SetField(TiffTag.COLORMAP, Colormap(palette, c => c.R), Colormap(palette, c => c.G), Colormap(palette, c => c.B));
                    }
                    else if (samples == 4)
                    {
                        tiff.SetField(TiffTag.EXTRASAMPLES, 1, new[] { (short)BitMiracle.LibTiff.Classic.ExtraSample.UNASSALPHA });
                    }

                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    if (geoKeys)
                    {
                        tiff.SetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG, 3, new double[] { 1, 1, 0 });
                        tiff.SetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG, 6, new double[] { 0, 0, 0, 100, 60, 0 });
                        // version 1.1.0, 3 keys: projected model, pixel is area, EPSG 32631
                        tiff.SetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, 16, new short[] { 1, 1, 0, 3, 1024, 0, 1, 1, 1025, 0, 1, 1, 3072, 0, 1, 32631 });
                    }

                    if (tiled)
                    {
                        tiff.SetField(TiffTag.TILEWIDTH, tileSize);
                        tiff.SetField(TiffTag.TILELENGTH, tileSize);
                        for (int tileY = 0; tileY < height; tileY += tileSize)
                        {
                            for (int tileX = 0; tileX < width; tileX += tileSize)
                            {
                                byte[] tile = Enumerable.Range(0, tileSize * tileSize)
                                    .SelectMany(i => pixel(colorAt(tileX + i % tileSize, tileY + i / tileSize))).ToArray();
                                tiff.WriteTile(tile, tileX, tileY, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        tiff.SetField(TiffTag.ROWSPERSTRIP, 8);
                        for (int y = 0; y < height; y++)
                        {
                            tiff.WriteScanline(Enumerable.Range(0, width).SelectMany(x => pixel(colorAt(x, y))).ToArray(), y);
                        }
                    }
                }
            }
            finally
            {
                Tiff.SetTagExtender(parent);
            }

            return path;
        }

        /// <summary>A 20 x 10 PNG, red on the left half and blue on the right, saved through GeoImage.</summary>
        private string WritePng(string name)
        {
            string path = Path.Combine(folder, name);
            using (var image = new GeoImage(20, 10))
            {
                using (Graphics graphics = Graphics.FromImage((Bitmap)image.NativeImage))
                {
                    graphics.Clear(Color.Red);
                    graphics.FillRectangle(Brushes.Blue, 10, 0, 10, 10);
                }

                image.Save(path);
            }

            return path;
        }

        private static Bitmap Draw(GeoBound mapBound, Layer layer)
        {
            var image = new GeoImage(100, 100);
            using (Renderer renderer = Renderer.Open(image, mapBound, GeoUnit.Meter))
            {
                renderer.Clear(GeoColors.White);
                new LayerGroup(new[] { layer }).Draw(renderer);
            }

            return (Bitmap)image.NativeImage;
        }

        private static byte[] Rgb(Color color)
        {
            return new[] { color.R, color.G, color.B };
        }

        /// <summary>256 entries of one channel of the palette, each 8-bit value widened to 16 bits.</summary>
        private static ushort[] Colormap(Color[] palette, Func<Color, byte> channel)
        {
            return Enumerable.Range(0, 256).Select(i => (ushort)(i < palette.Length ? channel(palette[i]) << 8 : 0)).ToArray();
        }

        private static int Argb(GeoColor color)
        {
            return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue).ToArgb();
        }
    }
}
