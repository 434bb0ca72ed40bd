using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// GridFileSource.
    /// </summary>
    public class GridFileSource : GridSource
    {
        #region Private Fields

        private string filePath;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GridFileSource class.
        /// </summary>
        /// <param name="filePath">A path of a grid file.</param>
        public GridFileSource(string filePath)
        {
            FilePath = filePath;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        #endregion       

        #region Protected Methods

        /// <summary>
        /// Returns the overridable implementation of the <see cref="GridSource.Open"/> method on <see cref="GridSource"/>.
        /// <see cref="GridSource.Open"/> may call this method after validating state.
        /// </summary>
        protected override void OpenCore()
        {
            // Fails early with the helper's own error when the file is missing, before any stream
            // is opened.
            ValidationHelper.CheckFileExists(FilePath);

            using (StreamReader reader = new StreamReader(File.OpenRead(FilePath)))
            {
                // The whole grid is loaded into memory here, so the file is not held open after
                // OpenCore.
                GridInfo = reader.ReadGridInfo();
            }

            // GridInfo must be set before the base open runs.
            base.OpenCore();
        }

        /// <summary>
        /// Returns the overridable implementation of the <see cref="GridSource.Close" /> method on
        /// <see cref="GridSource" />. <see cref="GridSource.Close" /> may call this method after validating state.
        /// </summary>
        protected override void CloseCore()
        {
            // The base close runs first, while GridInfo is still available; it is cleared
            // afterward.
            base.CloseCore();
            GridInfo = null;
        }
        

        /// <summary>
        /// Returns the overridable implementation of the <see cref="NorvoTix.MapKit.Shared.IValidatable.Validate()"/> method on
        /// <see cref="NorvoTix.MapKit.Shared.IValidatable"/>.
        /// </summary>
        /// <returns>Returns result of the validation.</returns>
        public override ValidationResult Validate()
        {
            string message = string.Empty;
            bool result = true;

            if (!File.Exists(FilePath))
            {
                result = false;
                message = string.Format("{0} doesn't exist.", Path.GetFileName(FilePath));
            }

            return new ValidationResult(result, message);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a grid file source and a source file.
        /// </summary>
        /// <param name="filePath">A path of a grid file.</param>
        /// <param name="gridPoints">A collection of grid points.</param>
        /// <param name="gridBound">A bounding box of grid area.</param>
        /// <param name="cellSize">A size of each cell.</param>
        /// <returns>Returns a grid file source.</returns>
        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize)
        {
            // Defaults NODATA to -9999.
            return Create(filePath, gridPoints, gridBound, cellSize, -9999);
        }

        /// <summary>
        /// Creates a grid file source and a source file.
        /// </summary>
        /// <param name="filePath">A path of a grid file.</param>
        /// <param name="gridPoints">A collection of grid points.</param>
        /// <param name="gridBound">A bounding box of grid area.</param>
        /// <param name="cellSize">A size of each cell.</param>
        /// <param name="noData">A no data value.</param>
        /// <returns>Returns a grid file source.</returns>
        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData)
        {
            // Uses inverse distance weighting by default.
            return Create(filePath, gridPoints, gridBound, cellSize, noData, new InverseDistanceWeightedInterpolation());
        }

        /// <summary>
        /// Creates a grid file source and a source file.
        /// </summary>
        /// <param name="filePath">A path of a grid file.</param>
        /// <param name="gridPoints">A collection of grid points.</param>
        /// <param name="gridBound">A bounding box of grid area.</param>
        /// <param name="cellSize">A size of each cell.</param>
        /// <param name="noData">A no data value.</param>
        /// <param name="interpolation">A grid interpolation.</param>
        /// <returns>Returns a grid file source.</returns>
        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
        {
            GridInfo gridInfo = GenerateGridInfo(gridPoints, gridBound, cellSize, noData, interpolation);

            // File.CreateText overwrites any existing file at the path. The header order written
            // here matches the positional order GridFileReader expects.
            using (StreamWriter writer = File.CreateText(filePath))
            {
                writer.WriteLine("ncols {0}", gridInfo.ColumnCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("nrows {0}", gridInfo.RowCount.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("xllcorner {0}", gridInfo.LowerLeft.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("yllcorner {0}", gridInfo.LowerLeft.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("cellsize {0}", gridInfo.CellSize.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("NODATA_Value {0}", gridInfo.NoDataValue.ToString(CultureInfo.InvariantCulture));

                for (int rowIndex = 0; rowIndex < gridInfo.RowCount; rowIndex++)
                {
                    double[] currentRowData = new double[gridInfo.ColumnCount];

                    for (int colIndex = 0; colIndex < gridInfo.ColumnCount; colIndex++)
                    {
                        currentRowData[colIndex] = gridInfo.CellValues[rowIndex, colIndex];
                    }

                    // Values are written with the invariant culture and single spaces, which is
                    // the format ReadCellValues parses back.
                    writer.WriteLine(string.Join(" ", currentRowData.Select(cv => cv.ToString(CultureInfo.InvariantCulture))));

                }

                writer.Flush();
            }

            // The returned source is not opened; the file is read again when Open is called.
            return new GridFileSource(filePath);
        }

        #endregion
    }
}
