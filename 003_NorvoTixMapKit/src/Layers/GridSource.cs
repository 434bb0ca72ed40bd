/*
 * Serves a regular grid of interpolated values as features, one square feature per cell, with the
 * value held in a single column. The static GenerateGridInfo methods build that grid:
 * GenerateGridPoints interpolates every cell on the thread pool, then the values are copied into a
 * GridInfo with NaN replaced by the no-data value. Once a GridInfo is assigned, the query
 * overrides turn a bound or an id list into row and column ranges and build cell features through
 * GetCellBound. Rows count down from the grid bound's top edge and columns rightward from its left
 * edge, and each cell's id is "row-column".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
	public class GridSource : FeatureSource
	{
		/// <summary>
		/// Name of the only column, and the key under which every feature stores its cell value as
		/// an invariant-culture string.
		/// </summary>
		private static readonly string cellValueColumnName = "CellValue";

		private GridInfo gridInfo;

		private Collection<FeatureColumn> columns;

		public GridSource()
			: this(null)
		{
		}

		public GridSource(GridInfo gridInfo)
		{
			this.gridInfo = gridInfo;
		}

		public GridInfo GridInfo
		{
			get { return gridInfo; }
			set { gridInfo = value; }
		}

		public List<double> GetDistinctCellValues()
		{
			return GetDistinctCellValues(null);
		}

		/// <summary>
		/// round is a digit count for Math.Round, which rounds midpoints to even by default, so
		/// 2.25 with round 1 becomes 2.2 before duplicates are compared.
		/// </summary>
		public List<double> GetDistinctCellValues(int? round)
		{
			Open();

			IEnumerable<double> values = GetCellValues();
            if (round.HasValue)
            {
                values = values.Select(c => Math.Round(c, round.Value));
            }
            	
			// Except also removes duplicates. NoDataValue, which marks cells the interpolation could
			// not fill, is dropped along with NaN. With rounding on, NoDataValue is only
			// matched when it survives rounding unchanged.
			return values.Distinct()
				.Except(new double[] { double.NaN, GridInfo.NoDataValue })
				.ToList();
		}

		protected override void OpenCore()
		{
			if (GridInfo == null)
			{
				throw new InvalidOperationException(string.Format("{0} is not set.", "GridInfo"));
			}

			base.OpenCore();
		}

		protected override GeoBound GetBoundCore()
		{
            // Null while no GridInfo is set; every query below measures cell positions from this
            // bound.
            return gridInfo?.GetBound();
		}

		protected override Collection<FeatureColumn> GetColumnsCore()
		{
			// Built on the first request and reused afterwards.
			return columns ?? (columns = new Collection<FeatureColumn>
			{
				new FeatureColumn(cellValueColumnName, "double", 8)
			});
		}

		protected override IEnumerable<Feature> GetFeaturesCore(IEnumerable<string> columns)
		{
			// Every cell is returned by querying a square box that reaches 1e9 units in each
			// direction from the origin.
			return GetFeaturesInsideBound(new GeoBound(-1e9, -1e9, 1e9, 1e9));
		}

		protected override Collection<Feature> GetFeaturesToDrawCore(GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
		{
			return GetFeaturesInsideBound(drawingBound, drawingFilter);
		}

		protected override IEnumerable<Feature> GetFeaturesIntersectsBoundCore(GeoBound bound, IEnumerable<string> columns)
		{
			return GetFeaturesInsideBound(bound);
		}

		protected override IEnumerable<Feature> GetFeaturesOutsideBoundCore(GeoBound bound, IEnumerable<string> columns)
		{
			var result = new Collection<Feature>();

			GeoBound gridBound = GetBoundCore();
			// A bound that misses the grid leaves every cell outside it.
			bool disjoint = gridBound.Disjoints(bound);

			// With no overlap, the grid bound is used here so the index math below has numbers to
			// work on, and the disjoint flag then keeps every cell. Otherwise the ranges match
			// GetFeaturesInsideBound's, so a cell the bound touches even partly is not returned.
			GeoBound intersection = disjoint ? gridBound : gridBound.GetIntersection(bound);
			var intersectionMinColumn = (int)Math.Floor((intersection.MinX - gridBound.MinX) / GridInfo.CellSize);
			var intersectionMaxColumn = (int)Math.Ceiling((intersection.MaxX - gridBound.MinX) / GridInfo.CellSize);
			var intersectionMinRow = (int)Math.Floor((gridBound.MaxY - intersection.MaxY) / GridInfo.CellSize);
			var intersectionMaxRow = (int)Math.Ceiling((gridBound.MaxY - intersection.MinY) / GridInfo.CellSize);
			for (int row = 0; row < GridInfo.RowCount; row++)
			{
				for (int column = 0; column < GridInfo.ColumnCount; column++)
				{
					if (disjoint || row < intersectionMinRow || row >= intersectionMaxRow
						|| column < intersectionMinColumn || column >= intersectionMaxColumn)
					{
						GeoBound cellBound = GetCellBound(row, column, gridBound);
						var newFeature = new Feature(cellBound, cellBound.Id);
						newFeature.FieldValues.Add(cellValueColumnName, GridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
						result.Add(newFeature);
					}
				}
			}

			return result;
		}

		protected override IEnumerable<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> columns)
		{
			var result = new Collection<Feature>();

			foreach (string orgId in ids)
			{
				// Ids are read in the "row-column" form that GetCellBound writes; any id not made
				// of exactly two integer pieces is passed over without a result.
				string[] segments = orgId.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
				if (segments.Length == 2)
				{
					var row = 0;
					if (Int32.TryParse(segments[0], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out row))
					{
						var column = 0;
						if (Int32.TryParse(segments[1], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out column))
						{
							GeoBound cellBound = GetCellBound(row, column);
							var feature = new Feature(cellBound, cellBound.Id);
							feature.FieldValues.Add(cellValueColumnName, gridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
							result.Add(feature);
						}
					}
				}
			}

			return result;
		}

		public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize)
		{
			// Cells with no value are marked -9999 by default.
			return GenerateGridInfo(gridPoints, gridBound, cellSize, -9999);
		}

		public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData)
		{
			// The default interpolation is inverse-distance weighting with power 2 and no radius
			// limit.
			return GenerateGridInfo(gridPoints, gridBound, cellSize, noData, new InverseDistanceWeightedInterpolation());
		}

		public static GridInfo GenerateGridInfo(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
		{
			GridPoint[,] calculatedPoints = GenerateGridPoints(gridPoints, gridBound, cellSize, noData, interpolation);

			// Same ceiling formula as GenerateGridPoints, so both arrays have the same dimensions;
			// a height of 10 with cell size 3 gives 4 rows.
			var rowCount = (int)Math.Ceiling(gridBound.Height / cellSize);
			var columnCount = (int)Math.Ceiling(gridBound.Width / cellSize);

			var result = new GridInfo();
			result.ColumnCount = columnCount;
			result.RowCount = rowCount;
			// Rows run down from MaxY, so a partial last row reaches below the bound, and so does the
			// lower left.
			result.LowerLeft = new GeoPoint(gridBound.MinX, gridBound.MaxY - rowCount * cellSize);
			result.CellSize = cellSize;
			result.NoDataValue = noData;

			var cellValues = new double[result.RowCount, result.ColumnCount];
			result.CellValues = cellValues;
			for (int row = 0; row < rowCount; row++)
			{
				for (int column = 0; column < columnCount; column++)
				{
					// The computed points share the grid's row/column layout, so values copy
					// across index for index; a cell the interpolation cannot fill gets noData.
					cellValues[row, column] = double.IsNaN(calculatedPoints[row, column].Value) ? noData : calculatedPoints[row, column].Value;
				}
			}

			return result;
		}

		public static GridPoint[,] GenerateGridPoints(IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
		{
			var rowCount = (int)Math.Ceiling(gridBound.Height / cellSize);
			var columnCount = (int)Math.Ceiling(gridBound.Width / cellSize);
			var points = new GridPoint[rowCount, columnCount];

			int taskCount = rowCount * columnCount;
			// The event starts signalled when there are no cells; otherwise WaitOne below would
			// block forever, since no work item would ever set it.
			var resetEvent = new ManualResetEvent(taskCount == 0);
			// Each work item interpolates one cell and stores a point at the cell centroid. The
			// item that brings the shared counter to zero releases the waiting caller. The
			// interpolation object and the gridPoints sequence are used from several pool threads
			// at the same time.
			WaitCallback workItem = delegate(object obj)
			{
				var item = (CalculateGridCellState)obj;
				GeoPoint centroid = item.CellBound.GetCentroid();
				double value = interpolation.Interpolate(item.CellBound, gridPoints);
				lock (points)
				{
					points[item.Row, item.Column] = new GridPoint(centroid.X, centroid.Y, value);
				}

				if (Interlocked.Decrement(ref taskCount) == 0)
				{
					resetEvent.Set();
				}
			};
			for (int row = 0; row < rowCount; row++)
			{
				for (int column = 0; column < columnCount; column++)
				{
					// Row 0 starts at MaxY and column 0 at MinX; with cell size 5 and MinX 100,
					// column 2 spans 110 to 115.
					double cellMinX = gridBound.MinX + column * cellSize;
					double cellMaxY = gridBound.MaxY - row * cellSize;

					double cellMaxX = cellMinX + cellSize;
					double cellMinY = cellMaxY - cellSize;

					var cellBound = new GeoBound(cellMinX, cellMinY, cellMaxX, cellMaxY);

					var state = new CalculateGridCellState(column, row, cellBound);
					ThreadPool.QueueUserWorkItem(workItem, state);
				}
			}

			// Blocks until every queued cell has been written, so the returned array is complete.
			resetEvent.WaitOne();

			return points;
		}

		private Collection<Feature> GetFeaturesInsideBound(GeoBound bound, DrawingFilter drawingFilter = null)
		{
			drawingFilter = null;
			var result = new Collection<Feature>();

			GeoBound gridBound = GetBoundCore();
			if (gridBound.Disjoints(bound))
			{
				return result;
			}

			GeoBound intersection = gridBound.GetIntersection(bound);
			// Cells the bound covers only in part count too, at the far edges as at the near ones.
			var intersectionMinColumn = (int)Math.Floor((intersection.MinX - gridBound.MinX) / GridInfo.CellSize);
			// Upper indices are exclusive and clamped to the grid's counts; with MinX 0, cell size
			// 10 and an intersection from 15 to 32, columns 1, 2 and 3 are returned.
			var intersectionMaxColumn = Math.Min(GridInfo.ColumnCount, (int)Math.Ceiling((intersection.MaxX - gridBound.MinX) / GridInfo.CellSize));
			// Row indices grow downward, so the intersection's top edge gives the first row and
			// its bottom edge the last.
			var intersectionMinRow = (int)Math.Floor((gridBound.MaxY - intersection.MaxY) / GridInfo.CellSize);
			var intersectionMaxRow = Math.Min(GridInfo.RowCount, (int)Math.Ceiling((gridBound.MaxY - intersection.MinY) / GridInfo.CellSize));
			for (int row = intersectionMinRow; row < intersectionMaxRow; row++)
			{
				for (int column = intersectionMinColumn; column < intersectionMaxColumn; column++)
				{
					GeoBound cellBound = GetCellBound(row, column, gridBound);
				    DrawingFilterResult filterResult;
                    if (drawingFilter == null)
				    {
				        filterResult = DrawingFilterResult.Include;
				    }
                    else
				    {
				        filterResult = drawingFilter.Filter(cellBound);
				    }

					if (filterResult == DrawingFilterResult.Include)
					{
						var newFeature = new Feature(cellBound, cellBound.Id);
						newFeature.FieldValues.Add(cellValueColumnName, gridInfo.CellValues[row, column].ToString(CultureInfo.InvariantCulture));
						result.Add(newFeature);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Yields the two-dimensional array in row-major order, one value at a time.
		/// </summary>
		private IEnumerable<double> GetCellValues()
		{
			foreach (double value in gridInfo.CellValues)
			{
				yield return value;
			}
		}

		/// <summary>
		/// Without a base bound, the grid's own bound is used. cellMaxY holds the lower edge and
		/// cellMinY the upper one, and they are passed in that order, so row 1 with cell size 10
		/// under MaxY 50 spans y 30 to 40. The id is "row-column", the form GetFeaturesByIdsCore
		/// reads back.
		/// </summary>
		private GeoBound GetCellBound(int row, int column, GeoBound baseBound = null)
		{
			baseBound = baseBound ?? GetBoundCore();
			double cellMinX = baseBound.MinX + column * GridInfo.CellSize;
			double cellMaxY = baseBound.MaxY - (row + 1) * GridInfo.CellSize;

			double cellMaxX = cellMinX + GridInfo.CellSize;
			double cellMinY = cellMaxY + GridInfo.CellSize;

			var cellBound = new GeoBound(cellMinX, cellMaxY, cellMaxX, cellMinY)
			{
				Id = string.Format("{0}-{1}", row, column)
			};
			return cellBound;
		}

		/// <summary>
		/// Carries one cell's indices and bound from the queuing loop to its thread-pool work item.
		/// </summary>
		private class CalculateGridCellState
		{
			public CalculateGridCellState(long column, long row, GeoBound cellExtent)
			{
				Column = column;
				Row = row;
				CellBound = cellExtent;
			}

			public long Column { get; set; }

			public long Row { get; set; }

			public GeoBound CellBound { get; set; }
		}
	}
}
