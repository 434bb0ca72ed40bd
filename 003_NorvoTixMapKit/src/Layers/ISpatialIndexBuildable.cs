/*
 * Lets a data source build its spatial index, with one overload that takes an overwrite flag, and
 * report build progress through an event.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers
{
    public interface ISpatialIndexBuildable {
        event EventHandler<BuildingSpatialIndexProgressChangedEventArgs> BuildingSpatialIndexProgressChanged;

        void BuildIndex();

        void BuildIndex(bool overwrite);
    }
}
