/*
 * Runs a Windows Forms window around MapControl. It writes six district squares as a shapefile and
 * styles them with a fill and NAME labels. It then adds the layer to the map and connects a zoom
 * bar, a scale bar and a viewport block to the map. Two buttons switch between tracking polygons
 * and editing them. The map zooms to the districts only once the form is shown, and the layer is
 * closed after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.WinForms;

namespace NorvoTix.MapKit.Samples
{
    /// <summary>
    /// A form holding the WinForms map: six districts it writes as a shapefile through the core, in a layer overlay,
    /// with a zoom bar, a scale bar, the viewport block and buttons for the track and edit modes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            var layer = new ShapefileLayer(WriteDistricts(Path.Combine(Path.GetTempPath(), "WinFormsSample", "districts.shp")));
            layer.Styles.Add(new FillStyle(GeoColors.LightYellow, GeoColors.DimGray));
            layer.Styles.Add(new LabelStyle("NAME", new GeoFont("Arial", 10), GeoBrushes.Black, null));
            // The layer is opened before it is handed to the map.
            layer.Open();

            var map = new MapControl { Dock = DockStyle.Fill, MapUnit = GeoUnit.Meter, BackColor = Color.White };
            map.AddDynamicLayers("districts", layer);

            var zoomBar = new ZoomBar { Location = new Point(10, 10) };
            var scaleBar = new ScaleBar { Location = new Point(10, 110) };
            var viewportBlock = new ViewportBlock { Dock = DockStyle.Bottom };
            // ConnectTo ties each control to this map, so it follows the map's zoom and extent.
            zoomBar.ConnectTo(map);
            scaleBar.ConnectTo(map);
            viewportBlock.ConnectTo(map);
            // The zoom bar and the scale bar are children of the map, so they float over it at
            // fixed positions. The viewport block is docked in the form instead.
            map.Controls.Add(zoomBar);
            map.Controls.Add(scaleBar);

            // Track draws polygons with clicks and a double click; Edit hands the drawn shapes to the edit behaviour.
            TrackBehavior track = map.Behaviors.TrackBehavior;
            var trackButton = new Button { Text = "Track polygons", AutoSize = true };
            trackButton.Click += (s, e) => track.TrackMode = TrackMode.Polygon;
            var editButton = new Button { Text = "Edit shapes", AutoSize = true };
            // Tracking stops before the shapes move. ToList copies the tracked features before
            // track.Clear runs, and the redraw then shows them under the edit behaviour.
            editButton.Click += (s, e) =>
            {
                track.TrackMode = TrackMode.None;
                map.Behaviors.EditBehavior.Features.AddRange(track.Features.ToList());
                track.Clear();
                map.Refresh(RefreshType.Redraw);
            };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { trackButton, editButton });

            var form = new Form { Text = "WinFormsSample", ClientSize = new Size(800, 600) };
            // Windows Forms docks the last added control first. So the buttons take the top, the
            // viewport block takes the bottom, and the map, added first, fills what is left.
            form.Controls.Add(map);
            form.Controls.Add(viewportBlock);
            form.Controls.Add(buttons);
            // Zooming waits until the form is shown, when the docked map has its final size.
            form.Shown += (s, e) =>
            {
                GeoBound bound = layer.GetBound();
                // This leaves a 200-unit margin on every side. The districts span (0, 0) to (3000,
                // 2000), so the view becomes (-200, -200) to (3200, 2200).
                map.ZoomTo(new GeoBound(bound.MinX - 200, bound.MinY - 200, bound.MaxX + 200, bound.MaxY + 200));
            };
            Application.Run(form);
            // Application.Run returns only when the form closes, so the layer stays open for as
            // long as the map draws it.
            layer.Close();
        }

        /// <summary>Six 1 km square districts in a 3 x 2 grid, with a NAME and a POP column.</summary>
        private static string WriteDistricts(string path)
        {
            // The temporary subfolder may not exist yet, and it is created before the shapefile is
            // written into it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ShapefileSource source = ShapefileSource.Create(path, ShapefileType.Polygon, new[] { new DbfColumn("NAME", DbfColumnType.Character, 12, 0), new DbfColumn("POP", DbfColumnType.Number, 8, 0) });
            string[] names = { "Northgate", "Millbrook", "Eastfield", "Riverside", "Oldtown", "Southport" };
            int[] populations = { 1200, 5400, 3100, 8800, 2500, 6900 };
            var districts = new List<Feature>();
            for (int i = 0; i < names.Length; i++)
            {
                // The column is i % 3 and the row is the integer division i / 3. For i = 4
                // (Oldtown), x = 1000 and y = 1000, so the square runs from (1000, 1000) to (2000,
                // 2000).
                double x = i % 3 * 1000;
                double y = i / 3 * 1000;
                // Populations are stored as invariant-culture strings to fill the numeric POP
                // column.
                var values = new Dictionary<string, string> { { "NAME", names[i] }, { "POP", populations[i].ToString(CultureInfo.InvariantCulture) } };
                districts.Add(new Feature(new GeoBound(x, y, x + 1000, y + 1000), null, values));
            }

            // ApplyEditing writes the added features. Close follows so the file can be opened
            // again by the layer.
            source.AddFeatures(districts);
            source.ApplyEditing();
            source.Close();
            return path;
        }
    }
}
