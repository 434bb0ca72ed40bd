/*
 * Holds a single image sized to the map drawing and keeps it aligned with the map through its
 * render transform instead of redrawing it. Update lays the container out for a freshly drawn
 * image, centring it on the screen, rotating it about its middle and recording the viewport it was
 * drawn for. Reposition then compares that recorded viewport with the current one. It turns the
 * difference into a pan, zoom and rotation of the same image, so Update must run first for
 * Reposition to transform anything.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorvoTix.MapKit.Controls;


namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Container for single image.
    /// </summary>
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class SingleTileContainer : Grid
    {
        #region Fields
        private MapViewport? _viewport;
        #endregion

        #region Ctor
        public SingleTileContainer()
        {
            // The container is display only, so pointer input passes through to the map
            // underneath.
            IsHitTestVisible = false;
            RenderTransform = new MatrixTransform();
        }
        #endregion

        #region Public Properties
        public MapViewport? Viewport
        {
            get { return _viewport; }
            set { _viewport = value; }
        }
        #endregion

        #region Public Method
        public void Update(MapInfo mapInfo)
        {
            // Centres the drawing on the screen; the Canvas offsets take effect only when the
            // parent is a Canvas.
            Canvas.SetLeft(this, (mapInfo.ScreenWidth - mapInfo.DrawingSize.Width) / 2);
            Canvas.SetTop(this, (mapInfo.ScreenHeight - mapInfo.DrawingSize.Height) / 2);

            Width = mapInfo.DrawingSize.Width;
            Height = mapInfo.DrawingSize.Height;

            Matrix matrix = new Matrix();
            matrix.RotateAt(mapInfo.Rotation, Width / 2, Height / 2);
            ((MatrixTransform)RenderTransform).Matrix = matrix;

            // Records the viewport the image was drawn for; Reposition measures every later change
            // against it.
            Viewport = new MapViewport(mapInfo.CurrentCenter, mapInfo.CurrentScale, mapInfo.Rotation);
        }

        public void Reposition(MapInfo mapInfo)
        {
            MapViewport viewport2 = new MapViewport(mapInfo.CurrentCenter, mapInfo.CurrentScale, mapInfo.Rotation);

            // Same centring as in Update, written as the negated overhang of the drawing past the
            // screen.
            Canvas.SetLeft(this, -(Width - mapInfo.ScreenWidth) / 2);
            Canvas.SetTop(this, -(Height - mapInfo.ScreenHeight) / 2);

            if (Viewport.HasValue && Viewport.Value.WorldCenter!=null)
            {
                // An unchanged viewport leaves the current transform as it is.
                if (!Viewport.Equals(viewport2))
                {
                    double transX = Viewport.Value.WorldCenter.X - viewport2.WorldCenter.X;
                    // Y is taken the other way round because screen Y grows downward. For example,
                    // old X 500 and new X 400 give transX 100.
                    double transY = viewport2.WorldCenter.Y - Viewport.Value.WorldCenter.Y;

                    // The resolution comes from the scale the image was drawn at, and dividing by
                    // it turns world distance into pixels: transX 100 at resolution 2 gives dx 50.
                    double resolution = NorvoTix.MapKit.Utilities.GeoConversion.ConvertToResolution(Viewport.Value.WorldScale, mapInfo.MapUnit);
                    double dx = transX / resolution;
                    double dy = transY / resolution;

                    // The old scale divided by the new one: 2000 to 1000 gives 2, so the image
                    // doubles in size.
                    double scale = Viewport.Value.WorldScale / viewport2.WorldScale;
                    double x = Width / 2;
                    double y = Height / 2;

                    Matrix matrix = new Matrix();
                    matrix.Translate(dx, dy);
                    matrix.ScaleAt(scale, scale, x, y);
                    // The rotation is the new viewport's absolute rotation about the centre,
                    // applied after the pan and the zoom.
                    matrix.RotateAt(viewport2.Rotation, x, y);
                    ((MatrixTransform)RenderTransform).Matrix = matrix;
               
                }
            }
        }
        #endregion

    }
}
