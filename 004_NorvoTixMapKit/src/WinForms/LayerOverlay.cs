/*
 * Keeps a keyed collection of layers, reports their combined geographic bound, and persists them
 * as a "Layers" element after the base overlay state. Each tile draw hands the whole collection to
 * LayerGroup.DrawLayers along with the caller's renderer, spatial reference and cancellation
 * source.
 */
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace NorvoTix.MapKit.WinForms
{
    public class LayerOverlay : TileOverlay, ILayerOverlay
    {
        #region Member variables

        private KeyedCollection<Layer> _Layers;

        #endregion Member variables

        /// <summary>
        /// Passing null binds to the params array itself rather than to a one-element array, which
        /// is why the next constructor checks for null.
        /// </summary>
        public LayerOverlay() : this(null) { }

        public LayerOverlay(params Layer[] layers)
        {
            _Layers = new KeyedCollection<Layer>();
            if (layers != null) layers.ForEach(b => _Layers.Add(b));
        }

        #region Public properties

        public KeyedCollection<Layer> Layers
        {
            get { return _Layers; }
        }

        #endregion Public properties

        #region Public methods

        public override GeoBound GetBound()
        {
            // Merges the bound of every layer into a single bound that covers them all.
            return GeoBound.CreateToInclude(_Layers.Select(l => l.GetBound()));
        }

        #endregion Public methods

        #region Infrastructure

        public override XElement SaveAsXml()
        {
            var root = base.SaveAsXml();
            root.AppendEnumerable("Layers", this.Layers, e => e.SaveAsXml());
            return root;
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // Layers are read into the existing collection, and each element is rebuilt through
            // StorageHelper as a Layer.
            state.ReadCollection("Layers", this.Layers, e => StorageHelper.LoadStorable<Layer>(e));
        }

        #endregion Infrastructure

        #region Protected methods

        protected override void DrawTileCore(Renderer renderer, SpatialReference spatialReference, CancellationTokenSource cancellationTokenSource)
        {
            LayerGroup.DrawLayers(renderer, _Layers, cancellationTokenSource, spatialReference, null, null);
        }

        #endregion Protected methods
    }
}
