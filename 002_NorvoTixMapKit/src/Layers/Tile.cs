namespace NorvoTix.MapKit.Layers
{
    using Geometries;
    using Symbologies;

    /// <summary>
    /// The tile class.
    /// </summary>
    public class Tile
    {
        /// <summary>
        /// Gets or sets the bound.
        /// </summary>
        public GeoBound Bound { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the zoom.
        /// </summary>
        public int Zoom { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public GeoImage Image { get; set; }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Bound and Image are left out, so two tiles with the same grid position, zoom, size
            // and scale are equal even if their bounds differ.
            var result = false;
            if (obj is Tile)
            {
                var index = (Tile)obj;
                // Scale is compared with exact double equality, so scales that differ only by
                // rounding do not match.
                result = index.Row == this.Row && index.Column == this.Column && index.Zoom == this.Zoom && this.Width == index.Width && this.Height == index.Height && this.Scale == index.Scale;
            }

            return result;
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash is built from integer fields that Equals compares, so equal tiles hash the
            // same in sets and dictionaries.
            unchecked
            {
                var hash = 17;
                hash = (hash * 31) + this.Row;
                hash = (hash * 31) + this.Column;
                hash = (hash * 31) + this.Zoom;
                hash = (hash * 31) + this.Width;
                hash = (hash * 31) + this.Height;
                return hash;
            }
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            // Gives column, row and zoom, then the upper-left and lower-right corners to four
            // decimals; Bound must be set or this throws.
            return string.Format("{0},{1},{2},RECT({3:N4},{4:N4},{5:N4},{6:N4})", this.Column, this.Row, this.Zoom, this.Bound.UpperLeft.X, this.Bound.UpperLeft.Y, this.Bound.LowerRight.X, this.Bound.LowerRight.Y);
        }
    }
}
