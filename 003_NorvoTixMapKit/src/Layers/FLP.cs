/*
 * Internal struct with two float fields, lam and phi, both zero by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct FLP {
        internal float lam;
        internal float phi;
    }
}
