namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Geometries;

    /// <summary>
    /// GridSource.
    /// </summary>
    public class GridSource : FeatureSource
    {
        private static readonly string DefaultColumnName = "CellValue";

        private GridInfo gridInfo;
        private Collection<FeatureColumn> columns;

        /// <summary>
        /// Initializes a new instance of the GridSource class.
        /// </summary>
        public GridSource()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GridSource class.
        /// </summary>
        /// <param name="gridInfo">The grid information.</param>
        public GridSource(GridInfo gridInfo)
        {
            this.gridInfo = gridInfo;
        }

        /// <summary>
        /// Gets and sets the grid information.
        /// </summary>
        public GridInfo GridInfo
        {
            get
            {
                return this.gridInfo;
            }

            set
            {
                this.gridInfo = value;
            }
        }

        /// <summary>
        /// Gets the distinct values of grid cells.
        /// </summary>
        /// <returns>The distinct values.</returns>
        public List<double> GetDistinctCellValues()
        {
            return this.GetDistinctCellValues(null);
        }

        /// <summary>
        /// Gets the distinct values of grid cells.
        /// </summary>
        /// <param name="round">The number of significant digits in the return value.</param>
        /// <returns>The distinct values.</returns>
        public List<double> GetDistinctCellValues(int? round)
        {
            // Opening first makes a missing GridInfo throw InvalidOperationException here, before
            // CellValues is read.
            this.Open();

            IEnumerable<double> values = this.GetCellValues();

            // round
            if (round.HasValue)
            {
                // Math.Round takes the count of decimal places here. Rounding comes before
                // Distinct, so with round = 1 the values 1.04 and 1.01 both become 1.0 and count
                // once.
                values = values.Select(c => Math.Round(c, round.Value));
            }

            // distinct
            var distinctValues = values.Distinct().Except(new double[] { double.NaN, this.GridInfo.NoDataValue }).ToList();

            // return
            return distinctValues;
        }

        /// <summary>
        /// Open the source.
        /// </summary>
        protected override void OpenCore()
        {
            // Every feature query divides by CellSize and indexes CellValues, so without GridInfo
            // there is nothing to serve.
            if (this.GridInfo == null)
            {
                throw new InvalidOperationException(string.Format("{0} is not set.", "GridInfo"));
            }

            base.OpenCore();
        }

        /// <summary>
        /// Gets the boundary of the source.
        /// </summary>
        /// <returns>The extent.</returns>
        protected override GeoBound GetBoundCore()
        {
            // Yields null while no GridInfo is set; callers below use the result without a null
            // check and so depend on the source being open.
            return this.gridInfo?.GetBound();
        }

        /// <summary>
        /// Gets the columns of the source.
        /// </summary>
        /// <returns>The columns.</returns>
        protected override Collection<FeatureColumn> GetColumnsCore()
        {
            // Built once and cached; the grid exposes the single numeric column that every feature
            // fills.
            return this.columns ?? (this.columns = new Collection<FeatureColumn>
                   {
                       new FeatureColumn(DefaultColumnName, "double", 8)
                   });
        }

        /// <summary>
        /// Gets the features of the source.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <returns>
        /// The features.
        /// </returns>
        protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
        {
            // Stands in for "everything": a box of ±1e9 on each axis covers any grid whose
            // coordinates stay inside it, so every cell comes back. Cells beyond it would be
            // silently left out.
            return this.GetFeaturesCore(new GeoBound(-1e9, -1e9, 1e9, 1e9), null);
        }

        /// <summary>
        /// Gets the features of the source.
        /// </summary>
        /// <param name="drawingBound">The drawing bound.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="drawingFilter">The drawing filter.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <returns>The features.</returns>
        protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
        {
            return this.GetFeaturesCore(drawingBound, drawingFilter);
        }

        /// <summary>
        /// Gets the features that intersects the bound.
        /// </summary>
        /// <param name="bound">The bound.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The features.</returns>
        protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            return this.GetFeaturesCore(bound, null);
        }

        /// <summary>
        /// Gets the features outside the bound.
        /// </summary>
        /// <param name="bound">The bound.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The features.</returns>
        protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
        {
            Collection<Feature> features = new Collection<Feature>();

            GeoBound thisBound = this.GetBoundCore();

            // When the query box misses the grid entirely, every cell lies outside it.
            bool disjoint = thisBound.Disjoints(bound);

            GeoBound intersection = disjoint ? thisBound : thisBound.GetIntersection(bound);

            // Whole-cell offsets of the overlap, taken from the grid's left edge for columns and
            // its top edge for rows. For example, grid MinX 0, CellSize 10 and overlap MinX 25
            // give floor(2.5) = 2.
            int minColumn = (int)Math.Floor((intersection.MinX - thisBound.MinX) / this.GridInfo.CellSize);
            int maxColumn = (int)Math.Ceiling((intersection.MaxX - thisBound.MinX) / this.GridInfo.CellSize);
            int minRow = (int)Math.Floor((thisBound.MaxY - intersection.MaxY) / this.GridInfo.CellSize);
            int maxRow = (int)Math.Ceiling((thisBound.MaxY - intersection.MinY) / this.GridInfo.CellSize);

            for (int row = 0; row < this.GridInfo.RowCount; row++)
            {
                for (int column = 0; column < this.GridInfo.ColumnCount; column++)
                {
                    // continue if intersected
                    if (!disjoint && row >= minRow && row < maxRow && column >= minColumn && column < maxColumn)
                    {
                        continue;
                    }

                    GeoBound cellBound = this.GetCellBound(row, column, thisBound);

                    Feature feature = new Feature(cellBound, cellBound.Id);
                    // Values go out as invariant-culture text so the decimal separator does not
                    // depend on the thread culture.
                    feature.FieldValues.Add(DefaultColumnName, this.GridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
                    features.Add(feature);
                }
            }

            return features;
        }

        /// <summary>
        /// Gets the features of the source.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>The features.</returns>
        protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
        {
            Collection<Feature> features = new Collection<Feature>();

            foreach (string id in ids)
            {
                // Ids take the form "row-column", as written by GetCellBound. RemoveEmptyEntries
                // means a leading minus sign is not kept, and any id that does not split into
                // exactly two parts is skipped without error.
                string[] ss = id.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                if (ss.Length != 2)
                {
                    continue;
                }

                int row = 0;
                // Unparseable parts skip the id instead of failing the whole request. Parsed
                // indices are not range-checked against the grid.
                if (!int.TryParse(ss[0], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out row))
                {
                    continue;
                }

                int column = 0;
                if (!int.TryParse(ss[1], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out column))
                {
                    continue;
                }

                GeoBound bound = this.GetCellBound(row, column);

                Feature feature = new Feature(bound, bound.Id);
                feature.FieldValues.Add(DefaultColumnName, this.gridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
                features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Generates the grid information.
        /// </summary>
        /// <param name="gridPoints">The grid points.</param>
        /// <param name="gridBound">The grid bound.</param>
        /// <param name="cellSize">The size of the cell.</param>
        /// <returns>The grid information.</returns>
        public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize)
        {
            // -9999 is the no-data value used when the caller gives none.
            return GenerateGridInfo(gridPoints, gridBound, cellSize, -9999);
        }

        /// <summary>
        /// Generates the grid informaion.
        /// </summary>
        /// <param name="gridPoints">The grid points.</param>
        /// <param name="gridBound">The grid bound.</param>
        /// <param name="cellSize">The size of the cell.</param>
        /// <param name="noData">The no data value.</param>
        /// <returns>The grid information.</returns>
        public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData)
        {
            // Defaults to inverse distance weighting with power 2 and no radius limit.
            return GenerateGridInfo(gridPoints, gridBound, cellSize, noData, new InverseDistanceWeightedInterpolation());
        }

        /// <summary>
        /// Generates the grid information.
        /// </summary>
        /// <param name="gridPoints">The grid points.</param>
        /// <param name="gridBound">The grid bound.</param>
        /// <param name="cellSize">The size of the cell.</param>
        /// <param name="noData">The no data value.</param>
        /// <param name="interpolation">The interpolation.</param>
        /// <returns>The grid information.</returns>
        public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
        {
            // Interpolation runs first; the loop below only copies each point's value into the
            // plain value array kept by GridInfo.
            GridPoint[,] points = GenerateGridPoints(gridPoints, gridBound, cellSize, noData, interpolation);

            int rowCount = (int)Math.Ceiling(gridBound.Height / cellSize);
            int columnCount = (int)Math.Ceiling(gridBound.Width / cellSize);

            GridInfo info = new GridInfo();
            info.ColumnCount = columnCount;
            info.RowCount = rowCount;
            info.LowerLeft = new GeoPoint(gridBound.LowerLeft);
            info.CellSize = cellSize;
            info.NoDataValue = noData;
            // CellValues is indexed [row, column].
            double[,] cellValues = new double[info.RowCount, info.ColumnCount];
            info.CellValues = cellValues;

            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    cellValues[row, column] = points[row, column].Value;
                }
            }

            return info;
        }

        /// <summary>
        /// Generates the grid points.
        /// </summary>
        /// <param name="gridPoints">The points.</param>
        /// <param name="gridBound">The bound.</param>
        /// <param name="cellSize">Size of the cell.</param>
        /// <param name="noData">The no data.</param>
        /// <param name="interpolation">The interpolation.</param>
        /// <returns>The grid points.</returns>
        public static GridPoint[,] GenerateGridPoints(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
        {
            // create points
            int rowCount = (int)Math.Ceiling(gridBound.Height / cellSize);
            int columnCount = (int)Math.Ceiling(gridBound.Width / cellSize);
            GridPoint[,] points = new GridPoint[rowCount, columnCount];

            // Counts the work items still running. Each one decrements it, and the item that
            // reaches zero releases the wait below.
            int taskCount = rowCount * columnCount;

            // Not signalled at first unless there are no cells, so WaitOne blocks until the last
            // queued cell has finished.
            ManualResetEvent resetEvent = new ManualResetEvent(taskCount == 0);

            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    // Cell edges run from the top-left corner: columns step right from MinX and
                    // rows step down from MaxY. For example, with MaxY 100 and CellSize 10, row 2
                    // spans y 70 to 80.
                    double left = gridBound.MinX + (column * cellSize);
                    double upper = gridBound.MaxY - (row * cellSize);
                    double right = left + cellSize;
                    double bottom = upper - cellSize;

                    GeoBound cellBound = new GeoBound(left, bottom, right, upper);

                    // Each work item gets its own state object, so no item reads loop variables
                    // that later iterations change.
                    CalculateGridCellState state = new CalculateGridCellState(column, row, cellBound);

                    ThreadPool.QueueUserWorkItem(obj =>
                    {
                        CalculateGridCellState s = (CalculateGridCellState)obj;

                        GeoPoint centroid = s.CellBound.GetCentroid();

                        // gridPoints is enumerated once per cell and from many threads at once, so
                        // it must support concurrent reading and give the same points on each
                        // pass.
                        double value = interpolation.Interpolate(s.CellBound, gridPoints);

                        // Writes to the shared array are serialized under this lock.
                        lock (points)
                        {
                            points[s.Row, s.Column] = new GridPoint(centroid.X, centroid.Y, value);
                        }

                        // Interlocked keeps the countdown exact when items finish at the same
                        // moment; a plain decrement could lose a count and leave WaitOne blocked
                        // for good.
                        if (Interlocked.Decrement(ref taskCount) == 0)
                        {
                            resetEvent.Set();
                        }
                    }, state);
                }
            }

            // Blocks the caller until every cell has been written, so the returned array is
            // complete.
            resetEvent.WaitOne();

            return points;
        }

        private Collection<Feature> GetFeaturesCore(GeoBound bound, DrawingFilter drawingFilter = null)
        {
            drawingFilter = null;
            Collection<Feature> features = new Collection<Feature>();

            GeoBound cellBound = this.GetBoundCore();

            if (cellBound.Disjoints(bound))
            {
                return features;
            }

            GeoBound intersection = cellBound.GetIntersection(bound);

            // Whole-cell offsets of the overlap, taken from the grid's left and top edges. For
            // example, an overlap whose right edge lies 35 from the grid's left edge, with
            // CellSize 10, gives ceiling(3.5) = 4, used as an exclusive limit.
            int minRow = (int)Math.Floor((intersection.MinX - cellBound.MinX) / this.GridInfo.CellSize);
            int maxRow = (int)Math.Ceiling((intersection.MaxX - cellBound.MinX) / this.GridInfo.CellSize);
            int minColumn = (int)Math.Floor((cellBound.MaxY - intersection.MaxY) / this.GridInfo.CellSize);
            int maxColumn = (int)Math.Ceiling((cellBound.MaxY - intersection.MinY) / this.GridInfo.CellSize);

            for (int row = minColumn; row < maxColumn; row++)
            {
                for (int column = minRow; column < maxRow; column++)
                {
                    GeoBound innerBound = this.GetCellBound(row, column, cellBound);

                    DrawingFilterResult result = DrawingFilterResult.Include;
                    if (drawingFilter != null)
                    {
                        result = drawingFilter.Filter(innerBound);
                    }

                    if (result == DrawingFilterResult.Include)
                    {
                        Feature feature = new Feature(innerBound, innerBound.Id);
                        feature.FieldValues.Add(DefaultColumnName, this.gridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
                        features.Add(feature);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Enumerates a 2D array in row-major order; the result is lazy and reads CellValues as it
        /// stands during enumeration.
        /// </summary>
        private IEnumerable<double> GetCellValues()
        {
            foreach (var cellValue in this.gridInfo.CellValues)
            {
                yield return cellValue;
            }
        }

        private GeoBound GetCellBound(int row, int column, GeoBound gridBound = null)
        {
            // Callers that loop over many cells pass the bound in, so it is computed once per
            // query and not once per cell.
            gridBound = gridBound ?? this.GetBoundCore();
            double left = gridBound.MinX + (column * this.GridInfo.CellSize);
            double upper = gridBound.MaxY - ((row + 1) * this.GridInfo.CellSize);
            double right = left + this.GridInfo.CellSize;
            double bottom = upper + this.GridInfo.CellSize;
            GeoBound cellBound = new GeoBound(left, upper, right, bottom);
            // This id is the key that GetFeaturesByIdsCore parses back into row and column.
            cellBound.Id = string.Format("{0}-{1}", row, column);
            return cellBound;
        }

        /// <summary>
        /// Carries one cell's indices and bound into a thread-pool work item.
        /// </summary>
        private class CalculateGridCellState
        {
            public long Column { get; set; }

            public long Row { get; set; }

            public GeoBound CellBound { get; set; }

            public CalculateGridCellState(long column, long row, GeoBound cellBound)
            {
                this.Column = column;
                this.Row = row;
                this.CellBound = cellBound;
            }
        }
    }
}
