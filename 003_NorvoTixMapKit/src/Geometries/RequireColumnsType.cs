/*
 * Chooses between requiring no columns, the zero default, and requiring all columns.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum RequireColumnsType : int {
        None = 0x0,
        All = 0x1
    }
}
