/*
 * Internal mutable struct with two double fields, r and i, both zero by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct Complex {
        internal double r;
        internal double i;
    }
}
