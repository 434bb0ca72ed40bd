namespace NorvoTix.MapKit.Layers
{
    using System.Collections.Generic;
    using Geometries;

    /// <summary>
    /// Grid interpolation.
    /// </summary>
    public abstract class GridInterpolation
    {
        /// <summary>
        /// Interpolates the specified position and grid points.
        /// </summary>
        /// <param name="cellBound">The cell bound.</param>
        /// <param name="gridPoints">The grid points.</param>
        /// <returns>The value of the specified position.</returns>
        public abstract double Interpolate(GeoBound cellBound, IEnumerable<GridPoint> gridPoints);
    }
}
