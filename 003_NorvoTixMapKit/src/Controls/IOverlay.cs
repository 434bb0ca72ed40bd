/*
 * Contract for a drawable map overlay that has a name, a key through IKey and XML persistence
 * through IStorable. Callers refresh it with a RefreshType that chooses between repositioning and
 * redrawing, draw it into a MapInfo, and can follow drawing progress through an event.
 */
using System.Diagnostics.CodeAnalysis;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using System;

namespace NorvoTix.MapKit.Controls {
    public interface IOverlay : IStorable, IKey {
        string Name { get; set;  }

        GeoBound MaxBound { get; set; }

        void Refresh();

        void Refresh(RefreshType refreshType);

        void Draw([NotNull] MapInfo mapInfo);

        GeoBound GetBound();

        bool IsVisible { get; set; }

        DrawingQuality DrawingQuality { get; set; }

        event EventHandler<DrawingProgressChangedEventArgs> DrawingProgressChanged;

        void Invalidate();
    }
}
