/*
 * Splits a fixed world extent into a grid of equally sized tiles per scale level and answers which
 * tiles cover a requested view. A query snaps the requested scale to one of the stored scales and
 * lets GottenSnappedScale subscribers replace that choice. It then turns the scale into a world
 * size per tile, clips the view to MaxBound, and counts columns from its left edge and rows down
 * from its top edge. The covering tiles are built in a row-major array and handed to
 * GetSortedTiles, which orders them from the centre outwards.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NorvoTix.MapKit.Layers
{
    public partial class TileMatrix
    {
        /// <summary>
        /// Raised during Query after snapping; handlers may change the scale and index in the event
        /// args, and Query goes on with whatever values they leave there.
        /// </summary>
        public event EventHandler<GottenSnappedScaleEventArgs> GottenSnappedScale;

        /// <summary>
        /// Without a bound, MaxBound stays null and must be set before Query, which reads its
        /// edges.
        /// </summary>
        public TileMatrix()
            : this(null, GeoUnit.Unknown, 256, 256)
        {
        }

        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit)
            : this(maxBound, worldUnit, 256, 256)
        {
        }

        /// <summary>
        /// Uses the worldwide zoom levels of <see cref="ScaleLevels"/>.
        /// </summary>
        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit, int tileWidth, int tileHeight)
            : this(maxBound, worldUnit, tileWidth, tileHeight, new ScaleLevels())
        {
        }

        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit, int tileWidth, int tileHeight, ScaleLevels scaleLevels)
            : this(maxBound, worldUnit, tileWidth, tileHeight, scaleLevels.GetScales())
        {
        }

        /// <summary>
        /// Fills a new collection owned by the matrix with the given scales, gives the matrix a
        /// fresh GUID as Id and takes the default dots-per-inch from GeoCommonHelper.
        /// </summary>
        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit, int tileWidth, int tileHeight, IEnumerable<double> scales)
        {
            this.Id = Guid.NewGuid().ToString();
            this.Unit = worldUnit;
            this.TileWidth = tileWidth;
            this.TileHeight = tileHeight;
            this.MaxBound = maxBound;
            this.Scales = new Collection<double>();
            // The order of scales is kept, and Query uses a scale's position in this list as the
            // zoom level of the tiles it builds.
            scales.ForEach(s => this.Scales.Add(s));
            this.DotsPerInch = GeoCommonHelper.DotsPerInch;
        }

        public string Id { get; set; }

        public GeoBound MaxBound { get; set; }

        public int TileWidth { get; set; }

        public int TileHeight { get; set; }

        public GeoUnit Unit { get; set; }

        public Collection<double> Scales { get; private set; }

        public double DotsPerInch { get; set; }

        public TileMatrixResult Query(GeoBound worldBound, double worldScale)
        {
            TileMatrixResult matrixResult = new TileMatrixResult();

            // An index at or past the end is pulled back to the last scale, so a scale beyond the
            // list still maps to the last level.
            int snappedScaleIndex = GeoCommonHelper.GetSnappedScaleIndex(worldScale, this.Scales);
            if (snappedScaleIndex >= this.Scales.Count)
            {
                snappedScaleIndex = this.Scales.Count - 1;
            }
            double snappedScale = this.Scales[snappedScaleIndex];
            GottenSnappedScaleEventArgs e = new GottenSnappedScaleEventArgs(snappedScale, snappedScaleIndex);

            if (this.GottenSnappedScale != null)
            {
                this.GottenSnappedScale(this, e);
            }

            // Reading the values back from the args is what lets a handler override the snapped
            // scale and zoom index.
            snappedScale = e.SnappedScale;
            snappedScaleIndex = e.SnappedScaleIndex;

            // Scale keeps the requested scale, while SnappedScale and every tile use the snapped
            // one, possibly overridden.
            matrixResult.Scale = worldScale;
            matrixResult.SnappedScale = snappedScale;
            matrixResult.SnappedScaleIndex = snappedScaleIndex;

            // World units per pixel at the snapped scale, scaled by 96 over DotsPerInch: at 96 dpi
            // the converted value is used unchanged, and at 192 dpi it is halved.
            double resolution = GeoConversion.ConvertToResolution(snappedScale, this.Unit) * 96d / this.DotsPerInch;
            double tileActualWidth = resolution * this.TileWidth;
            double tileActualHeight = resolution * this.TileHeight;

            // Clipping to MaxBound keeps column and row numbers from starting before the grid
            // origin.
            GeoBound targetBounds = AdjustBoundInRange(worldBound);

            int startCol = 0;
            int startRow = 0;
            int endCol = 0;
            int endRow = 0;

            // Rounding to six decimals before Floor and Ceiling stops floating-point noise such as
            // 2.9999999999 from adding or losing a tile. With MaxBound.MinX 0, a tile width of 100
            // world units, view MinX 250 and MaxX 420, startCol is 2 and endCol is 5, so three
            // columns are covered.
            startCol = (int)Math.Floor(Math.Round((targetBounds.MinX - MaxBound.MinX) / tileActualWidth, 6));
            endCol = (int)Math.Ceiling(Math.Round((targetBounds.MaxX - MaxBound.MinX) / tileActualWidth, 6));

            // Rows count downward from MaxBound.MaxY, so row 0 is the top strip and the view's
            // upper edge sets the first row.
            startRow = (int)Math.Floor(Math.Round((MaxBound.MaxY - targetBounds.MaxY) / tileActualHeight, 6));
            endRow = (int)Math.Ceiling(Math.Round((MaxBound.MaxY - targetBounds.MinY) / tileActualHeight, 6));

            int columnCount = 0;
            int rowCount = 0;

            columnCount = endCol - startCol;
            rowCount = endRow - startRow;

            // Pixel size of the whole block: three columns of 256-pixel tiles give 768.
            matrixResult.TilesWidth = columnCount * this.TileWidth;
            matrixResult.TilesHeight = rowCount * this.TileHeight;

            // The combined bound snaps outward to whole tiles: its left and top edges are those of
            // the first column and row, and the right and bottom edges come from the block's pixel
            // size times the resolution.
            double startTourleX = MaxBound.MinX + startCol * tileActualWidth;
            double endBottomY = MaxBound.MaxY - startRow * tileActualHeight;
            double endTopRightX = startTourleX + matrixResult.TilesWidth * resolution;
            double startTopY = endBottomY - matrixResult.TilesHeight * resolution;

            matrixResult.TilesBound = new GeoBound(startTourleX, startTopY, endTopRightX, endBottomY);

            // The array is indexed from zero, so grid positions are shifted by startCol and
            // startRow when stored.
            Tile[,] tiles = new Tile[rowCount, columnCount];
            for (int row = startRow; row < endRow; row++)
            {
                for (int col = startCol; col < endCol; col++)
                {
                    // Each tile's edges come from its own column and row measured from MaxBound,
                    // not from the clipped view.
                    double tileStartX = MaxBound.MinX + col * tileActualWidth;
                    double tileEndTopY = MaxBound.MaxY - row * tileActualHeight;

                    double tileEndBottomRightX = tileStartX + tileActualWidth;
                    double tileStartBottomY = tileEndTopY - tileActualHeight;
                    Tile tile = new Tile();
                    tile.Column = col;
                    tile.Bound = new GeoBound(tileStartX, tileStartBottomY, tileEndBottomRightX, tileEndTopY);
                    tile.Height = this.TileHeight;
                    tile.Row = row;
                    tile.Scale = snappedScale;
                    tile.Width = this.TileWidth;
                    // Zoom holds the position of the snapped scale in Scales.
                    tile.Zoom = snappedScaleIndex;
                    tiles[row - startRow, col - startCol] = tile;
                }
            }

            // Tiles reach the result in centre-first order rather than row-major order.
            GetSortedTiles(tiles).ForEach(t => matrixResult.Tiles.Add(t));

            return matrixResult;
        }

        /// <summary>
        /// Sort tiles to a Collection,which start with the most middle tile and then circle move.
        /// </summary>
        public static Collection<Tile> GetSortedTiles(Tile[,] tiles)
        {
            Collection<Tile> sortedTiles = new Collection<Tile>();

            // Walks the array as a clockwise spiral from the top-left element: along the top row,
            // down the right column, back along the bottom row and up the left column, shrinking
            // the bounds after each side. Every element is inserted at the front, so the last one
            // visited, the innermost, comes first. For a 3 by 3 array the visit order ends
            // (1,0),(1,1), so the result begins (1,1),(1,0),(2,0).
            int direction = 0;
            int vStart = tiles.GetLowerBound(0);
            int vEnd = tiles.GetUpperBound(0);
            int hStart = tiles.GetLowerBound(1);
            int hEnd = tiles.GetUpperBound(1);

            int vIndex = vStart;
            int hIndex = hStart;

            // Runs exactly once per element, so an empty array returns an empty collection.
            for (int i = 0, count = tiles.GetLength(0) * tiles.GetLength(1); i < count; i++)
            {
                switch (direction)
                {
                    case 0:
                        {
                            sortedTiles.Insert(0, tiles[vIndex, hIndex]);
                            if (hIndex < hEnd)
                            {
                                hIndex++;
                            }
                            else
                            {
                                // Top row finished: step down and drop that row from the remaining
                                // range.
                                direction++;
                                vIndex++;
                                vStart++;
                            }
                            break;
                        }
                    case 1:
                        {
                            sortedTiles.Insert(0, tiles[vIndex, hIndex]);
                            if (vIndex < vEnd)
                            {
                                vIndex++;
                            }
                            else
                            {
                                // Right column finished: step left and drop that column.
                                direction++;
                                hIndex--;
                                hEnd--;
                            }
                            break;
                        }
                    case 2:
                        {
                            sortedTiles.Insert(0, tiles[vIndex, hIndex]);
                            if (hIndex > hStart)
                            {
                                hIndex--;
                            }
                            else
                            {
                                // Bottom row finished: step up and drop that row.
                                direction++;
                                vIndex--;
                                vEnd--;
                            }
                            break;
                        }
                    case 3:
                        {
                            sortedTiles.Insert(0, tiles[vIndex, hIndex]);
                            if (vIndex > vStart)
                            {
                                vIndex--;
                            }
                            else
                            {
                                // Left column finished: step right, drop that column and start the
                                // next inner ring.
                                direction = 0;
                                hIndex++;
                                hStart++;
                            }
                            break;
                        }
                }
            }

            return sortedTiles;
        }

        private GeoBound AdjustBoundInRange(GeoBound targetBounds)
        {
            // Clamps each edge to MaxBound on its own, so a view partly outside keeps only its
            // overlap; a MinX of -50 with MaxBound.MinX 0 becomes 0.
            double x0 = targetBounds.MinX;
            if (x0 < MaxBound.MinX)
            {
                x0 = MaxBound.MinX;
            }

            double x1 = targetBounds.MaxX;
            if (x1 > MaxBound.MaxX)
            {
                x1 = MaxBound.MaxX;
            }

            double y1 = targetBounds.MaxY;
            if (y1 > MaxBound.MaxY)
            {
                y1 = MaxBound.MaxY;
            }
            double y0 = targetBounds.MinY;
            if (y0 < MaxBound.MinY)
            {
                y0 = MaxBound.MinY;
            }

            return new GeoBound(x0, y0, x1, y1);
        }
    }

    /// <summary>
    /// Output of Query: the tiles in centre-first order, the requested and snapped scales, the zoom
    /// index, and the pixel size and world bound of the whole tile block.
    /// </summary>
    public class TileMatrixResult
    {
        public TileMatrixResult()
        {
            this.Tiles = new Collection<Tile>();
        }

        public Collection<Tile> Tiles { get; private set; }

        public double Scale { get; set; }

        public double SnappedScale { get; set; }

        public int SnappedScaleIndex { get; set; }

        public int TilesWidth { get; set; }

        public int TilesHeight { get; set; }

        public GeoBound TilesBound { get; set; }
    }
}
