/*
 * A grid source backed by an ASCII grid file on disk. Opening checks that the file exists and
 * parses it through `GridFileReader` into `GridInfo`, and closing drops that data. The static
 * `Create` overloads fill in a default no-data value and interpolation, build a grid from sample
 * points, and write it in the same header-then-rows layout the reader expects. Each returns a new
 * source pointing at the written file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Resources;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    public class GridFileSource : GridSource
    {
        private string _filePath;

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GridFileSource(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _filePath; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _filePath = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override void OpenCore()
        {
            // Throws before any read if the path is missing, so the reader never runs against an
            // absent file.
            ValidationHelper.ThrowIfFileDoesNotExist(FilePath);
            using (var sr = new StreamReader(File.OpenRead(FilePath)))
            {
                // The reader is closed before the base open runs, and `GridInfo` is already set by
                // then.
                GridInfo = sr.GetGridInfo();
            }
            base.OpenCore();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override void CloseCore()
        {
            // The base closes first, then the parsed grid is released, so a later open re-reads
            // the file.
            base.CloseCore();
            GridInfo = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public override ValidationResult Validate()
        {
            var message = string.Empty;
            var success = true;
            // Only existence is checked. A file that exists but cannot be parsed still validates
            // as successful.
            if (!File.Exists(FilePath))
            {
                success = false;
                message = string.Format("{0} doesn't exist.", Path.GetFileName(FilePath));
            }

            return new ValidationResult(success, message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize)
        {
            // -9999 is used as the no-data value when none is given.
            return Create(filePath, gridPoints, gridBound, cellSize, -9999);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData)
        {
            // Defaults to inverse-distance-weighted interpolation.
            return Create(filePath, gridPoints, gridBound, cellSize, noData, new InverseDistanceWeightedInterpolation());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public static GridFileSource Create(string filePath, IEnumerable<GridPoint> gridPoints, GeoBound gridBound, double cellSize, double noData, GridInterpolation interpolation)
        {
            var gridInfo = GenerateGridInfo(gridPoints, gridBound, cellSize, noData, interpolation);

            // `File.CreateText` overwrites any existing file at this path.
            using (var sw = File.CreateText(filePath))
            {
                // Header lines must stay in this order, since `GridFileReader` reads them by
                // position and not by name.
                sw.WriteLine("ncols {0}", gridInfo.ColumnCount.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("nrows {0}", gridInfo.RowCount.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("xllcorner {0}", gridInfo.LowerLeft.X.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("yllcorner {0}", gridInfo.LowerLeft.Y.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("cellsize {0}", gridInfo.CellSize.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine("NODATA_Value {0}", gridInfo.NoDataValue.ToString(CultureInfo.InvariantCulture));
                for (var row = 0; row < gridInfo.RowCount; row++)
                {
                    var cvs = new double[gridInfo.ColumnCount];
                    for (var column = 0; column < gridInfo.ColumnCount; column++)
                    {
                        cvs[column] = gridInfo.CellValues[row, column];
                    }
                    // One line per row, row 0 first, values separated by single spaces in
                    // invariant-culture text, matching the reader's split on spaces.
                    sw.WriteLine(string.Join(" ", cvs.Select(cv => cv.ToString(CultureInfo.InvariantCulture))));
                }
                sw.Flush();
            }
            // The returned source is not opened, and the file is parsed only when it is opened.
            return new GridFileSource(filePath);
        }
    }
}
