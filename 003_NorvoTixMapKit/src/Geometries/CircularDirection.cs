/*
 * Direction of a circular path, with Default as the zero value.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum CircularDirection : int {
        Default = 0x0,
        Clockwise = 0x1,
        Counterclockwise = 0x2
    }
}
