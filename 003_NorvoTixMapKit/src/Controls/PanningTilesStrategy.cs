/*
 * Chooses whether panning keeps adding new tiles or keeps the existing ones.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Controls {
    public enum PanningTilesStrategy : int {
        KeepAddingNewTiles = 0x0,
        KeepExistingTiles = 0x1
    }
}
