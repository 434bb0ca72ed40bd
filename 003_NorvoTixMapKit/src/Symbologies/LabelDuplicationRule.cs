/*
 * How often a label may repeat: never (zero), once per quadrant, or without limit.
 */
using System.Diagnostics.CodeAnalysis;


namespace NorvoTix.MapKit.Symbologies
{
    public enum LabelDuplicationRule : int {
        NoDuplication = 0x0,
        OneDuplicationPerQuadrant = 0x1,
        UnlimitedDuplication = 0x2
    }
}
