/*
 * Describes one license and decides its status. LicenseRecord fills it through DeserializeFromXml
 * after decrypting, and SerializeToXml writes it back, keeping the expiry as an OLE Automation
 * date number. IsValidLicense first rejects a wrong product, a debugger for run-time and
 * deployment licenses, a machine mismatch for trial and deployment licenses and an entry assembly
 * mismatch for run-time licenses. It then maps the license type and expiry to a status. UserId is
 * neither read nor written by the XML methods.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

// ReSharper disable CheckNamespace

namespace NorvoTix.MapKit.Shared
// ReSharper restore CheckNamespace
{
    #region LicenseNode

    internal class LicenseNode
    {
        #region Fields

        private string m_LicenseId;

        private LicenseType m_LicenseType;

        private string m_UserId;

        private string m_ApplicationName;

        private string m_MachineCode;

        private string m_ProductCode;

        private DateTime m_ProductExpiredDateTime;

        /// <summary>
        /// A license with this id that would otherwise be an active trial is reported as Temporary.
        /// </summary>
        public static readonly string TempLicenseId = "temp";

        #endregion

        #region Constructor

        public LicenseNode()
        {
        }

        #endregion

        #region Properties

        public string LicenseId
        {
            get { return m_LicenseId; }
            set { m_LicenseId = value; }
        }

        public LicenseType LicenseType
        {
            get { return m_LicenseType; }
            set { m_LicenseType = value; }
        }

        public string UserId
        {
            get { return m_UserId; }
            set { m_UserId = value; }
        }

        public string ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }

        public string MachineCode
        {
            get { return m_MachineCode; }
            set { m_MachineCode = value; }
        }

        public string ProductCode
        {
            get { return m_ProductCode; }
            set { m_ProductCode = value; }
        }

        public DateTime ProductExpiredDateTime
        {
            get { return m_ProductExpiredDateTime; }
            set { m_ProductExpiredDateTime = value; }
        }

        #endregion

        /// <summary>
        /// Uses whether a debugger is attached to this process at the moment of the call.
        /// </summary>
        public LicenseStatus IsValidLicense(string currentProductCode, DateTime publishDateTime)
        {
            return IsValidLicense(currentProductCode, publishDateTime, Debugger.IsAttached);
        }

        public LicenseStatus IsValidLicense(string currentProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            if (currentProductCode != ProductCode)
            {
                return LicenseStatus.InvalidLicense;
            }

            // Run-time and deployment licenses are refused while a debugger is attached.
            if (((LicenseType == LicenseType.RunTime) || (LicenseType == LicenseType.Deployment)) && isDebugAttached)
            {
                return LicenseStatus.InvalidLicense;
            }

            // Trial and deployment licenses are bound to one machine: the stored code must equal
            // the one LicenseHelper computes on this machine.
            if ((LicenseType == LicenseType.Trial) || (LicenseType == LicenseType.Deployment))
            {
                if (MachineCode != LicenseHelper.GetMachineCode())
                {
                    return LicenseStatus.InvalidLicense;
                }
            }

            if (LicenseType == LicenseType.RunTime)
            {
                // Run-time licenses are bound to the host application by the entry assembly's
                // simple name; when there is no entry assembly, the license is refused.
                var entryAssembly = Assembly.GetEntryAssembly();
                if ((entryAssembly == null) || (ApplicationName != entryAssembly.GetName().Name))
                {
                    return LicenseStatus.InvalidLicense;
                }
            }
            
            LicenseStatus status = LicenseStatus.Unknown;
            // A license type with no case here leaves the status Unknown.
            switch (LicenseType)
            {
                case LicenseType.Full:
                    // A full license is checked against the publish date, not today: an expiry
                    // even one tick earlier than publishDateTime gives SubscriptionExpired, so a
                    // build published before expiry stays Full after it.
                    status = ProductExpiredDateTime.Ticks < publishDateTime.Ticks
                        ? LicenseStatus.SubscriptionExpired
                        : LicenseStatus.Full;
                    break;
                case LicenseType.Trial:
                    // A trial is checked against the current local time instead.
                    status = ProductExpiredDateTime.Ticks < DateTime.Now.Ticks
                        ? LicenseStatus.TrialExpired
                        : LicenseStatus.Trial;
                    break;
                case LicenseType.RunTime:
                case LicenseType.Deployment:
                    status = LicenseStatus.RunTime;
                    break;
            }

            if (LicenseId.Equals(TempLicenseId) && (status == LicenseStatus.Trial))
            {
                status = LicenseStatus.Temporary;
            }

            return status;
        }

        #region Public Methods

        public void DeserializeFromXml(XElement element)
        {
            LicenseId = StorageHelper.GetString(element, "LicenseId");
            LicenseType = StorageHelper.GetEnum<LicenseType>(element, "LicenseType");
            ProductCode = StorageHelper.GetString(element, "ProductCode");
            MachineCode = StorageHelper.GetString(element, "MachineCode");
            ApplicationName = StorageHelper.GetString(element, "ApplicationName");

            // The expiry is read as a double counting days, the OLE Automation date form that
            // SerializeToXml writes.
            var expirationDatetimeAsOADate = StorageHelper.GetDouble(element, "ProductExpiredDateTime");
            ProductExpiredDateTime = DateTime.FromOADate(expirationDatetimeAsOADate);
        }

        public void SerializeToXml(XElement element)
        {
            StorageHelper.SetProperty(element, "LicenseId", LicenseId);
            StorageHelper.SetEnum(element, "LicenseType", LicenseType);
            StorageHelper.SetProperty(element, "ProductCode", ProductCode);
            StorageHelper.SetProperty(element, "MachineCode", MachineCode);
            StorageHelper.SetProperty(element, "ApplicationName", ApplicationName);
            StorageHelper.SetProperty(element, "ProductExpiredDateTime", ProductExpiredDateTime.ToOADate());
        }

        #endregion
    }

    #endregion
}
