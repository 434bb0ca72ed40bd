/*
 * Stores license records as one encoded line per record and evaluates them for a product.
 * LicenseFile loads its lines at construction. Each line is parsed by LicenseRecord.FromString
 * into a plain header (id, expiry, type, product code) and a decrypted XML body read into a
 * LicenseNode, and Save writes the records back through ToEncryptedString. A status query first
 * makes the record compare its header with the decrypted node, so a header that disagrees with the
 * body gives InvalidLicense. LicenseNode then checks the debugger, machine code, entry assembly
 * and expiry. The statuses of all matching records are folded together by
 * LicenseHelper.EvalLicenseStatus.
 */
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Shared
{
    internal class LicenseRecord
    {
        #region Members

        /// <summary>
        /// These key fields hold the plain header parsed by FromString, and QueryStatus compares
        /// them with the values decrypted into LicenseNode.
        /// </summary>
        private string keyLicenseId;
        /// <summary>
        /// The expiry is kept as an OLE Automation date, a count of days with a fractional part for
        /// the time of day.
        /// </summary>
        private double keyProductExpiredDateTime;
        private LicenseType keyLicenseType;
        private string keyProductCode;
        private string mVersion;
        private LicenseNode mLicenseNode;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseRecord" /> class.
        /// </summary>
        public LicenseRecord()
        {
            Version = "1.0.0";
            LicenseNode = new LicenseNode();
        }

        #endregion

        #region Properties

        public string Version
        {
            set { mVersion = value; }
            get { return mVersion; }
        }

        public LicenseNode LicenseNode
        {
            set { mLicenseNode = value; }
            get { return mLicenseNode; }
        }

        #endregion

        #region Methods

        public int QueryTrialDays(string productCode)
        {
            int days = 0;
            if (this.LicenseNode?.LicenseType == LicenseType.Trial && this.LicenseNode.ProductCode == productCode)
            {
                // TimeSpan.Days truncates, and one is added so the current partial day counts; an
                // expiry 2.5 days ahead gives 2 + 1 = 3. Records that are not Trial or are for
                // another product give 0.
                days = (this.LicenseNode.ProductExpiredDateTime.Subtract(DateTime.Now).Days) + 1;
            }
            return days;
        }

        public LicenseStatus QueryStatus(string productCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // The header and the decrypted body must agree on every field. The expiry tolerance of
            // 0.00001 days is under one second and absorbs small differences between the text and
            // XML forms of the number.
            if (LicenseNode == null ||
                LicenseNode.LicenseId != keyLicenseId ||
                LicenseNode.ProductCode != keyProductCode ||
                LicenseNode.LicenseType != keyLicenseType ||
                Math.Abs(LicenseNode.ProductExpiredDateTime.ToOADate() - keyProductExpiredDateTime) >= 0.00001)
            {
                return LicenseStatus.InvalidLicense;
            }
            // publishDateTime is passed on as the time that a Full license's expiry is compared
            // against.
            return LicenseNode.QueryStatus(productCode, publishDateTime, isDebugAttached);
        }

        /// <summary>
        /// Convert to encrypted string.
        /// </summary>
        /// <returns>Encrypted string.</returns>
        public string ToEncryptedString(string key)
        {
            // Create XML document.
            XDocument document = new XDocument();
            XElement mainElement = new XElement("NorvoTix");
            document.Add(mainElement);

            // Version
            StorageHelper.SaveStringValue(mainElement, "Version", Version);

            // LicenseNode
            LicenseNode.Save(mainElement);

            // Build File
            double expireVlaue = LicenseNode == null ? 0.0 : LicenseNode.ProductExpiredDateTime.ToOADate();
            // The encrypted XML becomes the fifth field of the line, so neither it nor the header
            // fields may contain a '|' or FromString will not find exactly five parts.
            string xml = LicenseHelper.Encrypt(document.ToString(), key);
            // The line is Base64 of the UTF-8 text "id|expiry|type|product|xml". The expiry is
            // written with the invariant culture so that FromString can parse it on any machine.
            string data = StringToBase64(string.Format("{0}|{1}|{2}|{3}|{4}",
                LicenseNode.LicenseId,
                expireVlaue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                LicenseNode.LicenseType.ToString(),
                LicenseNode.ProductCode,
                xml));
            return data;
        }

        public void FromString(string line, string key)
        {
            string[] items = Base64ToString(line).Split('|');
            // If the line does not split into five parts, the record stays with its defaults and
            // an empty LicenseNode. Such a record has no product code, so QueryRecord never
            // selects it.
            if (items.Length != 5)
            {
                return;
            }

            keyLicenseId = items[0];
            if (!double.TryParse(
                items[1],
                System.Globalization.NumberStyles.Number,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out keyProductExpiredDateTime))
            {
                return;
            }

            // Parsing is case-insensitive and must match the text written by LicenseType.ToString
            // in ToEncryptedString.
            if (!Enum.TryParse(items[2], true, out keyLicenseType))
            {
                return;
            }

            keyProductCode = items[3];

            string xml = LicenseHelper.Decrypt(items[4], key);
            // Create XML document.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XDocument document;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
            {
                document = XDocument.Load(reader);
            }
            // The root element name must match the one written by ToEncryptedString.
            XElement mainElement = document.Element("NorvoTix");

            // Version
            Version = StorageHelper.ReadStringValue(mainElement, "Version");

            // LicenseNode
            LicenseNode.Load(mainElement);
        }

        private static string StringToBase64(string value)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
        }

        private static string Base64ToString(string value)
        {
            // Convert.FromBase64String throws FormatException on text that is not Base64, and the
            // exception propagates through LicenseFile.Load and its constructor.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        #endregion
    }

    internal class LicenseFile
    {
        #region Members

        private List<LicenseRecord> mRecords;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseFile"/> class.
        /// </summary>
        public LicenseFile(string fileName, string key)
        {
            mRecords = new List<LicenseRecord>();
            // A missing file leaves the record list empty rather than throwing.
            Load(fileName, key);
        }

        #endregion

        #region Properties

        public List<LicenseRecord> Records
        {
            get { return mRecords; }
        }

        #endregion

        #region Methods

        public List<LicenseRecord> QueryRecord(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return new List<LicenseRecord>();
            }
            
            string currentProductCode = productCode;
            // The product code is compared exactly, so the match is case-sensitive, and records
            // whose LicenseNode is null are skipped.
            return Records.Where(r => r.LicenseNode?.ProductCode == currentProductCode).ToList();
        }

        public int MaxTrialDays(string targetProductCode)
        {
            // Each record contributes its QueryTrialDays value, with 0 for non-trial records.
            // Enumerable.Max throws InvalidOperationException if Records is empty, so the list
            // must hold at least one record.
            return Records.Select(r => r.QueryTrialDays(targetProductCode)).Max();
        }

        public LicenseStatus QueryLicenseStatus(string targetProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // The fold starts from Unknown. With no matching record, InvalidLicense is folded in
            // once; otherwise every matching record's status is folded in turn.
            var licenseStatus = LicenseStatus.Unknown;
            var rds = QueryRecord(targetProductCode);
            if (rds.Count == 0)
            {
                licenseStatus = LicenseHelper.EvalLicenseStatus(licenseStatus, LicenseStatus.InvalidLicense);
            }
            else
            {
                rds.ForEach(record => licenseStatus = LicenseHelper.EvalLicenseStatus(licenseStatus, record.QueryStatus(targetProductCode, publishDateTime, isDebugAttached)));
            }
            return licenseStatus;
        }

        public void Save(string fileName, string key)
        {
            FileInfo info = new FileInfo(fileName);
            DirectoryInfo folder = info.Directory;
            string folderName = folder.FullName;
            // An existing file is deleted so that only the current records remain. When no file
            // exists, the folder is created if needed, since WriteAllLines does not create
            // directories.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            else if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            // Writes one line per record, matching Load, which reads one record per line.
            File.WriteAllLines(fileName, Records.Select(r => r.ToEncryptedString(key)));
        }

        public void Load(string fileName, string key)
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(fileName))
            {
                LicenseRecord record = new LicenseRecord();
                // Each line gets its own record, and a record whose line is only partly parsed is
                // still added.
                record.FromString(line, key);
                Records.Add(record);
            }
        }
        #endregion
    }

    internal class LicenseNode
    {
        #region Fields

        /// <summary>
        /// A LicenseId equal to this value turns a valid Trial status into Temporary.
        /// </summary>
        public static readonly string TemporaryLicenseId;

        private string keyLicenseId;
        private LicenseType keyLicenseType;
        private string keyUserId;
        private string keyApplicationName;
        private string keyMachineCode;
        private string keyProductCode;
        private DateTime keyProductExpiredDateTime;

        static LicenseNode()
        {
            TemporaryLicenseId = "temp";
        }
        #endregion

        #region Properties

        public string LicenseId
        {
            set { keyLicenseId = value; }
            get { return keyLicenseId; }
        }

        public LicenseType LicenseType
        {
            set { keyLicenseType = value; }
            get { return keyLicenseType; }
        }

        public string UserId
        {
            set { keyUserId = value; }
            get { return keyUserId; }
        }

        public string ApplicationName
        {
            set { keyApplicationName = value; }
            get { return keyApplicationName; }
        }

        public string MachineCode
        {
            set { keyMachineCode = value; }
            get { return keyMachineCode; }
        }

        public string ProductCode
        {
            set { keyProductCode = value; }
            get { return keyProductCode; }
        }

        public DateTime ProductExpiredDateTime
        {
            set { keyProductExpiredDateTime = value; }
            get { return keyProductExpiredDateTime; }
        }

        #endregion

        #region Methods

        public LicenseStatus QueryStatus(string productCode, DateTime currentDateTime)
        {
            // Uses the debugger state of the current process.
            return QueryStatus(productCode, currentDateTime, System.Diagnostics.Debugger.IsAttached);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failing check returns InvalidLicense. For
        /// example, a Deployment license checked with a debugger attached fails before its machine
        /// code is compared.
        /// </summary>
        public LicenseStatus QueryStatus(string productCode, DateTime currentDateTime, bool isDebugAttached)
        {
            if (productCode != keyProductCode)
            {
                return LicenseStatus.InvalidLicense;
            }

            if (((LicenseType == LicenseType.RunTime) || (LicenseType == LicenseType.Deployment))
                && (isDebugAttached))
            {
                return LicenseStatus.InvalidLicense;
            }

            if ((LicenseType == LicenseType.Full) || (LicenseType == LicenseType.Deployment))
            {
                // Full and Deployment licenses are bound to the machine code produced by
                // LicenseHelper.GetPCCode.
                if (keyMachineCode != LicenseHelper.GetPCCode())
                {
                    return LicenseStatus.InvalidLicense;
                }
            }

            // RunTime licenses are bound to the name of the entry assembly.
            if ((LicenseType == LicenseType.RunTime) && (keyApplicationName != System.Reflection.Assembly.GetEntryAssembly().GetName().Name))
            {
                return LicenseStatus.InvalidLicense;
            }

            LicenseStatus retVal = LicenseStatus.Unknown;
            switch (keyLicenseType)
            {
                case LicenseType.Full:
                    // An expiry equal to the given time still counts as Full; only a strictly
                    // earlier expiry is SubscriptionExpired.
                    if (keyProductExpiredDateTime.Ticks < currentDateTime.Ticks)
                    {
                        retVal = LicenseStatus.SubscriptionExpired;
                    }
                    else
                    {
                        retVal = LicenseStatus.Full;
                    }
                    break;
                case LicenseType.Trial:
                    // check if expire
                    if (keyProductExpiredDateTime.Ticks < DateTime.Now.Ticks)
                    {
                        retVal = LicenseStatus.TrialExpired;
                    }
                    else
                    {
                        retVal = LicenseStatus.Trial;
                    }
                    break;
                case LicenseType.RunTime:
                case LicenseType.Deployment:
                    // RunTime and Deployment licenses have no expiry check and map to the same
                    // status.
                    retVal = LicenseStatus.RunTime;
                    break;
            }

            // Only a Trial that has not expired is reported as Temporary; an expired temporary
            // license stays TrialExpired.
            if(LicenseId.Equals(TemporaryLicenseId) && retVal == LicenseStatus.Trial)
            {
                retVal = LicenseStatus.Temporary;
            }

            return retVal;
        }

        public void Load(XElement licenseNode)
        {
            LicenseId = StorageHelper.ReadStringValue(licenseNode, "LicenseId");
            LicenseType = StorageHelper.ReadEnumValue<LicenseType>(licenseNode, "LicenseType");
            ProductCode = StorageHelper.ReadStringValue(licenseNode, "ProductCode");
            MachineCode = StorageHelper.ReadStringValue(licenseNode, "MachineCode");
            ApplicationName = StorageHelper.ReadStringValue(licenseNode, "ApplicationName");
            double expireDate = StorageHelper.ReadDoubleValue(licenseNode, "ProductExpiredDateTime");
            // The expiry is stored as an OLE Automation double and must be turned back with
            // FromOADate, which mirrors Save.
            ProductExpiredDateTime = DateTime.FromOADate(expireDate);
        }

        public void Save(XElement licenseNode)
        {
            StorageHelper.SaveStringValue(licenseNode, "LicenseId", LicenseId);
            StorageHelper.SaveEnumValue(licenseNode, "LicenseType", LicenseType);
            StorageHelper.SaveStringValue(licenseNode, "ProductCode", ProductCode);
            StorageHelper.SaveStringValue(licenseNode, "MachineCode", MachineCode);
            StorageHelper.SaveStringValue(licenseNode, "ApplicationName", ApplicationName);
            // Writes the same element names and value kinds that Load reads, so the two must be
            // changed together.
            StorageHelper.SaveDoubleValue(licenseNode, "ProductExpiredDateTime", ProductExpiredDateTime.ToOADate());
        }

        #endregion
    }

    /// <summary>
    /// Holds a license status, whether it was handled, and an optional exception; all three are
    /// fixed at construction.
    /// </summary>
    internal class LicenseResult
    {
        #region Members

        private readonly LicenseStatus mStatus;
        private readonly bool mIsHandled;
        private readonly Exception mException;

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to not handled, Unknown status and no exception.
        /// </summary>
        public LicenseResult()
            : this(false, LicenseStatus.Unknown, null)
        {
        }

        public LicenseResult(bool isHandled)
            : this(isHandled, LicenseStatus.Unknown, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseResult"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="exception">The exception.</param>
        public LicenseResult(bool isHandled, LicenseStatus status, Exception exception)
        {
            mStatus = status;
            mException = exception;
            mIsHandled = isHandled;
        }

        #endregion

        #region Properties

        public LicenseStatus Status
        {
            get { return mStatus; }
        }

        public bool IsHandled
        {
            get { return mIsHandled; }
        }

        public Exception Exception
        {
            get { return mException; }
        }

        #endregion
    }
}
