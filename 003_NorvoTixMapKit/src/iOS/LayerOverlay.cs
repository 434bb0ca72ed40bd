/*
 * Renders map tiles from a keyed set of layers. For each tile, it draws all layers into a
 * tile-sized GeoImage over the tile's bound, using the overlay's drawing quality and the map's
 * spatial reference. It then encodes the image into a memory stream and loads it as a UIImage. The
 * overlay's bound is built to include every layer's bound.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Foundation;

using UIKit;

using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.iOS
{
   public class LayerOverlay : TileOverlay, ILayerOverlay
   {
      private KeyedCollection<Layer> layers;
      
      public LayerOverlay()
         : this(null)
      { }

      public LayerOverlay(IEnumerable<Layer> layers)
      {
         this.layers = new KeyedCollection<Layer>();
         layers.ForEach(l => this.layers.Add(l));
      }

      public KeyedCollection<Layer> Layers
      {
         get { return layers; }
      }

      public override GeoBound GetBound()
      {
         return GeoBound.CreateToInclude(layers.Select(layer => layer.GetBound()));
      }

      public override UIImage GetImageSource(Tile tile, MapInfo mapInfo, CancellationTokenSource cancellationTokenSource)
      {
         GeoImage image = null;
         System.IO.MemoryStream stream = null;

         try
         {
            image = new GeoImage(tile.Width, tile.Height);
            using (Renderer renderer = Renderer.Open(image, tile.Bound, mapInfo.MapUnit))
            {
               renderer.DrawingQuality = DrawingQuality;
               LayerGroup.DrawLayers(renderer, layers, cancellationTokenSource, mapInfo.SpatialReference, null, null);
            }

            // Errors recorded on the image during drawing are rethrown here, so a failed render
            // yields an exception rather than a tile image.
            if (image.Error != null)
               throw image.Error;

            stream = new MemoryStream();
            image.Save(stream);
            // Rewinds after Save so the whole encoded image is read back into NSData.
            stream.Seek(0, SeekOrigin.Begin);

            return UIImage.LoadFromData(NSData.FromStream(stream));
         }
         finally
         {
            // Disposes the stream and image whether loading succeeds or rendering throws.
            if (stream != null) stream.Dispose();
            if (image != null) image.Dispose();
         }
      }
   }
}
