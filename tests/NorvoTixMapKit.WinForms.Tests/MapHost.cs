using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

// One map and form at a time: WinForms under Mono keeps its windows on one thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NorvoTix.MapKit.WinForms.Tests
{
    /// <summary>
    /// A 400 x 300 map on a shown form (Xvfb), viewing the world bound (0, 0)-(4000, 3000) in meters: ten meters a
    /// pixel, world (x, y) at pixel (x / 10, 300 - y / 10). Its paint is reachable for the tests.
    /// </summary>
    internal class MapHost : MapControl
    {
        private readonly Form form;

        public MapHost()
        {
            form = new Form { ClientSize = new Size(400, 300), StartPosition = FormStartPosition.Manual };
            Dock = DockStyle.Fill;
            form.Controls.Add(this);
            form.Show();
            MapUnit = GeoUnit.Meter;
            ZoomTo(new GeoBound(0, 0, 4000, 3000));
            Pump(50);
        }

        public Bitmap PaintMap()
        {
            var image = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            return image;
        }

        public void Press(int x, int y, MouseButtons button)
        {
            OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Release(int x, int y, MouseButtons button)
        {
            OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Close()
        {
            form.Close();
            form.Dispose();
        }

        /// <summary>Runs the message loop for the given time, so the control's timers tick.</summary>
        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Draws an overlay the way the map does once the licence allows it: load, then paint.</summary>
        public static Bitmap PaintOverlay(Overlay overlay, MapInfo mapInfo)
        {
            var image = new Bitmap((int)mapInfo.ScreenWidth, (int)mapInfo.ScreenHeight);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                overlay.Draw(mapInfo);
                overlay.OnPaint(g, mapInfo);
            }
            return image;
        }

        /// <summary>Hands the behaviour the map's view, as the map's paint does before the licence check.</summary>
        public MapInfo Prepare(MouseBehavior behavior)
        {
            MapInfo mapInfo = GetMapInfo();
            using (var image = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(image))
            {
                behavior.Draw(g, mapInfo);
            }
            return mapInfo;
        }

        /// <summary>A mouse event at a pixel, with the world coordinate the map's event manager gives it.</summary>
        public MapMouseEventArgs At(float x, float y, MouseButtons button = MouseButtons.Left, int delta = 0)
        {
            var screen = new ScreenCoordinateF(x, y);
            return new MapMouseEventArgs(screen, GeoConversion.ConvertToWorldCoordinate(screen, CurrentBound, Width, Height), button, delta);
        }
    }
}
