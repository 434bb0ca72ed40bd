/*
 * Event data pairing the Graphics to draw on with the MapInfo for that paint; both are set once in
 * the constructor and exposed read-only.
 */
using System;
using System.Drawing;
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.WinForms
{
    public class PaintingEventArgs : EventArgs
    {
        private readonly Graphics graphics;

        private readonly MapInfo mapInfo;

        public PaintingEventArgs(Graphics graphics, MapInfo mapInfo)
        {
            this.mapInfo = mapInfo;
            this.graphics = graphics;
        }

        public Graphics Graphics
        {
            get { return this.graphics; }
        }

        public MapInfo MapInfo
        {
            get { return this.mapInfo; }
        }
    }
}
