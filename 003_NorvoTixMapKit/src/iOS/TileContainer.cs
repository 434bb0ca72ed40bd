/*
 * Represents one map tile as an image view, together with its Tile data and the cancellation state
 * of the work that fills it. The view starts fully transparent with an identity transform. Row,
 * Column, Zoom and Bound read and write through TileInfo. CurrentThreadId and IsDrawingSuspended
 * are plain values that are stored here without being used.
 */
using System.Threading;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using UIKit;
using CoreGraphics;

namespace NorvoTix.MapKit.iOS
{
    public class TileContainer : UIImageView
    {
        private int currentThreadId;
        private Tile tileInfo;
        private bool isDrawingSuspended;
        private CancellationTokenSource cancellationTokenSource;

        public TileContainer()
        {
            Alpha = 0f;
            Transform = CGAffineTransform.MakeIdentity();
            // One token source is made per container and is never replaced here, so once Cancel
            // runs, IsCanceled stays true for this container.
            cancellationTokenSource = new CancellationTokenSource();
        }

        public Tile TileInfo
        {
            get { return tileInfo; }
            set { tileInfo = value; }
        }

        public int Row
        {
            get { return tileInfo.Row; }
            set { tileInfo.Row = value; }
        }

        public int Column
        {
            get { return tileInfo.Column; }
            set { tileInfo.Column = value; }
        }

        public int Zoom
        {
            get { return tileInfo.Zoom; }
            set { tileInfo.Zoom = value; }
        }

        public GeoBound Bound
        {
            get { return tileInfo.Bound; }
            set { tileInfo.Bound = value; }
        }

        public CancellationTokenSource CancellationTokenSource
        {
            get { return cancellationTokenSource; }
        }

        public bool IsCanceled
        {
            get { return cancellationTokenSource.IsCancellationRequested; }
        }

        public int CurrentThreadId
        {
            get { return currentThreadId; }
            set { currentThreadId = value; }
        }

        public bool IsDrawingSuspended
        {
            get { return isDrawingSuspended; }
            set { isDrawingSuspended = value; }
        }

        public void Cancel()
        {
            // Repeated calls are ignored once cancellation has been requested.
            if (cancellationTokenSource.IsCancellationRequested)
                return;
            cancellationTokenSource.Cancel();
        }
    }
}
