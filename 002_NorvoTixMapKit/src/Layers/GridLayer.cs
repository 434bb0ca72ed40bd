/*
 * A feature layer over a grid source. The constructor sets the source as the layer's `Source`,
 * keeps it in a field, and marks the layer's dimension type as Area.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class GridLayer : FeatureLayer
    {
        private GridSource _idwSource;

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GridLayer(GridSource gridSource)
        {
            Source = _idwSource = gridSource;
            DimensionType = DimensionType.Area;
        }
    }
}
