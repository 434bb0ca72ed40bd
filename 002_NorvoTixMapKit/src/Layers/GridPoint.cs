/*
 * A geographic point carrying a numeric sample value. `GridFileSource.Create` takes a sequence of
 * these as the input to interpolate into a grid.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class GridPoint : GeoPoint
    {
        private double _value;

        [MethodImpl(MethodImplOptions.NoInlining)]

        public GridPoint(double x, double y, double value)
            : base(x, y)
        {
            Value = value;
        }

        public double Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get { return _value; }
            [MethodImpl(MethodImplOptions.NoInlining)]

            set { _value = value; }
        }
    }
}
