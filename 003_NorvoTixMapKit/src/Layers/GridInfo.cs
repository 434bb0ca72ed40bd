using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// GridIfno is an AscII-Grid structure that contain grid information.
    /// </summary>
    public class GridInfo
    {
        #region Private Fields

        /// <summary>
        /// Computed once by GetBound and cached. Changing LowerLeft, CellSize or the counts
        /// afterward does not refresh it.
        /// </summary>
        private GeoBound bound;
        private int columnCount;
        private int rowCount;
        private GeoPoint lowerLeft;
        private double cellSize;
        private double noDataValue;
        private double[,] cellValues;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GridInfo class.
        /// </summary>
        public GridInfo()
        {
            // Starts with a GeoPoint so the reader can set X and Y directly without a null check.
            LowerLeft = new GeoPoint();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets column count.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return columnCount;
            }
            set
            {
                columnCount = value;
            }
        }

        /// <summary>
        /// Gets or sets row count.
        /// </summary>
        public int RowCount
        {
            get
            {
                return rowCount;
            }
            set
            {
                rowCount = value;
            }
        }

        /// <summary>
        /// Gets or sets a lower left point.
        /// </summary>
        public GeoPoint LowerLeft
        {
            get
            {
                return lowerLeft;
            }
            set
            {
                lowerLeft = value;
            }
        }

        /// <summary>
        /// Gets or sets a size of each cell.
        /// </summary>
        public double CellSize
        {
            get
            {
                return cellSize;
            }
            set
            {
                cellSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a no data value.
        /// </summary>
        public double NoDataValue
        {
            get
            {
                return noDataValue;
            }
            set
            {
                noDataValue = value;
            }
        }

        /// <summary>
        /// Gets or sets cell values.
        /// </summary>
        public double[,] CellValues
        {
            get
            {
                return cellValues;
            }
            set
            {
                cellValues = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the bounding box that represents the area of the grid information.
        /// </summary>
        /// <returns>Returns the bounding box of the grid information.</returns>
        public GeoBound GetBound()
        {
            if (bound != null)
            {
                return bound;
            }

            double minX = LowerLeft.X;
            double minY = LowerLeft.Y;
            // Example: lower-left (100, 200), 10 columns, 5 rows, cell size 2 gives the bound
            // (100, 200)-(120, 210).
            double maxX = minX + ColumnCount * CellSize;
            double maxY = minY + RowCount * CellSize;

            bound = new GeoBound(minX, minY, maxX, maxY);
            return bound;
        }

        #endregion
    }
}
