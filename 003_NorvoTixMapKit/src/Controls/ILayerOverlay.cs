/*
 * Extends the overlay contract with a keyed collection of the layers the overlay holds.
 */
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Controls {
    public interface ILayerOverlay : IOverlay {
        KeyedCollection<Layer> Layers { get; }
    }
}
