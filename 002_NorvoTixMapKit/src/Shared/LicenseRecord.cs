/*
 * Turns one license into a single text line and back, and checks that line's plain header against
 * its encrypted body. ToBase64 writes the version and LicenseNode into an XML document and
 * encrypts it with LicenseHelper.EncryptModel. It then prefixes the id, expiry, type and product
 * code, separated by '|', and Base64-encodes the whole line as UTF-8. FromBase64 reverses this,
 * keeping the header values in private fields and the decrypted XML in LicenseNode. Validate
 * rejects a record whose header differs from its node before delegating to
 * LicenseNode.ValidateAndGet.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// 产品授权信息记录。
    /// </summary>
    internal class LicenseRecord
    {
        #region 成员变量

        /// <summary>
        /// These four fields hold the plain header parsed by FromBase64 and are used only for the
        /// comparison in Validate.
        /// </summary>
        private string licenseId;
        private double licenseExpiredDateTime;
        private LicenseType licenseType;
        private string productCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string version;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LicenseNode licenseNode;

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化 <see cref="LicenseRecord"/> 的新实例。
        /// </summary>
        public LicenseRecord()
        {
            // A new record starts with an empty node so that FromBase64 can fill it through
            // LicenseNode.Read.
            Version = "1.0.0";
            LicenseNode = new LicenseNode();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 授权文件版本。
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// 获取或设置授权节点。
        /// </summary>
        public LicenseNode LicenseNode
        {
            get { return licenseNode; }
            set { licenseNode = value; }
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 获取当前产品的剩余试用日期。
        /// </summary>
        /// <returns>剩余的试用日期。</returns>
        public int GetLeftTrialDays(string productCode)
        {
            var leftDays = 0;
            if (LicenseNode?.LicenseType == LicenseType.Trial && LicenseNode.ProductCode == productCode)
            {
                // TimeSpan.Days truncates toward zero and one is added. So 10 days 6 hours left
                // gives 11, and an expiry 5 hours ago gives 1 rather than 0.
                leftDays = LicenseNode.ProductExpiredDateTime.Subtract(DateTime.Now).Days + 1;
            }
            return leftDays;
        }

        /// <summary>
        /// 验证许可证是否合法和获取许可证的授权状态。
        /// </summary>
        /// <param name="productCode">产品代码。</param>
        /// <param name="publishDateTime">当前产品的发布时间。</param>
        /// <param name="isDebugAttached">是否检测到调试。</param>
        /// <returns>产品授权状态。</returns>
        public LicenseStatus Validate(string productCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // Any mismatch between the header fields and the decrypted node makes the record
            // InvalidLicense. The expiry, held as a double, must agree within 0.00001.
            if (licenseNode == null ||
                licenseNode.LicenseId != licenseId ||
                licenseNode.ProductCode != this.productCode ||
                licenseNode.LicenseType != licenseType ||
                !(Math.Abs(licenseNode.ProductExpiredDateTime.GetUmisSs() - licenseExpiredDateTime) < 0.00001))
            {
                return LicenseStatus.InvalidLicense;
            }
            return licenseNode.ValidateAndGet(productCode, publishDateTime, isDebugAttached);
        }

        /// <summary>
        /// 将许可证格式化为Base64。
        /// </summary>
        /// <param name="licenseKey"></param>
        public string ToBase64(string licenseKey)
        {
            var xDocument = new XDocument();
            var xRoot = new XElement("NorvoTix");
            xDocument.Add(xRoot);
            xRoot.Write("Version", Version);
            LicenseNode.Write(xRoot);

            // The header expiry is the same GetUmisSs value that LicenseNode.Write puts into the
            // XML. It is formatted with the invariant culture so that FromBase64 parses it the
            // same way under any locale.
            var expireDate = licenseNode == null ? 0 : licenseNode.ProductExpiredDateTime.GetUmisSs();
            var xmlString = LicenseHelper.EncryptModel(xDocument.ToString(), licenseKey);
            // The field order here must match the indexes read in FromBase64: id, expiry, type,
            // product code, encrypted XML.
            var header = $"{LicenseNode.LicenseId}|{expireDate.ToString(CultureInfo.InvariantCulture)}" +
                         $"|{LicenseNode.LicenseType.ToString()}|{LicenseNode.ProductCode}" +
                         $"|{xmlString}";
            return ToBase64String(header);
        }

        /// <summary>
        /// 将许可证从Base64进行解码。
        /// </summary>
        /// <param name="base64Setting">以Base64表示的许可证设置。</param>
        /// <param name="licenseKey">秘钥</param>
        public void FromBase64(string base64Setting, string licenseKey)
        {
            var base64 = FromBase64String(base64Setting);
            var array = base64.Split('|');
            // A line without exactly five fields returns silently, leaving the header fields and
            // node as constructed; a '|' inside any field changes the count.
            if (array.Length != 5) return;
            licenseId = array[0];
            // Parsing stops at the first bad field, so earlier fields stay set and later ones keep
            // their defaults.
            if (!double.TryParse(array[1], NumberStyles.Number, NumberFormatInfo.InvariantInfo, out licenseExpiredDateTime)) return;
            if (!Enum.TryParse(array[2], true, out licenseType)) return;
            productCode = array[3];

            // Decryption uses the key passed in here, and the XML root must be named NorvoTix, as
            // ToBase64 writes it.
            var xDocument = XDocument.Load(new StringReader(LicenseHelper.DecryptModel(array[4], licenseKey)));
           
            var xRoot = xDocument.Element("NorvoTix");
            Version = xRoot.Read("Version");
            LicenseNode.Read(xRoot);
        }

        #endregion

        #region 私有方法
        /// <summary>
        /// 将源字符串进行Base64编码。
        /// </summary>
        /// <param name="source">编码字符串。</param>
        /// <returns>Base64表示的字符串。</returns>
        static string ToBase64String(string source)
        {
            // UTF-8 is used on both sides so that non-ASCII ids and product codes round-trip.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }

        /// <summary>
        /// 将经过Base64编码的字符串进行解码。
        /// </summary>
        /// <param name="source">编码字符串。</param>
        /// <returns>编码为源字符串格式。</returns>
        static string FromBase64String(string source)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(source));
        }

        #endregion
    }
}
