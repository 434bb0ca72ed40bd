/*
 * Internal ways to compare CSV values: exact string, approximate string or integer.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal enum CSVCompareCriteria : int {
        ExactString = 0x0,
        ApproxString = 0x1,
        Integer = 0x2
    }
}
