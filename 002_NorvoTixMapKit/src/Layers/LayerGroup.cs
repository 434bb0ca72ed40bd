using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Annotations;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
#if WIN_RT
using Windows.UI.Xaml;
#endif

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a collection of <see cref="Layer"/>. A list can be managed by adding or removing items.
    /// </summary>
    public class LayerGroup : Layer
    {
        private KeyedCollection<Layer> _Layers;


        /// <summary>
        /// Initializes a new instance of the <see cref="LayerGroup"/> class with a group of <see cref="Layer"/>.
        /// </summary>
        /// <param name="layers">The <see cref="IEnumerable{T}"/> of <see cref="Layer"/>(s).</param>
        public LayerGroup(IEnumerable<Layer> layers)
        {
            ValidationHelper.ValidateParameterNotNull(layers, nameof(layers));
            this._Layers = new KeyedCollection<Layer>();

            foreach (var layer in layers)
            {
                this._Layers.Add(layer);
            }
        }


        /// <summary>
        /// Gets a value indicating whether all of the data in this layer is threading safe.
        /// </summary>
        /// <returns>
        /// True if the data in this layer is threading safe; false if the data is not thread safe.
        /// </returns>
        public override bool IsThreadSafe
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a collection of child <see cref="Layer"/>(s).
        /// </summary>
        /// <value>
        /// The collection of <see cref="Layer"/>(s).
        /// </value>
        public KeyedCollection<Layer> Layers
        {
            get { return this._Layers; }
        }


        /// <summary>
        /// Gets the bounding box that encloses all of the data in this <see cref="Layer"/>, specified in <see cref="Projection.TargetSpatialReference"/>.
        /// </summary>
        public override GeoBound GetBound()
        {
            return GeoBound.CreateToInclude(this._Layers.Select(l => l.GetBound()));
        }


        /// <summary>
        /// Opens a sub-<see cref="Layer"/> of this group layer.
        /// </summary>
        protected override void OpenCore()
        {
            foreach (var layer in this._Layers
                .Where(layer => !layer.IsOpened))
            {
                lock (layer)
                {
                    layer.Open();
                }
            }
        }

        /// <summary>
        /// Closes all opened sub-<see cref="Layer"/> of this group layer.
        /// </summary>
        protected override void CloseCore()
        {
            foreach (var layer in this._Layers
                .Where(layer => layer.IsOpened))
            {
                lock (layer)
                {
                    layer.Close();
                }
            }
        }

        /// <summary>
        /// Draws this <see cref="Layer"/>.
        /// </summary>
        /// <param name="renderer">The <see cref="Renderer"/> to draw with.</param>
        /// <param name="cancellationTokenSource">The <see cref="CancellationTokenSource"/> used to cancel a drawing.</param>
        protected override void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource)
        {
            // Prepare drawing progress event handler
            EventHandler<DrawingProgressChangedEventArgs> drawingProgressChangedEventHandler =
                (s, e) => e.Cancel = cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

            ValidationHelper.ValidateParameterNotNull(renderer, nameof(renderer));

            // Draw layers
            LayerGroup.DrawLayers(renderer, this._Layers, cancellationTokenSource, base.Projection.TargetSpatialReference,
                layer =>
                {
                    layer.DrawingProgressChanged += drawingProgressChangedEventHandler; // Register drawing progress event handler
                },
                layer =>
                {
                    layer.DrawingProgressChanged -= drawingProgressChangedEventHandler; // Unregister drawing progress event handler
                });
        }


        /// <summary>
        /// Draws each of <see cref="Layer"/> sequently.
        /// </summary>
        /// <param name="renderer">The <see cref="Renderer"/> to draw with.</param>
        /// <param name="layers">The <see cref="Layer"/>(s) to draw.</param>
        /// <param name="cancellationTokenSource">The <see cref="CancellationTokenSource"/> used to cancel a drawing.</param>
        /// <param name="targetSpatialReference">The target <see cref="SpatialReference"/> of each layer.</param>
        /// <param name="drawingLayerAction">The action executed when drawing each of layer.</param>
        /// <param name="drawnLayerAction">The action executed when each of layer is drawn.</param>
        public static void DrawLayers(Renderer renderer, IEnumerable<Layer> layers, CancellationTokenSource cancellationTokenSource, SpatialReference targetSpatialReference,
            Action<Layer> drawingLayerAction = null, Action<Layer> drawnLayerAction = null)
        {
            foreach (var layer in layers.ToList())
            {
                if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                // Lock source
                layer.Lock(() =>
                {
                    // Set target spatial reference if needed
                    bool isChanged = false;

                    if (layer.Projection != null && layer.Projection.TargetSpatialReference == null)
                    {
                        isChanged = true;
                        layer.Projection.TargetSpatialReference = targetSpatialReference;
                    }

                    // Open layer
                    layer.Open();

                    try
                    {
                        // Draw layer
                        drawingLayerAction?.Invoke(layer);

                        layer.Draw(renderer, cancellationTokenSource);
                    }
                    finally
                    {
                        // Reset target spatial reference
                        if (isChanged && layer.Projection != null) layer.Projection.TargetSpatialReference = null;

                        drawnLayerAction?.Invoke(layer);
                    }
                });
            }
        }


        /// <summary>
        /// Loads from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="state">The target <see cref="XElement"/>.</param>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);

            StorageHelper.LoadEnumerableFromXElement(state, "Layers", this.Layers, e => StorageHelper.ConvertFromXElement<Layer>(e));
        }

        /// <summary>
        /// Saves to a <see cref="XElement"/>.
        /// </summary>
        /// <returns>The <see cref="XElement"/> which represents the copy of this <see cref="Layer"/>.</returns>
        public override XElement SaveAsXml()
        {
            var xml = base.SaveAsXml();

            StorageHelper.SetEnumerableToXElement(xml, "Layers", this.Layers, StorageHelper.ConvertToXElement);

            return xml;
        }
    }
}
