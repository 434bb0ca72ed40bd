/*
 * Holds one license's decoded fields and decides its status for a given product. ValidateAndGet
 * first applies the rejection checks: product code, debugger for RunTime and Deployment, machine
 * code for Full and Deployment, and entry assembly name for RunTime. Only after those does it map
 * the license type to a status, comparing a Full license's expiry with the product's publish date
 * and a Trial's expiry with the current time. Read and Write move the same fields to and from an
 * XML element, with the expiry stored as a double through GetUmisSs and rebuilt with ToUmisDs.
 * LicenseRecord owns the instance and calls these methods from its decode, encode and validation.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// 授权节点。
    /// </summary>
    internal class LicenseNode
    {
        #region 静态成员

        /// <summary>
        /// 临时授权Id。
        /// </summary>
        public static readonly string TempLicenseId = "temp";
        #endregion
        #region 成员变量

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string licenseId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LicenseType licenseType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string userId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string applicationName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string machineCode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string productCode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime productExpireTime;

        #endregion

        #region 公共属性

        /// <summary>
        /// 授权标识。
        /// </summary>
        public string LicenseId
        {
            get { return licenseId; }
            set { licenseId = value; }
        }

        /// <summary>
        /// 授权类型。
        /// </summary>
        public LicenseType LicenseType
        {
            get { return licenseType; }
            set { licenseType = value; }
        }

        /// <summary>
        /// 用户标识。
        /// </summary>
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// 应用名称。
        /// </summary>
        public string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>
        /// 授权硬件标识。
        /// </summary>
        public string MachineCode
        {
            get { return machineCode; }
            set { machineCode = value; }
        }

        /// <summary>
        /// 授权的产品代码。
        /// </summary>
        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// 授权产品的截止日期。
        /// </summary>
        public DateTime ProductExpiredDateTime
        {
            get { return productExpireTime; }
            set { productExpireTime = value; }
        }

        #endregion

        #region 公开方法

        /// <summary>
        /// 验证产品授权和并返回授权状态。
        /// </summary>
        /// <remarks>
        /// 标准包含：产品校验，授权目标硬件校验，试用截止日期，是否检测到调试器的附加。
        /// </remarks>
        /// <param name="productCode">目标产品Id。</param>
        /// <param name="publishDateTime">目标产品的发布时间。</param>
        /// <returns>授权状态。</returns>
        public LicenseStatus Validate(string productCode, DateTime publishDateTime)
        {
            // Takes the debugger state at call time; ValidateAndGet lets callers pass it in.
            return ValidateAndGet(productCode, publishDateTime, Debugger.IsAttached);
        }

        /// <summary>
        /// 验证产品授权和并返回授权状态。
        /// </summary>
        /// <remarks>
        /// 标准包含：产品校验，授权目标硬件校验，试用截止日期，是否检测到调试器的附加。
        /// </remarks>
        /// <param name="productCode">目标产品Id。</param>
        /// <param name="publishDateTime">目标产品的发布时间。</param>
        /// <param name="isDebugAttached">是否检测到调试器的附加。</param>
        /// <returns>授权状态。</returns>
        public LicenseStatus ValidateAndGet(string productCode, DateTime publishDateTime, bool isDebugAttached)
        {
            // C# string inequality is ordinal, so a product code differing only in letter case is
            // rejected.
            if (productCode != ProductCode)
                return LicenseStatus.InvalidLicense;
            // The debugger check applies only to RunTime and Deployment; Full and Trial licenses
            // still evaluate with a debugger attached.
            if ((LicenseType == LicenseType.RunTime || LicenseType == LicenseType.Deployment) && isDebugAttached)
                return LicenseStatus.InvalidLicense;
            // Full and Deployment licenses are bound to the value of LicenseHelper.GetMachineCode;
            // Trial and RunTime licenses are not.
            if ((LicenseType == LicenseType.Full || LicenseType == LicenseType.Deployment) && MachineCode != LicenseHelper.GetMachineCode())
                return LicenseStatus.InvalidLicense;
            // A RunTime license is bound to the name of the running process's entry assembly
            // instead of a machine.
            if (LicenseType == LicenseType.RunTime && ApplicationName != Assembly.GetEntryAssembly().GetName().Name)
                return LicenseStatus.InvalidLicense;
            var licenseStatus = LicenseStatus.Unknown;
            // Any LicenseType outside these cases leaves the status Unknown.
            switch (LicenseType)
            {
                case LicenseType.Full:
                    // A Full license is measured against the publish date, not today. A license
                    // that expired before the current date still returns Full for a product
                    // published before its expiry. A product published after the expiry gets
                    // SubscriptionExpired.
                    if (ProductExpiredDateTime.Ticks < publishDateTime.Ticks) licenseStatus = LicenseStatus.SubscriptionExpired;
                    else licenseStatus = LicenseStatus.Full;
                    break;
                case LicenseType.Trial:
                    // A Trial is measured against the local current time, so it expires as soon as
                    // DateTime.Now passes the stored expiry.
                    if (ProductExpiredDateTime.Ticks < DateTime.Now.Ticks) licenseStatus = LicenseStatus.TrialExpired;
                    else licenseStatus = LicenseStatus.Trial;
                    break;
                case LicenseType.RunTime:
                case LicenseType.Deployment:
                    // RunTime and Deployment licenses have no expiry check here.
                    licenseStatus = LicenseStatus.RunTime;
                    break;
            }
            // Only an unexpired Trial becomes Temporary; an expired temp trial stays TrialExpired.
            // LicenseId must be non-null here, because Equals is called on it.
            if (LicenseId.Equals(TempLicenseId) && licenseStatus == LicenseStatus.Trial)
            {
                licenseStatus = LicenseStatus.Temporary;
            }
            return licenseStatus;
        }

        /// <summary>
        /// 根据XML节点初始化授权对象。
        /// </summary>
        /// <param name="xLicense"></param>
        public void Read(XElement xLicense)
        {
            // Fields are read by the same element names that Write uses, so both methods must
            // change together when a field is added.
            LicenseId = xLicense.Read("LicenseId");
            LicenseType = xLicense.ReadEnum<LicenseType>("LicenseType");
            ProductCode = xLicense.Read("ProductCode");
            MachineCode = xLicense.Read("MachineCode");
            ApplicationName = xLicense.Read("ApplicationName");
            // The expiry is stored as a double and converted with ToUmisDs, the counterpart of the
            // GetUmisSs call in Write.
            var doubleu = xLicense.ReadDouble("ProductExpiredDateTime");
            ProductExpiredDateTime = doubleu.ToUmisDs();
        }

        /// <summary>
        /// 将授权对象写入xml节点。
        /// </summary>
        /// <param name="xLicense"></param>
        public void Write(XElement xLicense)
        {
            xLicense.Write("LicenseId", LicenseId);
            xLicense.WriteEnum("LicenseType", LicenseType);
            xLicense.Write("ProductCode", ProductCode);
            xLicense.Write("MachineCode", MachineCode);
            xLicense.Write("ApplicationName", ApplicationName);
            // LicenseRecord.ToBase64 also puts this double into the record header, and
            // LicenseRecord.Validate compares the two within 0.00001. A conversion that does not
            // round-trip therefore makes the record invalid.
            xLicense.Write("ProductExpiredDateTime", ProductExpiredDateTime.GetUmisSs());
        }

        #endregion
    }
}
