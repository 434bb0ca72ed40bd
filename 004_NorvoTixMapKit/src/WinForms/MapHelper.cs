/*
 * Small WinForms helpers for reading modifier keys, clearing bitmaps to transparent, testing
 * points against screen bounds and running a render callback. DrawLayers rotates the Graphics
 * about the screen centre when the map is rotated, builds a renderer centred on the screen, runs
 * the callback between Open and Close, then resets the transform.
 */
using System;
using System.Drawing;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Geometries;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{
    internal static class MapHelper
    {
        internal static Boolean HasKey(Keys key)
        {
            // HasFlag needs every bit of key to be set, so a combined value such as Control|Shift
            // is true only while both keys are held.
            return Control.ModifierKeys.HasFlag(key);
        }

        internal static void Clear(this Bitmap bitmap)
        {
            if (bitmap == null) return;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(System.Drawing.Color.Transparent);
            }
        }

        internal static Boolean Contains(this ScreenBoundF bound, ScreenCoordinateF c)
        {
            // The comparisons are strict: with MinX 0 and MaxX 10, a point at X 0 or X 10 counts
            // as outside.
            return bound.MinX < c.X && c.X < bound.MaxX && bound.MinY < c.Y && c.Y < bound.MaxY;
        }

        internal static void DrawLayers(Graphics g, MapInfo mapInfo, Action<Renderer> renderAction)
        {
            try
            {
                if (mapInfo.Rotation != 0)
                {
                    System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
                    matrix.RotateAt(
                        (float)mapInfo.Rotation,
                        new PointF(
                            (float)mapInfo.ScreenWidth / 2.0f,
                            (float)mapInfo.ScreenHeight / 2.0f));

                    g.Transform = matrix;
                }

                var renderTarget = new GraphicsRenderTarget(g, (Int32)mapInfo.DrawingSize.Width, (Int32)mapInfo.DrawingSize.Height);

                var renderer = new GraphicsRenderer(renderTarget, mapInfo.DrawingBound, mapInfo.MapUnit);

                // Centres the drawing area on the screen: an 800-pixel-wide screen with a
                // 1000-pixel drawing width gives OffsetX -100.
                renderer.OffsetX = (Single)(mapInfo.ScreenWidth - mapInfo.DrawingSize.Width) / 2;
                renderer.OffsetY = (Single)(mapInfo.ScreenHeight - mapInfo.DrawingSize.Height) / 2;

                renderer.Open();
                if (renderAction != null) renderAction(renderer);
                renderer.Close();
            }
            finally
            {
                if (mapInfo.Rotation != 0)
                {
                    g.Transform = new System.Drawing.Drawing2D.Matrix();
                }
            }
        }
    }
}
