/*
 * Chooses drawing with many tiles, the zero default, or with a single tile.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Controls {
    public enum TileMode : int {
        MultiTile = 0x0,
        SingleTile = 0x1
    }
}
