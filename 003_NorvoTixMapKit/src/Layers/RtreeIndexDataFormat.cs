/*
 * Stores R-tree index values as float, the zero default, or as double.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    public enum RtreeIndexDataFormat : int {
        Float = 0x0,
        Double = 0x1
    }
}
