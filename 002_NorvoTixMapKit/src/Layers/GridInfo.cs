/*
 * Holds one parsed or generated grid: its dimensions, lower-left corner, square cell size, no-data
 * marker and cell values indexed `[row, column]`. `GetBound` derives the covered rectangle from
 * those values and caches it on first use.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class GridInfo
    {
        /// <summary>
        /// Filled by the first `GetBound` call and never reset.
        /// </summary>
        private GeoBound _bound;
        private int _columnCount;
        private int _rowCount;
        private GeoPoint _lowerLeft;
        private double _cellSize;
        private double _noDataValue;
        /// <summary>
        /// Indexed `[row, column]`; the reader and the writer both treat row 0 as the first data
        /// line of the file.
        /// </summary>
        private double[,] _cellValues;

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GridInfo()
        {
            // Created up front so the reader can assign `LowerLeft.X` and `LowerLeft.Y` directly.
            LowerLeft = new GeoPoint();
        }

        public int ColumnCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _columnCount; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _columnCount = value; }
        }

        public int RowCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _rowCount; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _rowCount = value; }
        }

        public GeoPoint LowerLeft
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _lowerLeft; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _lowerLeft = value; }
        }

        public double CellSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _cellSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _cellSize = value; }
        }

        public double NoDataValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _noDataValue; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _noDataValue = value; }
        }

        public double[,] CellValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _cellValues; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _cellValues = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GeoBound GetBound()
        {
            // Once cached, later changes to the corner, counts or cell size are not reflected in
            // the returned bound.
            if (_bound != null) return _bound;

            var minX = LowerLeft.X;
            var minY = LowerLeft.Y;
            // Cells are square, so one cell size serves both axes. A lower-left of (100, 200), 4
            // columns, 3 rows and cell size 10 give the bound (100, 200, 140, 230).
            var maxX = minX + ColumnCount * CellSize;
            var maxY = minY + RowCount * CellSize;
            _bound = new GeoBound(minX, minY, maxX, maxY);
            return _bound;
        }
    }
}
