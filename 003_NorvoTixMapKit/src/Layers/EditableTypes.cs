/*
 * Combinable edit permissions whose composites are unions of the single flags: AllFeatureChanges
 * 0x7 is 0x1|0x2|0x4, AllColumnChanges 0x38 is 0x8|0x10|0x20, and All 0x3f covers all six.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    [Flags]
    public enum EditableTypes : int {
        None = 0x0,
        FeatureAdding = 0x1,
        FeatureRemoving = 0x2,
        FeatureUpdating = 0x4,
        ColumnAdding = 0x8,
        ColumnRemoving = 0x10,
        ColumnUpdating = 0x20,
        AllFeatureChanges = 0x7,
        AllColumnChanges = 0x38,
        All = 0x3f
    }
}
