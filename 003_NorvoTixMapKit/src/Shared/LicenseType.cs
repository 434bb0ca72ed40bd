/*
 * Internal license kinds with explicit values 0 to 3; these numbers differ from LicenseStatus,
 * where Full is 6.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;


namespace NorvoTix.MapKit.Shared
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LicenseType : int {
        Full = 0x0,
        Trial = 0x1,
        RunTime = 0x2,
        Deployment = 0x3
    }
}
