using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Samples
{
    /// <summary>
    /// Draws a shapefile to map.png in the working folder: the shapefile given as the first argument or, with none,
    /// six districts it writes through the core. Given a SQLite file and a table name, or a PostgreSQL connection string,
    /// a table name and optionally its id column ("gid" if not given), it draws that table instead.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            FeatureLayer layer = args.Length < 2 ? new ShapefileLayer(args.Length > 0 ? args[0] : WriteDistricts(Path.Combine(Path.GetTempPath(), "ConsoleSample", "districts.shp")))
                : File.Exists(args[0]) ? new SqliteLayer(SqliteLayer.CreateConnectionString(args[0]), args[1])
                : new PostgreSqlLayer(args[0], args[1], args.Length > 2 ? args[2] : "gid");
            layer.Open();

            // Class breaks go on the first column whose values are all numbers, labels on the first other column.
            List<Feature> features = layer.Source.GetFeatures(RequireColumnsType.All).ToList();
            // A table's id column is no value to draw by (a PostgreSQL table keeps it among the field values); geometry columns carry none.
            string idColumn = (layer as PostgreSqlLayer)?.IdColumn ?? (layer as SqliteLayer)?.IdColumn;
            string[] columns = layer.Source.GetColumns().Select(c => c.Name).Where(c => c != idColumn && features.All(f => f.FieldValues.ContainsKey(c))).ToArray();
            string numberColumn = columns.FirstOrDefault(c => features.All(f => double.TryParse(f.FieldValues[c], NumberStyles.Float, CultureInfo.InvariantCulture, out _)));
            string labelColumn = columns.FirstOrDefault(c => c != numberColumn);
            bool isArea = features.Any(f => f.Geometry is GeoAreaBase);

            if (numberColumn != null)
            {
                double[] values = features.Select(f => double.Parse(f.FieldValues[numberColumn], CultureInfo.InvariantCulture)).ToArray();
                DimensionType dimension = isArea ? DimensionType.Area : features.Any(f => f.Geometry is GeoLinearBase) ? DimensionType.Linear : DimensionType.Point;
                layer.Styles.Add(new ClassBreakStyle(numberColumn, ClassBreakStyle.GetClassBreaks(values.Max(), values.Min(), 5, dimension, GeoColors.DarkRed, GeoColors.LightYellow)));
            }

            // An area's outline goes over its class colour, a plain line under it.
            layer.Styles.Insert(isArea ? layer.Styles.Count : 0, isArea ? new FillStyle(GeoColors.Transparent, GeoColors.DimGray) : (Style)new LineStyle(GeoColors.DimGray, 2));
            if (labelColumn != null)
            {
                layer.Styles.Add(new LabelStyle(labelColumn, new GeoFont("Arial", 10), GeoBrushes.Black, null));
            }

            // A 5 % margin around the data; the image keeps the bound's proportions.
            GeoBound bound = layer.GetBound();
            double margin = Math.Max(bound.Width, bound.Height) * 0.05;
            bound = new GeoBound(bound.MinX - margin, bound.MinY - margin, bound.MaxX + margin, bound.MaxY + margin);
            GeoUnit unit = bound.MinX >= -180 && bound.MaxX <= 180 && bound.MinY >= -90 && bound.MaxY <= 90 ? GeoUnit.Degree : GeoUnit.Meter;
            var image = new GeoImage(800, Math.Ceiling(800 * bound.Height / bound.Width));
            using (Renderer renderer = Renderer.Open(image, bound, unit))
            {
                renderer.Clear(GeoColors.White);
                layer.Draw(renderer);
            }

            layer.Close();
            string output = Path.GetFullPath("map.png");
            image.Save(output);
            Console.WriteLine(output);
        }

        /// <summary>Six 1 km square districts in a 3 x 2 grid, with a NAME and a POP column.</summary>
        private static string WriteDistricts(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ShapefileSource source = ShapefileSource.Create(path, ShapefileType.Polygon, new[] { new DbfColumn("NAME", DbfColumnType.Character, 12, 0), new DbfColumn("POP", DbfColumnType.Number, 8, 0) });
            string[] names = { "Northgate", "Millbrook", "Eastfield", "Riverside", "Oldtown", "Southport" };
            int[] populations = { 1200, 5400, 3100, 8800, 2500, 6900 };
            var districts = new List<Feature>();
            for (int i = 0; i < names.Length; i++)
            {
                double x = i % 3 * 1000;
                double y = i / 3 * 1000;
                var values = new Dictionary<string, string> { { "NAME", names[i] }, { "POP", populations[i].ToString(CultureInfo.InvariantCulture) } };
                districts.Add(new Feature(new GeoBound(x, y, x + 1000, y + 1000), null, values));
            }

            source.AddFeatures(districts);
            source.ApplyEditing();
            source.Close();
            return path;
        }
    }
}
