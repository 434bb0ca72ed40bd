/*
 * Internal struct with four double fields: C, K, e and ratexp.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal struct GAUSS {
        internal double C;
        internal double K;
        internal double e;
        internal double ratexp;
    }
}
