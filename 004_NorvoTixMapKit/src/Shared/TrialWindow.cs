/*
 * Declares internal enums listing license states and license kinds; members take implicit values
 * starting at zero.
 */
namespace NorvoTix.MapKit.Shared
{
    internal enum LicenseStatus
    {
        /// <summary>
        /// Unknown is 0, so a default LicenseStatus holds it.
        /// </summary>
        Unknown,
        InvalidLicense,
        TrialExpired,
        SubscriptionExpired,
        Temporary,
        Trial,
        Full,
        RunTime
    };

    internal enum LicenseType
    {
        Full,
        Trial,
        RunTime,
        Deployment
    };
}
