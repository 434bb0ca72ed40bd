/*
 * Drives the iOS MapView in a plain console process. It writes three parcel squares as a shapefile
 * and shows them through a single-tile layer overlay, with a marker and a popup placed on the map.
 * It then changes the view four times and prints, after each change, the scale, the bound, the
 * marker's tip and the popup's anchor. The last step, an animated zoom out, needs the run loop to
 * turn before its result is printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.iOS;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using UIKit;

namespace NorvoTix.MapKit.Samples
{
    /// <summary>
    /// Plays the iOS app's part: a MapView with a layer overlay, a marker and a popup, zoomed step
    /// by step.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string shapefile = WriteParcels(Path.Combine(AppContext.BaseDirectory, "data"));

            var mapView = new MapView(new CGRect(0, 0, 800, 600)) { MapUnit = GeoUnit.Meter };
            var parcels = new ShapefileLayer(shapefile);
            parcels.Styles.Add(new FillStyle(new GeoColor(120, 180, 90), new GeoColor(40, 70, 30)));
            // SingleTile mode draws the overlay as one image covering the view rather than as a
            // grid of tiles.
            mapView.Overlays.Add(new LayerOverlay(new[] { parcels }) { TileMode = TileMode.SingleTile });

            var marker = new Marker(new GeoCoordinate(1500, 1500));
            // The popup sits at (3500, 2500), the centre of parcel 2, which covers (3000, 2000) to
            // (4000, 3000).
            var popup = new Popup(new GeoCoordinate(3500, 2500));
            popup.Content.AddSubview(new UITextView { Text = "Parcel 2", Frame = new CGRect(0, 0, 100, 40) });
            // SizeToFit is called after the text view is added, so the size can take that content
            // into account.
            popup.SizeToFit();
            mapView.Placements.Add(marker);
            mapView.Placements.Add(popup);

            mapView.ZoomToFullBound();
            Print("zoom to full bound", mapView, marker, popup);
            mapView.ZoomIn();
            Print("zoom in", mapView, marker, popup);
            // Passing the current scale keeps the zoom level, so only the centre moves.
            mapView.ZoomTo(new GeoPoint(1500, 1500), mapView.CurrentScale);
            Print("centre on the marker", mapView, marker, popup);
            mapView.ZoomOut(true);
            // RunUntil fires the timers that fall due within the next half second, so the
            // animation's timed steps can run before the bound is read.
            NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(0.5));
            Print("zoom out, animated", mapView, marker, popup);
        }

        private static void Print(string step, MapView mapView, Marker marker, Popup popup)
        {
            GeoBound bound = mapView.CurrentBound;
            Console.WriteLine($"{step}: scale 1:{mapView.CurrentScale:F0}, bound ({bound.MinX:F1}, {bound.MinY:F1}) - ({bound.MaxX:F1}, {bound.MaxY:F1})");
            // The tip is the bottom centre of the pin image, measured from the marker's frame. For
            // example, a 20 × 34 image in a frame at (390, 266) gives a tip at (400, 300).
            CGRect pin = marker.Image.Frame;
            Console.WriteLine($"    marker's tip at ({marker.Frame.X + pin.Width / 2:F1}, {marker.Frame.Y + pin.Height:F1}), popup anchored at ({popup.Center.X:F1}, {popup.Center.Y:F1})");
        }

        private static string WriteParcels(string folder)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "parcels.shp");
            ShapefileSource source = ShapefileSource.Create(path, ShapefileType.Polygon, new[] { new DbfColumn("NAME", DbfColumnType.Character, 10, 0) });
            source.AddFeatures(new[] { Parcel("1", 0, 0), Parcel("2", 3000, 2000), Parcel("3", 1000, 3000) });
            source.ApplyEditing();
            source.Close();
            return path;
        }

        /// <summary>
        /// Each parcel is a 1000-unit square from (x, y). Its ring repeats the first coordinate to
        /// close it.
        /// </summary>
        private static Feature Parcel(string name, double x, double y)
        {
            var square = new GeoPolygon(new[] { new GeoCoordinate(x, y), new GeoCoordinate(x + 1000, y), new GeoCoordinate(x + 1000, y + 1000), new GeoCoordinate(x, y + 1000), new GeoCoordinate(x, y) });
            return new Feature(square, name, new Dictionary<string, string> { { "NAME", "Parcel " + name } });
        }
    }
}
