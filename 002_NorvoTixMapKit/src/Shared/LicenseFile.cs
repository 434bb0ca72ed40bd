/*
 * Holds the license records of one license file. The constructor reads the file line by line and
 * decodes each line into a LicenseRecord with the given key. The loaded list then answers product
 * lookups, trial-day queries and validation. Validate filters the records by product code and
 * folds each record's status into one result through LicenseHelper.LicenseStatusrLessOrEqual,
 * starting from Unknown. SaveLicenseFile writes the same list back as one encoded line per record,
 * using the key passed to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// 产品授权文件。
    /// </summary>
    internal class LicenseFile
    {
        #region 成员变量

        private List<LicenseRecord> licenseRecords;

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化 <see cref="LicenseFile"/> 的新实例。
        /// </summary>
        public LicenseFile(string licenseFile, string licenseKey)
        {
            // The list must exist before LoadLicenseFile runs, because loading appends to it; a
            // missing file leaves it empty.
            licenseRecords = new List<LicenseRecord>();
            LoadLicenseFile(licenseFile, licenseKey);
        }

        #endregion

        #region 公开属性

        /// <summary>
        /// 授权文件中授权信息记录。
        /// </summary>
        public List<LicenseRecord> Records
        {
            get
            {
                // Returns the live list, so callers that add or remove records change what
                // Validate and SaveLicenseFile see.
                return licenseRecords;
            }
        }
        #endregion

        #region 公开方法

        /// <summary>
        /// 获取指定产品的授权记录。
        /// </summary>
        /// <param name="productCode">产品代码。</param>
        /// <returns>授权记录集合。</returns>
        public List<LicenseRecord> GetRecords(string productCode)
        {
            var currentProductCode = productCode;

            // A null or empty code returns an empty list rather than matching records whose node
            // has no product code.
            if (string.IsNullOrEmpty(currentProductCode))
                return new List<LicenseRecord>();
            return licenseRecords.Where(r => r.LicenseNode?.ProductCode == currentProductCode).ToList();
        }

        /// <summary>
        /// 获取当前产品的剩余试用日期。
        /// </summary>
        /// <remarks>
        /// 与<see cref="LicenseRecord.GetLeftTrialDays(string)"/>不同的是，如果授权中有多条试用授权记录，则会返回最新的剩余试用时间。
        /// </remarks>
        /// <returns>剩余的试用日期，如果没有找到适合的授权要求则返回<c>0</c>。</returns>
        public int GetLeftTrialDays(string targetProductCode)
        {
            // Takes the largest per-record value. Records of other products or of non-trial types
            // give 0, and an empty file gives 0 through DefaultIfEmpty. When the only record is a
            // trial several days past its end, the result is negative.
            return licenseRecords.Select(r => r.GetLeftTrialDays(targetProductCode)).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// 验证产品授权信息。
        /// </summary>
        /// <param name="targetProductCode">目标产品Id。</param>
        /// <param name="publishDateTime">产品的发布日期。</param>
        /// <param name="isDebugAttached">是否附加了调试器。</param>
        /// <returns>产品的授权状态。</returns>
        public LicenseStatus Validate(string targetProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            var licenseStatus = LicenseStatus.Unknown;
            var records = GetRecords(targetProductCode);
            if (records.Count == 0)
            {
                // No matching record yields InvalidLicense combined with the Unknown start value.
                licenseStatus = LicenseHelper.LicenseStatusrLessOrEqual(licenseStatus, LicenseStatus.InvalidLicense);
            }
            else
            {
                // Each record's status is combined with the running one in list order, so every
                // matching record takes part, not only the first.
                records.ForEach(record => licenseStatus = LicenseHelper.LicenseStatusrLessOrEqual(licenseStatus, record.Validate(targetProductCode, publishDateTime, isDebugAttached)));
            }

            return licenseStatus;
        }

        /// <summary>
        /// 保存到授权文件。
        /// </summary>
        /// <param name="licenseFile">文件名。</param>
        /// <param name="licenseKey">秘钥</param>
        public void SaveLicenseFile(string licenseFile, string licenseKey)
        {
            var directory = new FileInfo(licenseFile).Directory.FullName;
            // An existing file is deleted and then rewritten. The directory is created only when
            // neither the file nor its directory exists.
            if (File.Exists(licenseFile))
                File.Delete(licenseFile);
            else if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            // Each record becomes one line, matching the line-per-record reading in
            // LoadLicenseFile.
            File.WriteAllLines(licenseFile, licenseRecords.Select(r => r.ToBase64(licenseKey)));
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 加载授权文件。
        /// </summary>
        /// <param name="licenseFile">文件名。</param>
        public void LoadLicenseFile(string licenseFile, string licenseKey)
        {
            // A missing file is not an error: the object keeps no records, and Validate then
            // reports InvalidLicense for any product.
            if (!File.Exists(licenseFile)) return;
            var allLines = File.ReadAllLines(licenseFile);
            foreach (var line in allLines)
            {
                var licenseRecord = new LicenseRecord();
                // The record is added even when FromBase64 returns early on a line with the wrong
                // field count or an unparsable expiry or type.
                licenseRecord.FromBase64(line, licenseKey);
                licenseRecords.Add(licenseRecord);
            }
        }

        #endregion
    }

}
