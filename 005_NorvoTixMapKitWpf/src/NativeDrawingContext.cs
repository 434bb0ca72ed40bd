/*
 * Defines an abstract surface that fills polygons into an ImageSource, and one implementation
 * backed by a RenderTargetBitmap. Callers create a target with NewImageSource, then Open it, draw
 * with FillPolygon or FillQuad, and Close it. Close is what writes the drawing into the bitmap,
 * and Clear wipes an existing target.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NorvoTix.MapKit.Wpf
{
    public abstract class NativeDrawingContext
    {
        #region Properties

        /// <summary>
        /// Set by Open in the implementation, so it holds the target most recently opened.
        /// </summary>
        public ImageSource ImageSource { get; protected set; }

        #endregion

        #region Methods

        public abstract ImageSource NewImageSource(int width, int height);

        public abstract void Open(ImageSource imageSource);

        public abstract void FillPolygon(Point[] outerRing, Point[][] innerRings, Brush fillBrush);

        public virtual void FillQuad(Point[] vertices, Brush fillBrush)
        {
            // A quad is drawn as a polygon with no holes, so the vertex array becomes the outer
            // ring.
            FillPolygon(vertices, null, fillBrush);
        }

        public abstract void Close();

        public abstract void Clear(ImageSource imageSource);

        #endregion
    }

    public class RenderTargetBitmapDrawingContext : NativeDrawingContext
    {
        #region Members

        private DrawingVisual _drawingVisual;
        private RenderTargetBitmap _renderTargetBitmap;
        private DrawingContext _drawingContext;

        #endregion

        #region Methods

        public override void Open(ImageSource imageSource)
        {
            // The visual is created once and reused; RenderOpen on the next line replaces whatever
            // it held before.
            _drawingVisual = _drawingVisual ?? new DrawingVisual();
            _drawingContext = _drawingVisual.RenderOpen();

            // The cast throws InvalidCastException if the image was not made by NewImageSource of
            // this class.
            ImageSource = _renderTargetBitmap = (RenderTargetBitmap)imageSource;
        }

        public override void Close()
        {
            _drawingContext.Close();
            // RenderTargetBitmap.Render draws on top of the pixels already in the bitmap, so
            // earlier frames remain unless Clear is called first.
            _renderTargetBitmap.Render(_drawingVisual);

            _drawingContext = null;
        }

        public override void FillPolygon(Point[] outerRing, Point[][] innerRings, Brush fillBrush)
        {
            // Each inner ring is added as another figure, and PathGeometry's default EvenOdd fill
            // rule turns those figures into holes in the outer ring.
            PathGeometry geo = new PathGeometry();
            geo.Figures.Add(BuildPathFigure(outerRing));

            if (innerRings != null)
            {
                foreach (Point[] innerRing in innerRings)
                {
                    geo.Figures.Add(BuildPathFigure(innerRing));
                }
            }

            _drawingContext.DrawGeometry(fillBrush, null, geo);
        }

        public override ImageSource NewImageSource(int width, int height)
        {
            // At 96 DPI one device-independent unit is one pixel, so polygon coordinates map
            // directly to pixels; Pbgra32 is premultiplied 32-bit BGRA.
            return new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        }

        public override void Clear(ImageSource imageSource)
        {
            ((RenderTargetBitmap)imageSource).Clear();
        }

        private static PathFigure BuildPathFigure(Point[] ring)
        {
            PathFigure pf = new PathFigure();
            // The ring needs at least one point, or indexing ring[0] throws.
            pf.StartPoint = ring[0];

            int num = ring.Length;
            for (int i = 1; i < num; i++)
            {
                // Segments are not stroked, since only the fill is drawn and no pen is passed.
                pf.Segments.Add(new LineSegment(ring[i], false));
            }

            // An open ring gets a final segment back to its start; for the square
            // (0,0),(1,0),(1,1),(0,1) that adds a fourth segment back to (0,0).
            if (ring[0] != ring[num - 1])
            {
                pf.Segments.Add(new LineSegment(ring[0], false));
            }

            return pf;
        }

        #endregion
    }
}
