/*
 * Holds one rendered tile bitmap together with the world upper-left corner, scale and rotation it
 * was rendered at, so it can be painted again after the map moves, zooms or rotates.
 * GetDrawingRectangle turns the stored corner and scale into a pixel rectangle against the current
 * MapInfo. Draw paints the bitmap into that rectangle, rotating the Graphics by the difference
 * between the map's rotation and the tile's. Cancel signals the token source given at construction
 * and then disposes the tile, after which Draw does nothing because the bitmap is gone.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace NorvoTix.MapKit.WinForms
{
    public class TileHost : IDisposable
    {
        /// <summary>
        /// Shared by every instance and used only on the non-Mono path; TileFlipXY mirrors pixels
        /// beyond the image edge, so scaled tiles do not blend their borders with empty space.
        /// </summary>
        private static readonly ImageAttributes sTileImageAttributes;

        #region Member variables

        private System.Drawing.Bitmap _Bitmap;
        private double _Rotation;
        private double _WorldScale;
        private GeoCoordinate _WorldUpperLeft;
        private CancellationTokenSource _cancellationTokenSource;
        #endregion Member variables

        #region Ctors

        static TileHost()
        {
            sTileImageAttributes = new ImageAttributes();
            sTileImageAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
        }

        /// <summary>
        /// Without a bitmap, Draw returns at once and GetDrawingRectangle yields an empty
        /// rectangle.
        /// </summary>
        public TileHost() : this(null, null, 0, 0, null) { }

        public TileHost(System.Drawing.Bitmap bitmap, GeoCoordinate worldUpperLeft, double worldScale, double rotation, CancellationTokenSource cancellationTokenSource)
        {
            _Bitmap              = bitmap;
            _WorldScale          = worldScale;
            _WorldUpperLeft      = worldUpperLeft;
            _Rotation            = rotation;
            _cancellationTokenSource = cancellationTokenSource;
        }

        #endregion Ctors

        #region Public properties

        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
            this.Dispose();
        }

        public System.Drawing.Bitmap Bitmap
        {
            get { return _Bitmap; }
            set { _Bitmap = value; }
        }

        public double Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }

        public double WorldScale
        {
            get { return _WorldScale; }
            set { _WorldScale = value; }
        }

        public GeoCoordinate WorldUpperLeft
        {
            get { return _WorldUpperLeft; }
            set { _WorldUpperLeft = value; }
        }

        #endregion Public properties

        /// <summary>
        /// Draw the specified <see cref="Graphics"/>, using WinForms
        /// <see cref="System.Windows.Forms.Control"/> coordinates and
        /// considering the view port size of <paramref name="mapInfo"/>.
        /// </summary>
        /// <param name="graphics">
        /// The WinForms drawing board, best from a
        /// <see cref="System.Windows.Forms.PaintEventArgs"/>.
        /// </param>
        /// <param name="mapInfo">
        /// Map information.
        /// </param>
        /// <param name="drawingRectangle">
        /// The location where the tile (in case it is a partial tile) should
        /// be. If not specified, <see cref="GetDrawingRectangle"/> is used
        /// to determine that.
        /// </param>
        public void Draw(Graphics graphics, MapInfo mapInfo, Rectangle? drawingRectangle = null)
        {
            if (_Bitmap == null) return;
            var bound = drawingRectangle.HasValue ?
                drawingRectangle.Value :
                GetDrawingRectangle(mapInfo);

            if (bound.Width == 0 || bound.Height == 0)
                return;

            // Only the rotation change since rendering is applied: a tile rendered at 30 degrees
            // on a map now at 45 is turned 15 degrees about the screen centre.
            var rotationDelta = (float)(mapInfo.Rotation - _Rotation);
            try
            {
                if (rotationDelta != 0)
                {
                    var matrix = new System.Drawing.Drawing2D.Matrix();
                    matrix.RotateAt(
                        rotationDelta,
                        new PointF(
                            (float)mapInfo.ScreenWidth / 2.0f,
                            (float)mapInfo.ScreenHeight / 2.0f));

                    graphics.Transform = matrix;
                }

                // Under Mono the plain overload is used, without the shared image attributes.
                if (PlatformHelper.IsMono())
                {
                    graphics.DrawImage(_Bitmap, bound);
                }
                else
                {
                    graphics.DrawImage(
                        _Bitmap,
                        bound,
                        0,
                        0,
                        _Bitmap.Width,
                        _Bitmap.Height,
                        GraphicsUnit.Pixel,
                        sTileImageAttributes);
                }
            }
            finally
            {
                // Resets to the identity matrix, even when DrawImage throws, so later draws on
                // this Graphics are not rotated.
                if (rotationDelta != 0)
                {
                    graphics.Transform = new System.Drawing.Drawing2D.Matrix();
                }
            }
        }

        /// <summary>
        /// Gets the bound of the tile for drawing on the specified <see cref="MapInfo"/>.
        /// </summary>
        /// <param name="mapInfo">
        /// Map information.
        /// </param>
        /// <returns>
        /// Bound of the tile with rotation and offset adjustments, used for
        /// drawing the tile in WinForms.
        /// </returns>
        public Rectangle GetDrawingRectangle(MapInfo mapInfo)
        {
            // The resolution divides map-unit distances below to give pixel offsets, so a zero
            // value would break those divisions.
            var resolution = GeoConversion.ConvertToResolution(mapInfo.CurrentScale, mapInfo.MapUnit);

            // Sometimes, the map becomes too small, this results in divide by zero error
            if (resolution == 0 || _Bitmap == null) return new Rectangle();

            // Rotating a clone keeps the stored WorldUpperLeft unchanged between calls.
            var upperLeft = WorldUpperLeft.Clone();
            upperLeft.Rotate(-_Rotation, mapInfo.CurrentCenter.ToCoordinate());

            // Y is subtracted in the opposite order so that a tile below the bound's top edge gets
            // a positive offset: bound corner (1000, 5000), tile corner (1200, 4900) and
            // resolution 2 give an offset of (100, 50).
            var tileOffset = new GeoCoordinate(
                (upperLeft.X - mapInfo.CurrentBound.UpperLeft.X) / resolution,
                (mapInfo.CurrentBound.UpperLeft.Y - upperLeft.Y) / resolution);

            // A tile rendered at scale 2000 and shown at 1000 gives ratio 2, so a 256-pixel bitmap
            // is drawn 512 pixels wide. A zero, negative or NaN ratio, as with the default
            // WorldScale of 0, falls back to 1.
            var worldScaleRatio = _WorldScale / mapInfo.CurrentScale;
            worldScaleRatio = worldScaleRatio > 0 ? worldScaleRatio : 1;

            return new Rectangle(
                (int)Math.Round(tileOffset.X),
                (int)Math.Round(tileOffset.Y),
                (int)Math.Round(_Bitmap.Width * worldScaleRatio),
                (int)Math.Round(_Bitmap.Height * worldScaleRatio));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TileHost()
        {
            Dispose(false);
        }

        /// <summary>
        /// The bitmap is disposed only on an explicit Dispose; from the finalizer the reference is
        /// just dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Bitmap?.Dispose();
            }
            _Bitmap = null;
        }
    }
}
