/*
 * Finds a square, grid-aligned cell that encloses a given bound, with the cell size set by a
 * level. The starting level comes from the exponent of the bound's larger side. The cell's corner
 * is snapped down to a multiple of the cell size, and the level rises one step at a time until the
 * cell contains the whole bound. Point, Level and Bound expose the result, and Centre is
 * recomputed from Bound on each read.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using NorvoTix.MapKit.Geometries;

    internal class Key
    {
        private GeoCoordinate point;

        private int level;

        private GeoBound bound;

        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="bound">Geographic bound.</param>
        public Key(GeoBound bound)
        {
            // The point is created once because the private ComputeKey writes into its X and Y; a
            // caller holding Point sees any later recomputation.
            this.point = new GeoCoordinate();
            this.ComputeKey(bound);
        }

        public GeoCoordinate Point
        {
            get
            {
                return this.point;
            }
        }

        public int Level
        {
            get
            {
                return this.level;
            }
        }

        public GeoBound Bound
        {
            get
            {
                return this.bound;
            }
        }

        public GeoCoordinate Centre
        {
            get
            {
                return new GeoCoordinate(
                    (this.bound.MinX + this.bound.MaxX) / 2,
                    (this.bound.MinY + this.bound.MaxY) / 2);
            }
        }

        public static int GetLevel(GeoBound bound)
        {
            double width = bound.Width;
            double height = bound.Height;
            // Using the larger side makes the square cell large enough for both the width and the
            // height.
            double maxdim = width > height ? width : height;
            return DoubleBits.GetExponent(maxdim) + 1;
        }

        public void ComputeKey(GeoBound bound)
        {
            this.level = GetLevel(bound);
            this.bound = new GeoBound();
            this.ComputeKey(this.level, bound);
            // Snapping MinX down can push MaxX outside the cell: with size 4 and MinX 3, X =
            // floor(0.75)*4 = 0, so the cell spans 0 to 4 and a MaxX of 5 falls outside, and the
            // loop raises the level and retries.
            while (!this.bound.Contains(bound))
            {
                this.level += 1;
                this.ComputeKey(this.level, bound);
            }
        }

        private void ComputeKey(int level, GeoBound bound)
        {
            double size = DoubleBits.PowerOf2(level);
            // Math.Floor rounds toward negative infinity, so MinX -3 with size 4 snaps to -4, not
            // 0, which keeps negative coordinates on the same grid.
            this.point.X = Math.Floor(bound.MinX / size) * size;
            this.point.Y = Math.Floor(bound.MinY / size) * size;
            this.bound.MinX = this.point.X;
            this.bound.MaxX = this.point.X + size;
            this.bound.MinY = this.point.Y;
            this.bound.MaxY = this.point.Y + size;
        }
    }
}
