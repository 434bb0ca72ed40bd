/*
 * R-tree page size choices; Default is zero, followed by sizes from 4 KB to 32 KB.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum RtreePageSize : int {
        Default = 0x0,
        KB4 = 0x1,
        KB8 = 0x2,
        KB16 = 0x3,
        KB32 = 0x4
    }
}
