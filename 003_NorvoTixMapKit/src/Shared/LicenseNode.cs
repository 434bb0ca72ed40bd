using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;
using System.Diagnostics;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// Information of one license node.
    /// </summary>
    internal class LicenseNode
    {
        #region Public fields
        /// <summary>
        /// Temporary license Id.
        /// </summary>
        public static readonly string TemporaryLicenseId = "temp";
        #endregion

        #region Private fields
        private string licenseId;
        private LicenseType licenseType;
        private string userId;
        private string applicationName;
        private string machineCode;
        private string productCode;
        private DateTime productExpiredDateTime;
        #endregion

        /// <summary>
        /// Initializes a new instance of the LicenseNode class.
        /// </summary>
        public LicenseNode()
        {
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the unique license ID.
        /// </summary>
        public string LicenseId
        {
            get { return licenseId; }
            set { licenseId = value; }
        }

        /// <summary>
        /// Gets or sets the license type.
        /// </summary>
        public LicenseType LicenseType
        {
            get { return licenseType; }
            set { licenseType = value; }
        }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>
        /// Gets or sets the machine code.
        /// </summary>
        public string MachineCode
        {
            get { return machineCode; }
            set { machineCode = value; }
        }

        /// <summary>
        /// Gets or sets the product code. The product which should be available to use.
        /// </summary>
        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// Gets or sets the date time. The product should not be available after this date time.
        /// </summary>
        public DateTime ProductExpiredDateTime
        {
            get { return productExpiredDateTime; }
            set { productExpiredDateTime = value; }
        }

        #endregion

        /// <summary>
        /// Gets the license status of the current product with the publish date time.
        /// </summary>
        /// <param name="currentProductCode">The target product code.</param>
        /// <param name="publishDateTime">The publish date time.</param>
        /// <returns>The license status.</returns>
        public LicenseStatus GetStatus(string currentProductCode, DateTime publishDateTime)
        {
            // This overload uses the live debugger state when the caller does not pass one.
            return GetStatus(currentProductCode, publishDateTime, Debugger.IsAttached);
        }

        /// <summary>
        /// Gets the license status of the current product with the publish date time.
        /// </summary>
        /// <param name="currentProductCode">The target product code.</param>
        /// <param name="publishDateTime">The publish date time.</param>
        /// <param name="isDebugAttached">True if debug is attached.</param>
        /// <returns>The license status.</returns>
        public LicenseStatus GetStatus(string currentProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // Any condition that fails keeps the status at InvalidLicense. The isDebugAttached
            // flag does not change the result here.
            LicenseStatus status = LicenseStatus.InvalidLicense;
            // Full status needs all of these: the same product code, a RunTime license, and an
            // application name equal to the entry assembly's name.
            if (currentProductCode == this.ProductCode &&
                this.LicenseType == LicenseType.RunTime &&
                this.ApplicationName == Assembly.GetEntryAssembly().GetName().Name)
            {
                // The expiry must be strictly later than the publish date, not the current date. A
                // build published before the expiry therefore stays Full after that date has
                // passed.
                if (this.ProductExpiredDateTime.Ticks > publishDateTime.Ticks)
                {
                    status = LicenseStatus.Full;
                }
            }
            return status;
        }

        /// <summary>
        /// Load the license from a XMl file.
        /// </summary>
        /// <param name="state">The XML document.</param>
        public void LoadFromXml(XElement state)
        {
            this.LicenseId = StorageHelper.ReadText(state, "LicenseId");
            this.LicenseType = StorageHelper.ReadEnum<LicenseType>(state, "LicenseType");
            this.ProductCode = StorageHelper.ReadText(state, "ProductCode");
            this.MachineCode = StorageHelper.ReadText(state, "MachineCode");
            this.ApplicationName = StorageHelper.ReadText(state, "ApplicationName");
            // The expiry is stored as an OLE Automation date, mirroring SaveTo. Whole days since
            // 1899-12-30 and the time are held as a fraction, so 2.5 means 1900-01-01 at noon.
            double date = StorageHelper.ReadDouble(state, "ProductExpiredDateTime");
            productExpiredDateTime = DateTime.FromOADate(date);
        }

        /// <summary>
        /// Save the license to a XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        public void SaveTo(XElement element)
        {
            // The element names must match those read in LoadFromXml. UserId is neither saved nor
            // loaded, so it does not survive a round trip.
            StorageHelper.AppendText(element, "LicenseId", this.LicenseId);
            StorageHelper.AppendEnum(element, "LicenseType", this.LicenseType);
            StorageHelper.AppendText(element, "ProductCode", this.ProductCode);
            StorageHelper.AppendText(element, "MachineCode", this.MachineCode);
            StorageHelper.AppendText(element, "ApplicationName", this.ApplicationName);
            StorageHelper.AppendDouble(element, "ProductExpiredDateTime", this.ProductExpiredDateTime.ToOADate());
        }
    }
}
