/*
 * Declares license states and license kinds; ValidatorHelper passes a LicenseStatus to
 * LicenseHelper to get overlay text and detect status changes.
 */
namespace NorvoTix.MapKit.Shared
{
    internal enum LicenseStatus
    {
        Unknown,

        InvalidLicense,

        TrialExpired,

        SubscriptionExpired,

        Temporary,

        Trial,

        Full,

        RunTime
    }
    internal enum LicenseType
    {
        Full,
        Trial,
        RunTime,
        Deployment
    }
}
