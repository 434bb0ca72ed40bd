using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// No member is 0, so default(GeoColorWheelDirection) is not a named value.
    /// </summary>
    public enum GeoColorWheelDirection
    {
        //
        // Summary:
        //     Color buttons clockwisely.
        Clockwise = 1,
        //
        // Summary:
        //     Color buttons counter clockwisely.
        CounterColockwise = 2
    }
}
