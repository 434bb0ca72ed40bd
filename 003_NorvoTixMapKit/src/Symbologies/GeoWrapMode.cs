using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Tile is 0, so it is the default. TileFlipXY (3) equals TileFlipX | TileFlipY numerically,
    /// but the type has no Flags attribute. Clamp (4) fits the fill instead of tiling it.
    /// </summary>
    public enum GeoWrapMode
    {
        //
        // Summary:
        //     Tile the texture or gradient.
        Tile = 0,
        //
        // Summary:
        //     Tile the texture or gradient, but flip it horizontally (x) for alternate rows.
        TileFlipX = 1,
        //
        // Summary:
        //     Tile the texture or gradient, but flip it vertically (y) for alternate columns.
        TileFlipY = 2,
        //
        // Summary:
        //     Tile the texture or gradient, but flip it horizontally (x) for alternate rows
        //     and vertically (y) for alternate columns.
        TileFlipXY = 3,
        //
        // Summary:
        //     Fit the texture or gradient into the shape.
        Clamp = 4
    }
}
