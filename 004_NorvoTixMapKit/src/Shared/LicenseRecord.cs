/*
 * Stores one license as a single text line and checks that line against itself. SerializeToString
 * writes the id, expiry, type and product code in plain form beside the node's XML encrypted with
 * the license key. It joins the five parts with '|' and base64-encodes the whole;
 * DeserializeFromString reverses this into the private fields and the LicenseNode. IsValidLicense
 * accepts the record only when the plain fields and the decrypted node agree, then defers to the
 * node.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

// ReSharper disable CheckNamespace

namespace NorvoTix.MapKit.Shared
// ReSharper restore CheckNamespace
{
    #region LicenseRecord

    internal class LicenseRecord
    {
        #region Fields

        // license record 
        private string m_LicenseId;             // must be same as license node

        private double m_ExpirationDatetime;    // must be same as license node

        private LicenseType m_LicenseType;      // must be same as license node

        private string m_ProductCode;           // must be same as license node

        private string m_Version;

        /// <summary>
        /// Filled from the encrypted XML part; the fields above come from the plain part.
        /// </summary>
        private LicenseNode m_LicenseNode;

        #endregion

        #region Constructor

        /// <summary>
        /// A new record starts with an empty node, which DeserializeFromString fills in place.
        /// </summary>
        public LicenseRecord()
        {
            Version = "1.0.0";
            LicenseNode = new LicenseNode();
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the version of the license.
        /// </summary>
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        /// <summary>
        /// Gets the license node of the license.
        /// </summary>
        public LicenseNode LicenseNode
        {
            get { return m_LicenseNode; }
            set { m_LicenseNode = value; }
        }

        #endregion

        #region Public Methods

        public int GetDays(string currentProductCode)
        {
             int days = 0;
            if ((LicenseNode != null) && (LicenseNode.LicenseType == LicenseType.Trial) &&
                (LicenseNode.ProductCode == currentProductCode))
            {
                // TimeSpan.Days truncates toward zero and one is added: 2.5 days left gives 3,
                // half a day past expiry gives 1, and 1.5 days past gives 0.
                days = LicenseNode.ProductExpiredDateTime.Subtract(DateTime.Now).Days + 1;
            }

            return days;
        }

        public LicenseStatus IsValidLicense(string currentProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // The expiries must match within 1e-05 days, about 0.86 seconds, which allows for
            // small rounding in the stored double.
            if (LicenseNode == null || (LicenseNode.LicenseId != m_LicenseId ||
                LicenseNode.ProductCode != m_ProductCode || LicenseNode.LicenseType != m_LicenseType ||
                !(Math.Abs(LicenseNode.ProductExpiredDateTime.ToOADate() - m_ExpirationDatetime) < 1e-05)))
            {
                return LicenseStatus.InvalidLicense;
            }

            return LicenseNode.IsValidLicense(currentProductCode, publishDateTime, isDebugAttached);
        }

        public string SerializeToString(string licenseKey)
        {
            var document = new XDocument();
            var rootElement = new XElement("NorvoTix");
            document.Add(rootElement);

            // license node information
            StorageHelper.SetProperty(rootElement, "Version", Version);

            LicenseNode.SerializeToXml(rootElement);

            double expirationDatetime = LicenseNode == null ? 0 : LicenseNode.ProductExpiredDateTime.ToOADate();

            string data = LicenseHelper.Encrypt(document.ToString(), licenseKey);
            // The expiry is written with the invariant culture so its decimal point parses back
            // the same on any locale; an id or product code containing '|' would split into more
            // than five parts on reading.
            string content = EncodeTo64(string.Format("{0}|{1}|{2}|{3}|{4}",
                LicenseNode.LicenseId, expirationDatetime.ToString(CultureInfo.InvariantCulture),
                LicenseNode.LicenseType.ToString(), LicenseNode.ProductCode, data));

            return content;
        }

        public void DeserializeFromString(string rawRecord, string licenseKey)
        {
            string record = DecodeFrom64(rawRecord);
            // Any other part count leaves the fields and node at their defaults; the later early
            // returns likewise stop before the node is read.
            string[] values = record.Split(new[] { '|' });
            if (values.Length != 5)
            {
                return;
            }

            m_LicenseId = values[0];
            if (!double.TryParse(values[1], NumberStyles.Number, NumberFormatInfo.InvariantInfo,
                out m_ExpirationDatetime))
            {
                return;
            }

            // Type names match case-insensitively.
            if (!Enum.TryParse(values[2], true, out m_LicenseType))
            {
                return;
            }

            m_ProductCode = values[3];

            // the license node is encrypted string
            string encrypted = values[4];
            string decrypted = LicenseHelper.Decrypt(encrypted, licenseKey);
            // Decrypted text that is not XML makes XDocument.Load throw, and a line that is not
            // valid base64 already throws in DecodeFrom64.
            XDocument document = XDocument.Load(new StringReader(decrypted));
            var rootElement = document.Element("NorvoTix");

            // license node information
            Version = StorageHelper.GetString(rootElement, "Version");

            LicenseNode.DeserializeFromXml(rootElement);
        }

        #endregion

        #region Private Methods

        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = Encoding.UTF8.GetBytes(toEncode);
            string returnValue = Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        private static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            string returnValue = Encoding.UTF8.GetString(encodedDataAsBytes);
            return returnValue;
        }

        #endregion
    }

    #endregion
}
