/*
 * Combinable editing flags; for example Translate and Resize together give 0x5, and None is 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Controls {
    [Flags]
    public enum InEditingModes : int {
        None        = 0x0,
        Translate   = 0x1,
        Rotation    = 0x2,
        Resize      = 0x4,
        Reshape     = 0x8
    }
}
