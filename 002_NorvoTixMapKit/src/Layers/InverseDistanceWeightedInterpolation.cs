namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.Generic;
    using Geometries;

    /// <summary>
    /// Inverse Distance Weighted interpolation.
    /// </summary>
    public class InverseDistanceWeightedInterpolation : GridInterpolation
    {
        /// <summary>
        /// Initializes a new instance of the InverseDistanceWeightedInterpolation class.
        /// </summary>
        public InverseDistanceWeightedInterpolation()
        {
            this.Power = 2;
            this.Radius = double.MaxValue;
        }

        /// <summary>
        /// Gets and sets the power.
        /// </summary>
        public double Power { get; set; }

        /// <summary>
        /// Gets and sets the radius.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Interpolates the specified position and grid points.
        /// </summary>
        /// <param name="cellBound">The cell bound.</param>
        /// <param name="gridPoints">The grid points.</param>
        /// <returns>The z value.</returns>
        public override double Interpolate(GeoBound cellBound, IEnumerable<GridPoint> gridPoints)
        {
            if (gridPoints == null)
            {
                return double.NaN;
            }

            GeoPoint cell = cellBound.GetCentroid();

            // Squared once, so it can be compared with squared distances and no square root is
            // needed. With the default double.MaxValue the square overflows to +Infinity, so every
            // finite distance passes.
            double radius = this.Radius * this.Radius;
            double z = double.NaN;

            double dividend = 0;
            double divisor = 0;
            bool found = false;

            foreach (var point in gridPoints)
            {
                double distance = GetDistanceSquared(point, cell);

                // A point that lies exactly on the cell centre decides the value by itself; that
                // also avoids dividing by zero below.
                if (distance == 0.0)
                {
                    z = point.Value;
                    found = true;
                    break;
                }

                if (distance < radius)
                {
                    // The distance here is already squared, so raising 1/d² to Power/2 gives
                    // 1/d^Power. For example, Power 2 and d² = 4 give a weight of 0.25.
                    double reverseDistance = Math.Pow(1.0 / distance, this.Power / 2.0);
                    dividend += reverseDistance * point.Value;
                    divisor += reverseDistance;
                }
            }

            // The result stays NaN when no point lies within the radius, since divisor is then 0.
            if (!found && divisor != 0)
            {
                z = dividend / divisor;
            }

            return z;
        }

        private static double GetDistanceSquared(GeoPoint a, GeoPoint b)
        {
            double x = a.X - b.X;
            double y = a.Y - b.Y;
            return (x * x) + (y * y);
        }
    }
}
