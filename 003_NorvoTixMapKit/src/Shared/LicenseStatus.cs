/*
 * Internal license states, numbered implicitly from Unknown at 0 through RunTime at 7, so
 * inserting a member changes the value of every member after it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace NorvoTix.MapKit.Shared {
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LicenseStatus : int {
        Unknown = 0,
        InvalidLicense,
        TrialExpired,
        SubscriptionExpired,
        Temporary,
        Trial,
        Full,
        RunTime
    }
}
