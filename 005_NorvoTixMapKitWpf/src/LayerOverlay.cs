using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Used for caching a set of <see cref="Layer"/>.
    /// </summary>
    public class LayerOverlay : TileOverlay, ILayerOverlay
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Callers change it through Layers,
        /// and LoadFromXml fills this same instance.
        /// </summary>
        private KeyedCollection<Layer> layers;

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerOverlay"/> class.
        /// </summary>
        public LayerOverlay()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerOverlay"/> class.
        /// </summary>
        /// <param name="layers">Layers</param>
        public LayerOverlay(IEnumerable<Layer> layers)
        {
            this.layers = new KeyedCollection<Layer>();
            layers.ForEach(b => this.layers.Add(b));
        }

        /// <summary>
        /// Gets the <see cref="Layer"/> collection.
        /// </summary>
        public KeyedCollection<Layer> Layers
        {
            get { return this.layers; }
        }

        /// <summary>
        /// Gets the bound.
        /// </summary>
        /// <returns>Bound</returns>
        public override GeoBound GetBound()
        {
            // Combines every layer's bound into one extent.
            return GeoBound.CreateToInclude(this.layers.Select(layer => layer.GetBound()));
        }

        /// <summary>
        /// Saves the overlay as an <see cref="XElement"/>.
        /// </summary>
        /// <returns>Xml element</returns>
        public override XElement SaveAsXml()
        {
            XElement root = base.SaveAsXml();
            // Layers are written under a "Layers" element, the same name LoadFromXml reads back;
            // renaming it on one side only breaks the round trip.
            root.AppendEnumerable<Layer>("Layers", this.Layers, layer => layer.SaveAsXml());

            return root;
        }

        /// <summary>
        /// Loads the overlay from a <see cref="XElement"/>.
        /// </summary>
        /// <param name="state">State</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // The base state is restored first, in the order SaveAsXml wrote it. Each layer
            // element goes through LoadStorable so its concrete Layer type is rebuilt.
            state.ReadCollection<Layer>("Layers", this.Layers, StorageHelper.LoadStorable<Layer>);
        }

        /// <summary>
        /// Gets the rendered image.
        /// </summary>
        /// <param name="tile">Tile</param>
        /// <param name="mapInfo">Map info</param>
        /// <param name="cancellationTokenSource">Cancellation token source</param>
        /// <returns>Image source</returns>
        public override GeoImage GetImageSource(Tile tile, MapInfo mapInfo, CancellationTokenSource cancellationTokenSource)
        {
            GeoImage image = null;
            image = new GeoImage(tile.Width, tile.Height);
            using (Renderer renderer = Renderer.Open(image, tile.Bound, mapInfo.MapUnit)) {
                // Set before any layer is drawn so every layer uses the overlay's quality.
                renderer.DrawingQuality = this.DrawingQuality;
                LayerGroup.DrawLayers(renderer, this.layers, cancellationTokenSource, mapInfo.SpatialReference, null, null);
                // Copied inside the using block, while the renderer is still open.
                image.Error = renderer.Error;
            }

            return image;
        }
    }
}
