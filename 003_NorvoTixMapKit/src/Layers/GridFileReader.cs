/*
 * Reads an ASCII grid text file into a GridInfo. ReadGridInfo rewinds the stream and reads six
 * header lines in a fixed order: column count, row count, lower-left X, lower-left Y, cell size
 * and no-data value. From each header line it keeps the second space-separated token. It then
 * reads one line per row and parses that line's space-separated numbers as the row's cell values.
 * All numbers are parsed with the invariant culture.
 */
using System;
using System.Linq;
using System.Globalization;
using System.IO;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// GridFileReader provides helper methods.
    /// </summary>
    internal static class GridFileReader
    {
        #region Public Methods

        /// <summary>
        /// Reads grid infomation from a file.
        /// </summary>
        /// <param name="reader">A file reader.</param>
        /// <returns>Returns grid information.</returns>
        public static GridInfo ReadGridInfo(this StreamReader reader)
        {          
            // Rewinds so that the header is read from the start, even if the stream was already
            // read.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);

            GridInfo gridInfo = new GridInfo();
            // Header lines are matched by position, not by key, so their order must not change;
            // for example, "ncols 4" gives 4.
            gridInfo.ColumnCount = ReadValueAsInt(reader);
            gridInfo.RowCount = ReadValueAsInt(reader);
            gridInfo.LowerLeft.X = ReadValueAsDouble(reader);
            gridInfo.LowerLeft.Y = ReadValueAsDouble(reader);
            gridInfo.CellSize = ReadValueAsDouble(reader);
            gridInfo.NoDataValue = ReadValueAsDouble(reader);
            gridInfo.CellValues = ReadCellValues(reader, gridInfo.RowCount, gridInfo.ColumnCount);

            return gridInfo;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Each row line must hold at least columnCount values, or the indexing throws; any extra
        /// values are ignored.
        /// </summary>
        private static double[,] ReadCellValues(this StreamReader reader, int rowCount, int columnCount)
        {
            double[,] cellValues = new double[rowCount, columnCount];
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                double[] currentRowData = ReadSegmentsOfLineAsDouble(reader);
                for (int colIndex = 0; colIndex < columnCount; colIndex++)
                {
                    cellValues[rowIndex, colIndex] = currentRowData[colIndex];
                }
            }
            return cellValues;
        }

        private static int ReadValueAsInt(StreamReader reader)
        {
            return Convert.ToInt32(ReadLastPartOfLine(reader), CultureInfo.InvariantCulture);
        }

        private static double ReadValueAsDouble(StreamReader reader)
        {
            return Convert.ToDouble(ReadLastPartOfLine(reader), CultureInfo.InvariantCulture);
        }

        private static string ReadLastPartOfLine(StreamReader reader)
        {
            // Index 1 is the token after the key, so a line with fewer than two tokens throws.
            return ReadSegmentsOfLine(reader)[1];
        }

        private static string[] ReadSegmentsOfLine(StreamReader reader)
        {
            // Splits on spaces only; RemoveEmptyEntries keeps repeated spaces from producing empty
            // tokens.
            return reader.ReadLine().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static double[] ReadSegmentsOfLineAsDouble(StreamReader reader)
        {
            return ReadSegmentsOfLine(reader).Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();
        }

        #endregion
    }
}
