/*
 * Describes one raster tile of a tile grid: its world bound, grid column and row, zoom index,
 * pixel size, scale and image. Equality and hashing use only grid position, zoom, pixel size and
 * scale, so bound and image play no part.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Layers
{
    public class Tile
    {
        public GeoBound Bound { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public int Zoom { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double Scale { get; set; }

        public GeoImage Image { get; set; }

        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is Tile)
            {
                Tile t = (Tile)obj;
                // Scale is compared here but left out of the hash below, which stays consistent
                // because tiles equal here still share every hashed field.
                result = t.Row == Row && t.Column == Column && t.Zoom == Zoom && Width == t.Width && Height == t.Height && Scale == t.Scale;
            }

            return result;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + Row;
                hash = hash * 31 + Column;
                hash = hash * 31 + Zoom;
                hash = hash * 31 + Width;
                hash = hash * 31 + Height;
                return hash;
            }
        }

        public override string ToString()
        {
            // Gives column, row and zoom, then the bound corners to four decimals, so Bound must
            // be set before this is called.
            return string.Format("{0},{1},{2},RECT({3:N4},{4:N4},{5:N4},{6:N4})",
                Column, Row, Zoom, Bound.UpperLeft.X, Bound.UpperLeft.Y, Bound.LowerRight.X, Bound.LowerRight.Y);
        }
    }
}
