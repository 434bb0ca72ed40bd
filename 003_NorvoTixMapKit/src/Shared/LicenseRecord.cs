using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// Class representing a license record.
    /// </summary>
    internal class LicenseRecord
    {
        #region Private fields

        /// <summary>
        /// These private copies come only from the plain-text header that Decrypt reads.
        /// GetLicenseStatus compares them with the values in the encrypted body to detect a header
        /// that no longer matches.
        /// </summary>
        private string licenseId;
        private double oaDate;
        private LicenseType licenseType;
        private string productCode;
        private string version;

        private LicenseNode licenseNode;
        #endregion

        /// <summary>
        /// Initializes a new instance of the LicenseRecord class.
        /// </summary>
        public LicenseRecord()
        {
            // A new record always starts with a non-null node and version "1.0.0". Decrypt then
            // overwrites both in place.
            Version = "1.0.0";
            LicenseNode = new LicenseNode();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Gets or sets the license node.
        /// </summary>
        public LicenseNode LicenseNode
        {
            get { return licenseNode; }
            set { licenseNode = value; }
        }
        /// <summary>
        /// Gets the trial days for the specific product code.
        /// </summary>
        /// <param name="targetProductCode">The target product code.</param>
        /// <returns>The number of the trial days.</returns>
        public int GetTrialDays(string targetProductCode)
        {
            int days = 0;
            // Only a Trial node for the same product counts. Every other record reports 0 days.
            if (LicenseNode?.LicenseType == LicenseType.Trial 
                && LicenseNode.ProductCode == targetProductCode)
            {
                // Whole days left, counted inclusively. For example, an expiry 2.5 days ahead
                // gives 2 + 1 = 3. An expiry 0.5 days in the past gives 0 + 1 = 1, because Days
                // truncates toward zero.
                days = (LicenseNode.ProductExpiredDateTime.Subtract(DateTime.Now).Days) + 1;
            }

            return days;
        }
        /// <summary>
        /// Gets the license status.
        /// </summary>
        /// <param name="targetProductCode">The target productCode.</param>
        /// <param name="publishDateTime">The publish DateTime.</param>
        /// <param name="isDebugAttached">True if debug is attached.</param>
        /// <returns>The license status.</returns>
        public LicenseStatus GetLicenseStatus(string targetProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // SECURITY: if the license is changed, then return "LicenseStatus.InvalidLicense"
            if (this.LicenseNode == null || 
                this.LicenseNode.LicenseId != this.licenseId ||
                this.LicenseNode.ProductCode != this.productCode ||
                this.LicenseNode.LicenseType != this.licenseType ||
                Math.Abs(this.LicenseNode.ProductExpiredDateTime.ToOADate() - this.oaDate) >= 0.00001)
            {
                // Each header field must equal its value in the decrypted body. The expiry is
                // compared as an OLE Automation date within 0.00001 of a day, which is under one
                // second. A record whose Decrypt stopped early keeps null or default header
                // fields, so it normally ends up here.
                return LicenseStatus.InvalidLicense;
            }

            // The header matches the body, so the decision passes to the node's own product, type,
            // application and date rules.
            return this.LicenseNode.GetStatus(targetProductCode, publishDateTime, isDebugAttached);
        }
        /// <summary>
        /// Encrypt the license as a string with the license key.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <returns>The encrypted license string.</returns>
        public string Encrypt(string licenseKey)
        {
            XDocument licenseDoc = new XDocument();

            XElement state = new XElement("NorvoTix");
            licenseDoc.Add(state);

            StorageHelper.AppendText(state, "Version", Version);
            this.LicenseNode.SaveTo(state);

            // The expiry goes into the header as an OLE Automation date, written in invariant
            // culture so that Decrypt can parse it back on any device locale.
            double productExpiredOADate = this.LicenseNode == null ? 0 : this.LicenseNode.ProductExpiredDateTime.ToOADate();

            string doc = LicenseHelper.EncryptText(licenseDoc.ToString(), licenseKey);
            // The layout is five '|'-separated fields: id, expiry, type, product code, encrypted
            // XML. Decrypt splits on '|', so a '|' inside any field would break the count of five.
            return EncryptTextByBase64(string.Format("{0}|{1}|{2}|{3}|{4}",
                                                this.LicenseNode.LicenseId, productExpiredOADate.ToString(System.Globalization.CultureInfo.InvariantCulture), this.LicenseNode.LicenseType.ToString(),
                                                this.LicenseNode.ProductCode,
                                                doc));
        }

        /// <summary>
        /// Decrypt the license with the license key.
        /// </summary>
        /// <param name="content">The encrypted license string.</param>
        /// <param name="licenseKey">The license key.</param>
        public void Decrypt(string content, string licenseKey)
        {
            string[] subContents = DecryptTextFormBase64(content).Split('|');

            // If the layout is malformed, Decrypt returns silently and leaves the record
            // half-filled. The header check later reports it as InvalidLicense.
            if (subContents.Length != 5)
            {
                return;
            }

            this.licenseId = subContents[0];
            if (!double.TryParse(subContents[1], System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out this.oaDate))
            {
                return;
            }
            if (!Enum.TryParse<LicenseType>(subContents[2], true, out this.licenseType))
            {
                return;
            }
            this.productCode = subContents[3];

            // Only the fifth field needs the license key. A wrong key surfaces here, from the
            // decryption or the XML load, rather than earlier.
            XDocument licenseDoc = XDocument.Load(new StringReader(LicenseHelper.DecryptText(subContents[4], licenseKey)));

            XElement state = licenseDoc.Element("NorvoTix");
            this.Version = StorageHelper.ReadText(state, "Version");
            this.LicenseNode.LoadFromXml(state);
        }

        #region Private Mehthods

        private static string EncryptTextByBase64(string text)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        private static string DecryptTextFormBase64(string text)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        #endregion
    }
}
