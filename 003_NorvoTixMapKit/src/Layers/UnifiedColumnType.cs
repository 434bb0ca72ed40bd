/*
 * Column data kinds shared across sources; Text is zero and so is the default for an unset value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum UnifiedColumnType : int {
        Text = 0x0,
        Number = 0x1,
        Boolean = 0x2,
        Date = 0x3,
        Memo = 0x4,
        Binary = 0x5
    }
}
