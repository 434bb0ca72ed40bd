/*
 * Label splining choice, with Default at zero ahead of None, standard and forced splining.
 */
using System.Diagnostics.CodeAnalysis;


namespace NorvoTix.MapKit.Symbologies
{
    public enum LabelSplineType : int {
        Default = 0x0,
        None = 0x1,
        StandardSplining = 0x2,
        ForceSplining = 0x3
    }
}
