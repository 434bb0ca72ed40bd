/*
 * Handles single-tile mode, where one container holds one image that covers the whole drawing
 * area. The container and image are created once and kept. An image is requested only when the
 * container is added to the overlay's children, so removing the container is what forces a fresh
 * request on the next draw.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Represents the tile overlay.
    /// </summary>
    public abstract partial class TileOverlay
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SingleTileContainer EnsureSingleTileContainer(MapInfo mapInfo)
        {
            if (_singleTileContainer == null)
            {
                _singleTileContainer = new SingleTileContainer();
                _singleTileImage = new Image();
                // Hit testing is off so the image does not take mouse input.
                _singleTileImage.IsHitTestVisible = false;
                _singleTileContainer.Children.Add(_singleTileImage);
            }

            // Fetching and updating happen only when the container is not already shown, so
            // repeated draws of one view reuse the image; the caller's Reposition runs on every
            // draw.
            if (!this.Container.Children.Contains(_singleTileContainer))
            {
                this.Container.Children.Add(_singleTileContainer);
                InvokeGetImageSource(mapInfo);
                _singleTileContainer.Update(mapInfo);
            }

            return _singleTileContainer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearSingleTileContainer()
        {
            // The container is removed from the children but kept, so the next
            // EnsureSingleTileContainer call adds it back and requests a new image.
            if (this.Container.Children.Contains(_singleTileContainer))
            {
                this.Container.Children.Remove(_singleTileContainer);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeGetImageSource(MapInfo mapInfo)
        {
            Tile tile = new Tile();
            tile.Scale = mapInfo.CurrentScale;
            tile.Bound = mapInfo.DrawingBound;
            // The drawing size is truncated to whole pixels; for example, a width of 800.7 becomes
            // 800.
            tile.Width = (int)(mapInfo.DrawingSize.Width);
            tile.Height = (int)(mapInfo.DrawingSize.Height);
            // Fetched on the calling thread and with no cancellation source, unlike the background
            // fetch of each tile. As with a tile, a failure shows the no-data image.
            try
            {
                _singleTileImage.Source = ImageSourceHelper.GetImage(GetImageSource(tile, mapInfo, null));
            }
            catch
            {
                _singleTileImage.Source = _notDataImage;
            }
        }
    }
}
