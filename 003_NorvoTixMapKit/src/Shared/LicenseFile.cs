using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NorvoTix.MapKit.Shared
{
    /// <summary>
    /// Infomation of license file.
    /// </summary>
    internal class LicenseFile
    {
        #region Private fields

        private List<LicenseRecord> records;

        #endregion

        /// <summary>
        /// Initializes a new instance of the LicenseFile class.
        /// </summary>
        /// <param name="fileName">The license file name.</param>
        /// <param name="licenseKey">The license key.</param>
        public LicenseFile(string fileName, string licenseKey)
        {
            // The list is created before Load runs, because Load appends to it.
            this.records = new List<LicenseRecord>();
            // Parse the license file.
            Load(fileName, licenseKey);
        }

        /// <summary>
        /// Gets license records.
        /// </summary>
        public List<LicenseRecord> Records
        {
            get { return records; }
        }

        /// <summary>
        /// Gets the records with the specific product .
        /// </summary>
        /// <param name="currentProductCode">The product code.</param>
        /// <returns>The list of license record.</returns>
        public List<LicenseRecord> GetRecordsWithSpecificProduct(string currentProductCode)
        {
            if (string.IsNullOrEmpty(currentProductCode))
            {
                // A null or empty code matches nothing, so the result is an empty list and not
                // records that have no product code.
                return new List<LicenseRecord>();
            }

            return this.records.Where(r => r.LicenseNode?.ProductCode == currentProductCode).ToList();
        }
        /// <summary>
        /// Gets the trial days for the specific product code.
        /// </summary>
        /// <param name="targetProductCode">The target product code.</param>
        /// <returns>The number of the trial days.</returns>
        public int GetTrialDays(string targetProductCode)
        {
            // The largest remaining trial among all records is returned. DefaultIfEmpty keeps Max
            // from throwing when no records were loaded.
            return this.records.Select(r => r.GetTrialDays(targetProductCode)).DefaultIfEmpty(0).Max();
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
            LicenseStatus status = LicenseStatus.Unknown;
            List<LicenseRecord> currentLicenseRecords = this.GetRecordsWithSpecificProduct(targetProductCode);

            // The status starts at Trial, so a product with no matching records is reported as
            // Trial. Each matching record can only raise it, according to GetHighPriority.
            status = LicenseStatus.Trial;
            foreach (LicenseRecord record in currentLicenseRecords)
            {
                status = LicenseHelper.GetHighPriority(status, record.GetLicenseStatus(targetProductCode, publishDateTime, isDebugAttached));
            }

            return status;
        }

        /// <summary>
        /// Replace or save the license to a license file with the license key.
        /// </summary>
        /// <param name="fileName">The license file path.</param>
        /// <param name="licenseKey">The license key.</param>
        public void Save(string fileName, string licenseKey)
        {
            string directory = new FileInfo(fileName).Directory.FullName;

            // The whole file is rewritten from the records in memory. Records removed from the
            // list disappear from the file.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            else if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The file holds one encrypted record per line, and Load reads it back line by line.
            File.WriteAllLines(fileName, this.records.Select(r => r.Encrypt(licenseKey)));
        }

        /// <summary>
        /// Load the license from a license file with the license key.
        /// </summary>
        /// <param name="fileName">The license file path.</param>
        /// <param name="licenseKey">The license key.</param>
        public void Load(string fileName, string licenseKey)
        {
            // A missing file leaves the record list empty. GetLicenseStatus then reports Trial.
            if (!File.Exists(fileName))
            {
                // If not existed, then nothing to do.
                return;
            }

            string[] contents = File.ReadAllLines(fileName);
            foreach (string content in contents)
            {
                LicenseRecord record = new LicenseRecord();
                // Every line is added even when it does not decrypt properly. The status checks
                // exclude such lines later, not the loader.
                record.Decrypt(content, licenseKey);

                this.records.Add(record);
            }
        }
    }
}
