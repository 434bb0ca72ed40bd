/*
 * Internal struct with two int fields, lam and phi, both zero by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct ILP {
        internal int lam;
        internal int phi;
    }
}
