using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// A child control of the map that stands at a world position: its lower center sits on
    /// WorldLocation, shifted by OffsetX and OffsetY pixels. The map places it on every paint.
    /// </summary>
    public class Popup : Control, IKey
    {
        public Popup()
            : this(new GeoCoordinate())
        {
        }

        public Popup(GeoCoordinate worldLocation)
        {
            WorldLocation = worldLocation;
            // A fresh GUID keeps the keys of the map's popup collection distinct.
            Name = Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
            BackColor = Color.White;
            Size = new Size(120, 60);
        }

        public GeoCoordinate WorldLocation { get; set; }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// Moves the control to its world position in the view the map info describes, turned with
        /// the map rotation about the screen center.
        /// </summary>
        internal void Reposite(MapInfo mapInfo)
        {
            var screenCoordinate = GeoConversion.ConvertToScreenCoordinate(WorldLocation, mapInfo.CurrentBound, mapInfo.ScreenWidth, mapInfo.ScreenHeight);
            screenCoordinate.Rotate(mapInfo.Rotation, new ScreenCoordinateF((float)mapInfo.ScreenWidth / 2, (float)mapInfo.ScreenHeight / 2));
            Location = new Point((int)Math.Round(screenCoordinate.X - Width / 2f) + OffsetX, (int)Math.Round(screenCoordinate.Y) - Height + OffsetY);
        }
    }
}
