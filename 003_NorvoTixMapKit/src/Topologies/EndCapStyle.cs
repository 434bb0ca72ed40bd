/*
 * Internal end cap styles numbered from 1, so the default value zero matches none of them.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Topologies {

    internal enum EndCapStyle : int {
        Round = 1,
        Flat = 2,
        Square = 3
    }
}
