/*
 * Splits a map extent into a grid of fixed-pixel tiles at one zoom level and lists the tiles that
 * cover a requested area. Query snaps the requested scale to an entry of Scales and lets
 * GottenSnappedScale handlers override that choice. It turns the scale into a ground size per
 * tile, clips the request to MaxBound with RegularWorldBound, and builds a Tile for every grid
 * cell the clipped area touches. Columns count rightward from MaxBound.MinX and rows count
 * downward from MaxBound.MaxY. GetSortedTiles then reorders that grid so the centre tiles come
 * first in the returned TileMatrixResult.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    using Geometries;

    using Utilities;

    using Math = System.Math;

    /// <summary>
    /// 投影坐标轴的分片类
    /// </summary>
    public partial class TileMatrix
    {
        /// <summary>
        /// Occurs when gotten snapped scale.
        /// </summary>
        public event EventHandler<GottenSnappedScaleEventArgs> GottenSnappedScale;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrix"/> class.
        /// </summary>
        public TileMatrix()
            : this(null, GeoUnit.Unknown, 256, 256)
        {
        }

        /// <summary>
        /// 默认GoogleMap切图为256x256.
        /// </summary>
        /// <param name="maxBound">
        /// The max bound.
        /// </param>
        /// <param name="worldUnit">
        /// The world Unit.
        /// </param>
        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit)
            : this(maxBound, worldUnit, 256, 256)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMatrix"/> class.
        /// </summary>
        /// <param name="maxBound">
        /// The max bound.
        /// </param>
        /// <param name="worldUnit">
        /// The world unit.
        /// </param>
        /// <param name="tileWidth">
        /// The tile width.
        /// </param>
        /// <param name="tileHeight">
        /// The tile height.
        /// </param>
        /// <param name="scales">
        /// The scales.
        /// </param>
        public TileMatrix(GeoBound maxBound, GeoUnit worldUnit, int tileWidth, int tileHeight, IEnumerable<double> scales)
        {
            // Each instance gets a fresh GUID string, so two matrices built from the same
            // arguments still have different Ids.
            this.Id = Guid.NewGuid().ToString();
            this.Unit = worldUnit;
            this.TileWidth = tileWidth;
            this.TileHeight = tileHeight;
            this.MaxBound = maxBound;
            this.Scales = new Collection<double>();
            // Scales are appended in the order supplied, with no sorting and no duplicate removal,
            // so the caller decides which scale each zoom index means.
            scales.ForEach(this.AddScale);
            // DotsPerInch starts from the shared helper default; Query divides by it, so it must
            // not be zero when Query runs.
            this.DotsPerInch = GeoCommonHelper.DotsPerInch;
        }

        /// <summary>
        /// 唯一编码
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 最大范围
        /// </summary>
        public GeoBound MaxBound { get; set; }

        /// <summary>
        /// 缓存块的宽度
        /// </summary>
        public int TileWidth { get; set; }

        /// <summary>
        /// 缓存块的高度
        /// </summary>
        public int TileHeight { get; set; }

        /// <summary>
        /// Gets or sets 单位, 如经纬度(Degree),CGCS2000(Meter)
        /// </summary>
        public GeoUnit Unit { get; set; }

        /// <summary>
        /// 图层缩放级别集
        /// </summary>
        public Collection<double> Scales { get; private set; }

        /// <summary>
        /// Gets or sets 视图像素与英寸之间的比率
        /// </summary>
        public double DotsPerInch { get; set; }

        /// <summary>
        /// 获取指定矩形范围内所有块Kernel
        /// </summary>
        /// <param name="worldBound">
        /// The world bound.
        /// </param>
        /// <param name="worldScale">
        /// The world scale.
        /// </param>
        /// <returns>
        /// The <see cref="TileMatrixResult"/>.
        /// </returns>
        public TileMatrixResult Query(GeoBound worldBound, double worldScale)
        {
            // A returned index past the end of Scales is pulled back to the last entry.
            int index = GeoCommonHelper.GetSnappedScaleIndex(worldScale, this.Scales);
            if (index >= this.Scales.Count)
            {
                index = this.Scales.Count - 1;
            }

            double snappedScale = this.Scales[index];

            // 可通过调用事件外部修改Scale缩放级别
            var e = new GottenSnappedScaleEventArgs(snappedScale, index);
            // Handlers get the snapped values in e and may overwrite both; the two lines after
            // this read them back, so everything below uses the handler's choice.
            this.GottenSnappedScale?.Invoke(this, e);
            snappedScale = e.SnappedScale;
            index = e.SnappedScaleIndex;

            // 当前缩放级别的真实像素大小
            double resolution = GeoConversion.ConvertToResolution(snappedScale, this.Unit) * 96 / this.DotsPerInch;

            // 获取当前视图所在的切图片的块数量
            double tileBoundWidth = resolution * this.TileWidth;
            // Ground size of one tile; for example a resolution of 2 units per pixel and 256-pixel
            // tiles give 512 units. With DotsPerInch at 96 the 96/DotsPerInch factor is 1.
            double tileBoundHeight = resolution * this.TileHeight;

            // 裁剪矩形范围, 使请求的矩形范围与地图最大范围相适应
            GeoBound requestBound = this.RegularWorldBound(worldBound);

            // minx,miny,maxx,maxy 各位于哪一个切片行列上
            int minColumIndex = (int)Math.Floor(Math.Round((requestBound.MinX - this.MaxBound.MinX) / tileBoundWidth, 6));
            // Rounding to 6 decimals before Floor or Ceiling stops float noise such as
            // 2.9999999997 from landing in the wrong tile. Example: MaxBound.MinX 0, tile width
            // 512, request X 600 to 1600 gives min column Floor(1.17)=1 and max column
            // Ceiling(3.125)=4, so columns 1 to 3.
            int maxColumIndex = (int)Math.Ceiling(Math.Round((requestBound.MaxX - this.MaxBound.MinX) / tileBoundWidth, 6));
            int minRowIndex = (int)Math.Floor(Math.Round((this.MaxBound.MaxY - requestBound.MaxY) / tileBoundHeight, 6));
            // The max indices are exclusive upper bounds, which is why the loops below use < and
            // the counts are plain differences.
            int maxRowIndex = (int)Math.Ceiling(Math.Round((this.MaxBound.MaxY - requestBound.MinY) / tileBoundHeight, 6));
            var queryResult = new TileMatrixResult();
            queryResult.Scale = worldScale;
            queryResult.SnappedScale = snappedScale;
            queryResult.SnappedScaleIndex = index;
            queryResult.TilesWidth = (maxColumIndex - minColumIndex) * this.TileWidth;
            // Pixel size of the whole tile block; in the example above 3 columns × 256 gives 768.
            queryResult.TilesHeight = (maxRowIndex - minRowIndex) * this.TileHeight;
            var offsetX = this.MaxBound.MinX + (minColumIndex * tileBoundWidth);
            var offsetY = this.MaxBound.MaxY - (minRowIndex * tileBoundHeight);
            var extentX = offsetX + (queryResult.TilesWidth * resolution);
            var extentY = offsetY - (queryResult.TilesHeight * resolution);
            // TilesBound covers whole tiles, so it is usually larger than the requested bound and
            // snaps to tile edges.
            queryResult.TilesBound = new GeoBound(offsetX, extentY, extentX, offsetY);

            // 求出所有切片块的矩形范围的数组
            var tileKernels = new Tile[maxRowIndex - minRowIndex, maxColumIndex - minColumIndex];
            // Tile rows and columns are absolute grid indices, but the array is stored relative to
            // the first row and column, hence the subtraction on store.
            for (int i = minRowIndex; i < maxRowIndex; i++)
            {
                for (int j = minColumIndex; j < maxColumIndex; j++)
                {
                    var minx = this.MaxBound.MinX + (j * tileBoundWidth);
                    var maxy = this.MaxBound.MaxY - (i * tileBoundHeight);
                    var maxx = minx + tileBoundWidth;
                    var miny = maxy - tileBoundHeight;
                    var tile = new Tile();
                    tile.Column = j;
                    tile.Bound = new GeoBound(minx, miny, maxx, maxy);
                    tile.Height = this.TileHeight;
                    tile.Row = i;
                    tile.Scale = snappedScale;
                    tile.Width = this.TileWidth;
                    // Zoom is the snapped index, which may be the one a GottenSnappedScale handler
                    // set.
                    tile.Zoom = index;
                    tileKernels[i - minRowIndex, j - minColumIndex] = tile;
                }
            }

            // 根据中心点优先加载,确定各块的加载顺序,实现由中心向周边展开加载
            GetSortedTiles(tileKernels).ForEach(t => queryResult.Tiles.Add(t));
            return queryResult;
        }

        /// <summary>
        /// Convert all tiles to a sorted collection.
        /// </summary>
        /// <param name="tiles">The two dimensional tile arrary.</param>
        /// <returns>A collection of <see cref="Tile"/>.</returns>
        public static Collection<Tile> GetSortedTiles(Tile[,] tiles)
        {
            // The method walks the grid in a clockwise spiral from the top-left corner inward and
            // inserts each tile at the front, so the last tile visited, the centre, ends up first.
            Collection<Tile> collection = new Collection<Tile>();

            // 方向：1向右，2向下，3向左，0向上
            int direction = 0;

            // 行
            int minRowIndex = tiles.GetLowerBound(0); // 切块矩阵的从0开始的位置索引
            // These bounds are the ring limits and shrink by one after each side of the spiral is
            // finished.
            int maxRowIndex = tiles.GetUpperBound(0); // 切块矩阵的从0开始的位置索引
            int currentRowIndex = minRowIndex;
            int minColumnIndex = tiles.GetLowerBound(1);
            int maxColumnIndex = tiles.GetUpperBound(1);

            // 列
            int currentColumnIndex = minColumnIndex;

            // 总数
            int length = tiles.GetLength(0) * tiles.GetLength(1);

            // 一定要加索引k，索引保证集合遍历完毕，不然，与行列没有关系是死循环
            for (int k = 0; k < length; k++)
            {
                // Case 0 moves along a row to higher columns, 1 down to higher rows, 2 back to
                // lower columns, 3 up to lower rows. For a 2×2 grid the visit order is
                // [0,0],[0,1],[1,1],[1,0] and the result is the reverse of that.
                switch (direction)
                {
                    case 1: // 右
                        {
                            // Inserting at index 0 rather than appending is what reverses the
                            // visit order.
                            collection.Insert(0, tiles[currentRowIndex, currentColumnIndex]);
                            if (currentRowIndex < maxRowIndex) // 子集合向右递增
                            {
                                currentRowIndex++;
                            }
                            else // 否则右向终止，下一步下向继续
                            {
                                direction++;
                                // Stepping back one column and shrinking maxColumnIndex moves onto
                                // the next side without revisiting the corner tile just added.
                                currentColumnIndex--; // 当前索引移到下一位置
                                maxColumnIndex--; // 列索引收缩一个位置
                            }

                            break;
                        }

                    case 2: // 下
                        {
                            collection.Insert(0, tiles[currentRowIndex, currentColumnIndex]);
                            if (currentColumnIndex > minColumnIndex) // 子集合向下递增
                            {
                                currentColumnIndex--;
                            }
                            else // 否则下向终止，下一步左向继续
                            {
                                direction++;
                                currentRowIndex--; // 当前索引移到下一位置
                                maxRowIndex--; // 行索引收缩一个位置
                            }

                            break;
                        }

                    case 3: // 左
                        {
                            collection.Insert(0, tiles[currentRowIndex, currentColumnIndex]);
                            if (currentRowIndex > minRowIndex) // 子集合向左递增
                            {
                                currentRowIndex--;
                            }
                            else // 否则左向终止，下一步上向继续
                            {
                                // After this side of a 3×3 grid, the only cell left is [1,1],
                                // which is visited last and so ends up first in the collection.
                                direction = 0;
                                currentColumnIndex++; // 当前索引移到下一位置
                                minColumnIndex++; // 列索引收缩一个位置
                            }

                            break;
                        }

                    default: //// 上
                        {
                            collection.Insert(0, tiles[currentRowIndex, currentColumnIndex]);
                            if (currentColumnIndex < maxColumnIndex) // 子集合向上递增
                            {
                                currentColumnIndex++;
                            }
                            else // 否则上向终止，下一步右向继续
                            {
                                direction++;
                                // Moving down a row and raising minRowIndex removes the finished
                                // top row from the spiral.
                                currentRowIndex++; // 当前索引移到下一位置
                                minRowIndex++; // 行索引收缩一个位置
                            }

                            break;
                        }
                }
            }

            // An empty grid gives length 0, so the loop never runs and an empty collection is
            // returned.
            return collection;
        }

        /// <summary>
        /// 调整世界范围，使之不超出最大范围
        /// </summary>
        /// <param name="bound">地理坐标系范围</param>
        /// <returns>经过裁剪后的地理坐标系范围</returns>
        private GeoBound RegularWorldBound(GeoBound bound)
        {
            double minx = bound.MinX;
            if (minx < this.MaxBound.MinX)
            {
                // Each edge is clamped on its own. For example, a request X range of -50 to 300
                // inside a MaxBound X range of 0 to 256 becomes 0 to 256.
                minx = this.MaxBound.MinX;
            }

            double maxx = bound.MaxX;
            if (maxx > this.MaxBound.MaxX)
            {
                maxx = this.MaxBound.MaxX;
            }

            double maxy = bound.MaxY;
            if (maxy > this.MaxBound.MaxY)
            {
                maxy = this.MaxBound.MaxY;
            }

            double miny = bound.MinY;
            if (miny < this.MaxBound.MinY)
            {
                miny = this.MaxBound.MinY;
            }

            return new GeoBound(minx, miny, maxx, maxy);
        }

        /// <summary>
        /// Adds a scale to the zoom level set.
        /// </summary>
        /// <param name="scale">
        /// The scale value
        /// </param>
        private void AddScale(double scale)
        {
            // No range or duplicate check here; any value is accepted.
            this.Scales.Add(scale);
        }
    }
}
