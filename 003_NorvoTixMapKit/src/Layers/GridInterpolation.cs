/*
 * Estimates one value for a grid cell from scattered sample points. The abstract base fixes the
 * call shape, and the inverse-distance version weights each point by how close it lies to the
 * cell's centroid.
 */
using System;
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
	public abstract class GridInterpolation
	{
        public abstract double Interpolate(GeoBound cellBound, IEnumerable<GridPoint> gridPoints);
	}

	public class InverseDistanceWeightedInterpolation : GridInterpolation
	{
		public InverseDistanceWeightedInterpolation()
		{
			Power = 2;
			Radius = double.MaxValue;
		}

		public double Power { get; set; }

		public double Radius { get; set; }

        public override double Interpolate(GeoBound cellBound, IEnumerable<GridPoint> gridPoints)
		{
			if (gridPoints == null)
			{
				return double.NaN;
			}

	        GeoPoint centroid = cellBound.GetCentroid();
			// Squaring double.MaxValue overflows to positive infinity, so by default every point
			// at a finite distance passes the radius test.
			double radius2 = Radius * Radius;

			double value = double.NaN;
			double valueCount = 0;
			double valueSum = 0;
			bool valueSet = false;
			foreach (var point in gridPoints)
			{
				var distancePower2 = GetDistancePower2(point, centroid);
				if (distancePower2 == 0)
				{
					value = point.Value;
					valueSet = true;
					break;
				}

				if (distancePower2 < radius2)
				{
					// (1/d²)^(Power/2) equals 1/d^Power; with Power 2, a point at distance 2 gets
					// weight 0.25. With no point in range the result stays NaN.
					var weightedValue = Math.Pow(1 / distancePower2, Power / 2);
					valueSum += weightedValue * point.Value;
					valueCount += weightedValue;
				}
			}

			if (!valueSet && valueCount != 0)
			{
				value = valueSum / valueCount;
			}

			return value;
		}

		private static double GetDistancePower2(GeoPoint p1, GeoPoint p2)
		{
			double deltaX = p1.X - p2.X;
			double deltaY = p1.Y - p2.Y;
			return deltaX * deltaX + deltaY * deltaY;
		}
	}
}
