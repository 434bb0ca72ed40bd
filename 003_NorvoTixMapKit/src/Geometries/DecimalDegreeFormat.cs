/*
 * Chooses between degrees-minutes-seconds, the zero default, and degrees-minutes.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    public enum DecimalDegreeFormat : int {
        DegreesMinutesSeconds = 0x0,
        DegreesMinutes = 0x1
    }
}
