/*
 * Where an area label is anchored: Default at zero, the centroid, or the centroid of the bound.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    public enum AreaLabelLocation : int {
        Default = 0x0,
        Centroid = 0x1,
        CentroidOfBound = 0x2
    }
}
