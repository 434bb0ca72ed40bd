/*
 * Bit flags for viewport details; All combines Center, Scale and Bound.
 */
using System;

namespace NorvoTix.MapKit.Wpf
{
    [Flags]
    public enum ViewportInfoTypes
    {
        None = 0,
        Center = 1,
        Scale = 2,
        Bound = 4,
        All = 7
    }
}
