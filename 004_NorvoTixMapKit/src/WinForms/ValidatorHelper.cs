using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// The licence answers the WinForms map asks for: the checked result, and the attribution text
    /// drawn at its bottom-right while the licence is not a full or runtime one.
    /// </summary>
    internal static class ValidatorHelper
    {
        private static readonly Font attributionFont = new Font("Arial", 9f);
        private static readonly Brush attributionBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// The core's check, cached there for five minutes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult GetLicenseResult()
        {
            return ValidationHelper.GetLicenseResult();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult Validate()
        {
            return GetLicenseResult();
        }

        /// <summary>
        /// A fresh check, not cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult GetRuntimeLicenseResult()
        {
            return LicenseHelper.GetLicenseResult();
        }

        internal static string LicenseAttributionText
        {
            get
            {
                switch (GetLicenseResult().Status)
                {
                    case LicenseStatus.Full:
                    case LicenseStatus.RunTime:
                        return string.Empty;
                    case LicenseStatus.InvalidLicense:
                        return Debugger.IsAttached ? "Development license not found or invalid" : "Runtime license not found or invalid";
                    case LicenseStatus.TrialExpired:
                        return "NorvoTix MapKit WinForms trial license has expired";
                    case LicenseStatus.SubscriptionExpired:
                        return "NorvoTix MapKit WinForms subscription has expired";
                    case LicenseStatus.Temporary:
                        return string.Format("NorvoTix MapKit WinForms temporary version (expire in {0} days)", LicenseHelper.TrialDays);
                    case LicenseStatus.Trial:
                        return string.Format("NorvoTix MapKit WinForms trial version (expire in {0} days)", LicenseHelper.TrialDays);
                    default:
                        return "Unknown license status.";
                }
            }
        }

        internal static Font LicenseAttributionFont
        {
            get { return attributionFont; }
        }

        internal static Brush LicenseAttributionBrush
        {
            get { return attributionBrush; }
        }

        internal static SizeF LicenseAttributionTextSizeF
        {
            get
            {
                using (var bitmap = new Bitmap(1, 1))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    return graphics.MeasureString(LicenseAttributionText, attributionFont);
                }
            }
        }
    }
}
