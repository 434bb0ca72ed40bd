/*
 * Parses an ASCII grid file into a `GridInfo`. The file has six "name value" header lines, then
 * one line of space-separated numbers per row. Header names are ignored, and values are taken
 * strictly by order: column count, row count, lower-left X and Y, cell size, no-data value. This
 * is the order `GridFileSource.Create` writes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal static class GridFileReader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]

        public static GridInfo GetGridInfo(this StreamReader sr)
        {
            // Seeks the underlying stream to the start so the header is read from the top.
            sr.BaseStream.Seek(0, SeekOrigin.Begin);// reload file
            var gridInfo = new GridInfo();

            gridInfo.ColumnCount = ReadInteger(sr);
            gridInfo.RowCount = ReadInteger(sr);
            gridInfo.LowerLeft.X = ReadDouble(sr);
            gridInfo.LowerLeft.Y = ReadDouble(sr);
            gridInfo.CellSize = ReadDouble(sr);
            gridInfo.NoDataValue = ReadDouble(sr);
            gridInfo.CellValues = ReadCellValues(sr, gridInfo.RowCount, gridInfo.ColumnCount);

            return gridInfo;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static double[,] ReadCellValues(this StreamReader sr, int rowCount, int columnCount)
        {
            var cellValues = new double[rowCount, columnCount];

            for (var row = 0; row < rowCount; row++)
            {
                var values = ReadValuesAndConvert(sr);
                for (var column = 0; column < columnCount; column++)
                {
                    // A row line with fewer numbers than `columnCount` throws
                    // `IndexOutOfRangeException`. Extra numbers are ignored.
                    cellValues[row, column] = values[column];
                }
            }
            return cellValues;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static int ReadInteger(StreamReader sr)
        {
            return Convert.ToInt32(ReadValue(sr), CultureInfo.InvariantCulture);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static double ReadDouble(StreamReader sr)
        {
            return Convert.ToDouble(ReadValue(sr), CultureInfo.InvariantCulture);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static string ReadValue(StreamReader sr)
        {
            var values = ReadValues(sr);
            // Index 1 is the value after the header name, e.g. "64" from "ncols 64". A line with
            // only one token throws.
            return values[1];
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static string[] ReadValues(StreamReader sr)
        {
            var line = sr.ReadLine();
            // Only spaces separate tokens, and runs of spaces collapse. At end of stream
            // `ReadLine` returns null and `Split` throws `NullReferenceException`.
            var values = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return values;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private static double[] ReadValuesAndConvert(StreamReader sr)
        {
            // Every token is parsed with the invariant culture, so "1.5" reads as one and a half
            // on any locale.
            var values = ReadValues(sr).Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToArray();
            return values;
        }
    }
}
