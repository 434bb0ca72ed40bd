/*
 * Event data that carries one tile and a flag telling whether that tile finished drawing. Both
 * values are set only in the constructor, because the setters are private.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Controls {
    public class TileDrawingProgressChangedEventArgs : EventArgs {
        public TileDrawingProgressChangedEventArgs([NotNull] Tile tileInfo, bool tileCompleted)
            : base() {
            this.TileInfo = tileInfo;
            this.TileCompleted = tileCompleted;
        }

        public Tile TileInfo { get; private set; }

        public bool TileCompleted { get; private set; }
    }
}
