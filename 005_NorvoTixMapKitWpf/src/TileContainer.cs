using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Tile container for holding one tile image
    /// </summary>
    /// <seealso cref="System.Windows.FrameworkElement" />
    [System.ComponentModel.DesignTimeVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class TileContainer : FrameworkElement
    {
        private int _currentThreadId;
        private Layers.Tile _tile;
        private ImageSource _source;
        private DrawingVisual _drawingVisual;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileContainer"/> class.
        /// </summary>
        public TileContainer()
        {
            // Aliased edges keep neighbouring tiles from showing soft seams where they meet.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            // The tile starts fully transparent and ignores hit testing, so it stays invisible and
            // lets input pass through until whoever owns it raises the opacity.
            Opacity = 0;
            IsHitTestVisible = false;
            VisualEdgeMode = EdgeMode.Aliased;
            RenderTransform = new MatrixTransform();
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Gets or sets the tile information.
        /// </summary>
        /// <value>
        /// The tile information.
        /// </value>
        public Layers.Tile TileInfo
        {
            get { return _tile; }
            set
            {
                _tile = value;
                // The z-index follows the zoom level, so tiles at higher zoom draw above coarser
                // ones. Adding one keeps zoom 0 above elements at the default index 0. The setter
                // dereferences the value, so it must not be null.
                Panel.SetZIndex(this, _tile.Zoom + 1);
            }
        }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row
        {
            // Row, Column, Zoom and Bound all read and write the assigned tile, so TileInfo must
            // be set before any of them is used.
            get { return _tile.Row; }
            set { _tile.Row = value; }
        }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column
        {
            get { return _tile.Column; }
            set { _tile.Column = value; }
        }

        /// <summary>
        /// Gets or sets the zoom.
        /// </summary>
        /// <value>
        /// The zoom.
        /// </value>
        public int Zoom
        {
            get { return _tile.Zoom; }
            set
            {
                _tile.Zoom = value;
                Panel.SetZIndex(this, _tile.Zoom + 1);
            }
        }

        /// <summary>
        /// Gets or sets the bound.
        /// </summary>
        /// <value>
        /// The bound.
        /// </value>
        public Geometries.GeoBound Bound
        {
            get { return _tile.Bound; }
            set { _tile.Bound = value; }
        }

        /// <summary>
        /// Gets the cancellation token source.
        /// </summary>
        /// <value>
        /// The cancellation token source.
        /// </value>
        public CancellationTokenSource CancellationTokenSource
        {
            get { return _cancellationTokenSource; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is canceled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is canceled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCanceled
        {
            get { return _cancellationTokenSource.IsCancellationRequested; }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public ImageSource Source
        {
            get { return _source; }
            set
            {
                // Assigning the same source again does nothing, so the visual is not rebuilt.
                if (_source != value)
                {
                    _source = value;
                    var drawingVisual = new DrawingVisual();
                    using (var dc = drawingVisual.RenderOpen())
                        dc.DrawImage(_source, new Rect(0, 0, Width, Height));
                    if (_drawingVisual != null) RemoveVisualChild(_drawingVisual);
                    _drawingVisual = drawingVisual;
                    AddVisualChild(_drawingVisual);
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Gets an enumerator that iterates through the logical children of this element.
        /// </summary>
        /// <returns>An enumerator for the logical child elements of this element.</returns>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                if (_drawingVisual != null)
                {
                    // The drawing visual is exposed here and as the only visual child, so the
                    // element reports either zero children or one.
                    yield return _drawingVisual;
                }
            }
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        /// <returns>The number of visual child elements for this element.</returns>
        protected override int VisualChildrenCount
        {
            get
            {
                if (_drawingVisual != null)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the current thread identifier.
        /// </summary>
        /// <value>
        /// The current thread identifier.
        /// </value>
        public int CurrentThreadId
        {
            get { return _currentThreadId; }
            set { _currentThreadId = value; }
        }

        /// <summary>
        /// Overrides <see cref="M:System.Windows.Media.Visual.GetVisualChild(System.Int32)" />, and returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>
        /// The requested child element. This should not return null; if the provided index is out of range, an exception is thrown.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            // Index is ignored because VisualChildrenCount is never more than one.
            return _drawingVisual;
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Cancel()
        {
            // The token source is never replaced, so once cancelled the container stays cancelled.
            // The guard makes repeated calls harmless.
            if (!_cancellationTokenSource.IsCancellationRequested) _cancellationTokenSource.Cancel();
        }
    }
}
