/*
 * Internal struct with two double fields, lam and phi, both zero by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct LP {
        internal double lam;
        internal double phi;
    }
}
