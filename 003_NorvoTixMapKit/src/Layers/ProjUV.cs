/*
 * Internal struct with two double fields, u and v, both zero by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct ProjUV {
        internal double u;
        internal double v;
    }
}
