/*
 * Internal domain bit values of 1, 2 and 4, with no member for zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Topologies
{
    internal enum DomainFlags : int {
        Inside = 0x1,
        Outside = 0x2,
        Discontinuous = 0x4
    }
}
