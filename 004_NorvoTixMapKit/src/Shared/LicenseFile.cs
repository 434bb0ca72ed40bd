/*
 * Holds the license records read from one file, one base64 line per record, and answers license
 * queries over them. The constructor fills the list from the file, Save writes the same list back
 * with the given key, and the query methods filter it by product code and fold the per-record
 * results into one answer. LoadFromFile appends rather than replaces, so a second call on one
 * instance duplicates the records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// ReSharper disable CheckNamespace

namespace NorvoTix.MapKit.Shared
// ReSharper restore CheckNamespace
{
    #region LicenseFile

    internal class LicenseFile
    {
        #region Fields

        private readonly List<LicenseRecord> m_Records;

        #endregion

        #region Constructor

        public LicenseFile(string fileName, string licenseKey)
        {
            m_Records = new List<LicenseRecord>();

            LoadFromFile(fileName, licenseKey);
        }

        #endregion

        #region Properties

        public List<LicenseRecord> Records
        {
            get { return m_Records; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Records whose LicenseNode is null never match, and a null or empty code matches nothing.
        /// </summary>
        public List<LicenseRecord> GetRecords(string currentProductCode)
        {
            if (string.IsNullOrEmpty(currentProductCode))
            {
                return new List<LicenseRecord>();
            }

            return m_Records.Where(r => r.LicenseNode?.ProductCode == currentProductCode).ToList();
        }

        /// <summary>
        /// Takes the largest trial-day count over all records; records that are not trials of this
        /// product give 0. With no records, Max over an empty sequence throws
        /// InvalidOperationException.
        /// </summary>
        public int GetDays(string targetProductCode)
        {
            return m_Records.Select(record => record.GetDays(targetProductCode)).Max();
        }

        public LicenseStatus IsValidLicense(string targetProductCode, DateTime publishDateTime, bool isDebugAttached)
        {
            var licenseStatus = LicenseStatus.Unknown;

            List<LicenseRecord> records = GetRecords(targetProductCode);
            // With no matching record, InvalidLicense is folded into the Unknown start value;
            // otherwise each record's status is folded in, in list order.
            if (records.Count == 0)
            {
                licenseStatus = LicenseHelper.CombineLicenseStatus(licenseStatus, LicenseStatus.InvalidLicense);
            }
            else
            {
                records.ForEach(record =>
                    licenseStatus = LicenseHelper.CombineLicenseStatus(licenseStatus,
                    record.IsValidLicense(targetProductCode, publishDateTime, isDebugAttached)));
            }

            return licenseStatus;
        }

        public void Save(string fileName, string licenseKey)
        {
            string directory = new FileInfo(fileName).Directory.FullName;
            // An existing file is deleted and rewritten whole; only when it is absent is its
            // folder created if needed.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            else if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllLines(fileName, m_Records.Select(r => r.SerializeToString(licenseKey)));
        }

        public void LoadFromFile(string fileName, string licenseKey)
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            string[] lines = File.ReadAllLines(fileName);
            // Each line adds a record even if its parsing stopped early, leaving a record with
            // default or partly set fields.
            foreach (string line in lines)
            {
                var record = new LicenseRecord();
                record.DeserializeFromString(line, licenseKey);

                m_Records.Add(record);
            }
        }

        #endregion
    }

    #endregion
}
