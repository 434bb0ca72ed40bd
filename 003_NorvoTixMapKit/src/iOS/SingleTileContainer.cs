/*
 * Holds one image that covers the whole drawing area and moves it with the map. Update lays the
 * view out for the current MapInfo and records the camera as Viewport. Reposition then transforms
 * the same image to match a newer camera without redrawing it. Reposition does nothing until
 * Update has set a Viewport.
 */
using System;
using System.ComponentModel;
using UIKit;
using CoreGraphics;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.iOS
{
    [DesignTimeVisible(false), ToolboxItem(false)]
    public class SingleTileContainer : UIImageView
    {
        private MapViewport? viewport;

        public SingleTileContainer()
        {
            Transform = CGAffineTransform.MakeIdentity();
        }

        public MapViewport? Viewport
        {
            get { return viewport; }
            set { viewport = value; }
        }

        public void Update(MapInfo mapInfo)
        {
            var t = CGAffineTransform.MakeIdentity();
            t.Rotate((nfloat)mapInfo.Rotation);
            // The transform is reset before Frame is set because UIKit's Frame is not meaningful
            // under a non-identity transform. The rotation is applied afterwards.
            Transform = CGAffineTransform.MakeIdentity();
            // Centres the drawing over the screen: a 1200-pixel-wide drawing on an 800-pixel
            // screen starts at x = -200.
            var x = -(mapInfo.DrawingSize.Width - mapInfo.ScreenWidth) / 2;
            var y = -(mapInfo.DrawingSize.Height - mapInfo.ScreenHeight) / 2;
            var w = mapInfo.DrawingSize.Width;
            var h = mapInfo.DrawingSize.Height;
            Frame = new CGRect(x, y, w, h);
            Transform = t;
            Viewport = new MapViewport(mapInfo.CurrentCenter, mapInfo.CurrentScale, mapInfo.Rotation);
        }

        public void Reposition(MapInfo mapInfo)
        {
            var newCamera = new MapViewport(mapInfo.CurrentCenter, mapInfo.CurrentScale, mapInfo.Rotation);
            if (!Viewport.HasValue || Viewport.Value.WorldCenter == null)
                return;
            if (Viewport.Equals(newCamera))
                return;
            var xOffset = (Viewport.Value.WorldCenter.X - newCamera.WorldCenter.X);
            var yOffset = (newCamera.WorldCenter.Y - Viewport.Value.WorldCenter.Y);
            var r = GeoConversion.ConvertToResolution(Viewport.Value.WorldScale, mapInfo.MapUnit);
            var x = xOffset / r;
            var y = yOffset / r;
            // Offsets are turned into pixels using the old resolution. The scale is old over new,
            // so going from scale 2000 to 1000 doubles the image.
            var scale = Viewport.Value.WorldScale / newCamera.WorldScale;
            var t = CGAffineTransform.MakeIdentity();
            t.Translate((nfloat)x, (nfloat)y);
            t.Scale((nfloat)scale, (nfloat)scale);
            t.Rotate((nfloat)newCamera.Rotation);
            Transform = t;
        }
    }
}
