using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 包含了图层的解决方案
    /// </summary>
    public interface ILayerOverlay : IOverlay
    {
        /// <summary>
        /// 获取图层集
        /// </summary>
        KeyedCollection<Layer> Layers { get; }
    }
}
