/*
 * Works out the library's license status by gathering license records from .lic files and from an
 * attribute on the entry assembly, decrypting them with an AES key and IV taken from an embedded
 * resource, and keeping the highest-ranked status found. ValidateLicenseStatus drives the flow: it
 * reads the key, product code and publish date from the library assembly, loads license files from
 * the application folder and a per-user folder, may write a temporary trial license when a
 * debugger is attached, then merges results for the product code and its related code. The static
 * TrialTimeRemainingByDays is set during validation and read by the message builders, so messages
 * reflect the last validation. A separate pair of methods packs and unpacks a LicenseResult as
 * encrypted, time-stamped text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.WinForms;

namespace NorvoTix.MapKit.Shared
{
    internal static class LicenseHelper
    {
        /// <summary>
        /// Mode and block size are shared by EncryptToBytes and DecryptToBytes, so changing them
        /// here changes both directions together and keeps them matched.
        /// </summary>
        private static readonly CipherMode AesCipherMode = CipherMode.CBC;
        private static readonly int AesCipherBlockSize = 128;
        /// <summary>
        /// Lifetime of a generated temporary license; SetTemporaryLicense also copies this value
        /// into TrialTimeRemainingByDays.
        /// </summary>
        private static readonly int DefaultTrialExpireDays = 7;
        /// <summary>
        /// Written into the per-user store folder, which GetLicenseFiles also scans, so a generated
        /// temporary license is picked up by later validations.
        /// </summary>
        private static readonly string TemporaryLicenseFilename = "temporary.lic";
        /// <summary>
        /// The assembly that contains MapControl, not the entry assembly; its embedded resource,
        /// default alias and publish attribute feed validation.
        /// </summary>
        private static readonly Assembly CurrentAssembly = typeof(MapControl).Assembly;
        
        /// <summary>
        /// ValidateLicenseStatus resets this to zero after its early checks, and
        /// CheckProductCodeLicenseStatus raises it to the largest remaining time among Trial or
        /// Temporary records. The two early InvalidLicense returns happen before the reset, so they
        /// leave the previous value in place.
        /// </summary>
        public static int TrialTimeRemainingByDays = 0;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLicenseKey()
        {
            return GetLicenseKey("NorvoTix.MapKit.WinForms.Resources.MapControl.icon.bmp");

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseResult CompleteCheckingLicenseStatus()
        {
            LicenseResult checkResult = null;
            LicenseStatus status = LicenseStatus.Unknown;
            status = LicenseHelper.ValidateLicenseStatus();
            // Every listed status is wrapped without an exception; only Unknown or a value outside
            // the listed cases gets an InvalidLicenseException attached. IsHandled is false in
            // both branches.
            switch (status)
            {
                case LicenseStatus.InvalidLicense:
                case LicenseStatus.TrialExpired:
                case LicenseStatus.SubscriptionExpired:
                case LicenseStatus.Temporary:
                case LicenseStatus.Trial:
                case LicenseStatus.Full:
                case LicenseStatus.RunTime:
                    checkResult = new LicenseResult(false, status, null);
                    break;
                default:
                    checkResult = new LicenseResult(false, status, new InvalidLicenseException("Unkown Exception.", status));
                    break;
            }
            return checkResult;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDisplayMessage(LicenseStatus status)
        {
            string message = string.Empty;
            switch (status)
            {
                case LicenseStatus.InvalidLicense:
                    // The same status yields development or runtime wording depending on whether a
                    // debugger is attached when the message is built.
                    message = Debugger.IsAttached ? "Development license not found or invalid" : "Runtime license not found or invalid";
                    break;
                case LicenseStatus.TrialExpired:
                    message = "NorvoTix MapKit WinForms trial license has expired";
                    break;
                case LicenseStatus.SubscriptionExpired:
                    message = "NorvoTix MapKit WinForms subscription has expired";
                    break;
                case LicenseStatus.Temporary:
                    // The day count comes from the last validation; before any validation the
                    // static field is still zero.
                    message = string.Format("NorvoTix MapKit WinForms temporary version (expire in {0} days)", TrialTimeRemainingByDays);
                    break;
                case LicenseStatus.Trial:
                    message = string.Format("NorvoTix MapKit WinForms trail version (expire in {0} days)", TrialTimeRemainingByDays);
                    break;
                // Full and RunTime leave the string empty, so an empty message means there is
                // nothing to show.
                case LicenseStatus.Full:
                case LicenseStatus.RunTime:
                    break;
                case LicenseStatus.Unknown:
                default:
                    message = "Unknown license status.";
                    break;
            }
            return message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTitleMessage(LicenseStatus status)
        {
            string message = string.Empty;
            switch (status)
            {
                case LicenseStatus.InvalidLicense:
                    message = "Invalid License";
                    break;
                case LicenseStatus.TrialExpired:
                    message = "NorvoTix License Expired";
                    break;
                case LicenseStatus.SubscriptionExpired:
                    message = "NorvoTix Subscription Expired";
                    break;
                // Statuses that still allow use get an empty title.
                case LicenseStatus.Temporary:
                case LicenseStatus.Trial:
                case LicenseStatus.Full:
                case LicenseStatus.RunTime:
                    break;
                case LicenseStatus.Unknown:
                default:
                    message = "Unknown";
                    break;
            }
            return message;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDevelopmentBannerMessage(LicenseStatus status)
        {
            string message = string.Empty;
            switch (status)
            {
                case LicenseStatus.InvalidLicense:
                    // As in GetDisplayMessage, Debugger.IsAttached picks the wording, here with
                    // guidance on how to obtain a license.
                    message = Debugger.IsAttached ? "Development license not found or invalid. Please use license manager to start trial or activate a purchased license with your NorvoTix account." : "Runtime license not found or invalid, please contact the app publisher to generate one runtime license for it and try again.";
                    break;
                case LicenseStatus.TrialExpired:
                    message = "NorvoTix MapKit WinForms trail license has expired. If you want to extend the trail period, please contact sales@norvotix.example.";
                    break;
                case LicenseStatus.SubscriptionExpired:
                    message = "NorvoTix MapKit WinForms subscription has expired. This build is newer than your current subscription. Please renew your license plan, or contact sales@norvotix.example.";
                    break;
                case LicenseStatus.Temporary:
                    message = string.Format("NorvoTix MapKit Winforms temporary version (expire in {0} days). To remove this message, please purchase a license.", TrialTimeRemainingByDays);
                    break;
                case LicenseStatus.Trial:
                    message = string.Format("NorvoTix MapKit WinForms trail version (expire in {0} days). To remove this message, please purchase a license.", TrialTimeRemainingByDays);
                    break;
                case LicenseStatus.Full:
                case LicenseStatus.RunTime:
                    break;
                case LicenseStatus.Unknown:
                default:
                    message = "Unknown license status.";
                    break;
            }
            return message;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDeviceId()
        {
            // The machine name serves as the device identifier, so renaming the machine changes
            // the value.
            return Environment.MachineName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRelatedLicenseProductCode(Assembly assembly)
        {
            string productCode = GetProductCode(assembly);
            // A missing or empty default alias gives an empty related code, which
            // CheckProductCodeLicenseStatus then skips.
            if (string.IsNullOrEmpty(productCode)) { return string.Empty; }
            string relatedProductCode = string.Empty;
            // Maps a product code to a second code whose licenses also count; any other code gives
            // an empty string.
            switch (productCode)
            {
                case "43ce609351a64c7b8f161bd7":
                    relatedProductCode = "43ce609351a64c7b8f161bd4";
                    break;
                case "43ce609351a64c7b8f161bd9":
                    relatedProductCode = "43ce609351a64c7b8f161be1";
                    break;
            }
            return relatedProductCode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime? GetDebugPublishDateTime(Assembly assembly, string licenseKey)
        {
            // The publish date is stored encrypted in PublishInfoAttribute and decrypted with the
            // license key. It is parsed with invariant culture as an OLE Automation date number,
            // whose fractional part is the time of day, so a value ending in .5 means noon.
            PublishInfoAttribute publishInfoAttr = assembly.GetCustomAttributes(typeof(PublishInfoAttribute), false).FirstOrDefault() as PublishInfoAttribute;
            var publishInfo = publishInfoAttr?.Info;
            double dateValue = -1;
            if (double.TryParse(DecryptToString(publishInfo, licenseKey), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out dateValue))
            {
                return DateTime.FromOADate(dateValue);
            }
            // A missing attribute or unparsable text yields null, which ValidateLicenseStatus
            // reports as InvalidLicense.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetProductCode(Assembly assembly)
        {
            var defaultAliasAttr = assembly.GetCustomAttributes(typeof(AssemblyDefaultAliasAttribute), false).FirstOrDefault() as AssemblyDefaultAliasAttribute;
            return defaultAliasAttr?.DefaultAlias;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseRecord GetPublishLicense(string licenseKey)
        {
            // The runtime license is read from the entry assembly, not from this library. If there
            // is no entry assembly, no attribute or no content, the record is left as its default
            // constructor built it.
            RuntimeLicenseKeyAttribute runTimeLicenseKeyAttr = Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(RuntimeLicenseKeyAttribute), false).FirstOrDefault() as RuntimeLicenseKeyAttribute;
            var runTimeLicenseKey = runTimeLicenseKeyAttr?.Content;
            var licenseRecord = new LicenseRecord();
            if (!string.IsNullOrEmpty(runTimeLicenseKey))
            {
                licenseRecord.LoadFromMessage(runTimeLicenseKey, licenseKey);
            }
            return licenseRecord;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseStatus MergeStatus(this LicenseStatus leftStatus, LicenseStatus rightStatus)
        {
            // Relies on the numeric order of LicenseStatus: the larger underlying value wins, so
            // the declaration order of the enum decides which status dominates every merge. The
            // merge gives the same result in either argument order.
            return leftStatus >= rightStatus ? leftStatus : rightStatus;
        }

        #region Syncronous Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLicenseKey(string licenseResoureceString)
        {
            // The resource name must match exactly. A missing resource makes
            // GetManifestResourceStream return null, and the StreamReader constructor then throws.
            using (var resourceStream = CurrentAssembly.GetManifestResourceStream(licenseResoureceString))
            using (var reader = new StreamReader(resourceStream))
            {
                // The text is split on '-', and the third-last and second-last pieces are
                // transformed and joined as "key|iv", the package the crypto helpers split again.
                // For pieces A-B-C-D this uses B and C; fewer than three pieces throws.
                var base64Strings = reader.ReadToEnd().Split(new char[] { '-' });
                return string.Format("{0}|{1}",
                                        TransformString(base64Strings[base64Strings.Length - 3]),
                                        TransformString(base64Strings[base64Strings.Length - 2])
                                     );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseStatus ValidateLicenseStatus()
        {
            // Whether a debugger is attached decides development versus runtime behaviour
            // throughout validation.
            return ValidateLicenseStatus(Debugger.IsAttached);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseStatus ValidateLicenseStatus(bool isDebugAttached)
        {
            // The key is read first because the publish date is decrypted with it.
            var licenseKey = GetLicenseKey();
            var productCode = GetProductCode(CurrentAssembly);
            var publishDateTime = GetDebugPublishDateTime(CurrentAssembly, licenseKey);
           
            // A missing product code or an undecryptable date ends as InvalidLicense before any
            // file is read.
            if (string.IsNullOrEmpty(productCode)) { return LicenseStatus.InvalidLicense; }
            if (!publishDateTime.HasValue) { return LicenseStatus.InvalidLicense; }
            
            /// reset remaining days
            TrialTimeRemainingByDays = 0;

            // Every file path is parsed with the same key into a LicenseFile.
            var licenseFilesPath = GetLicenseFiles();
            var licenseFiles = licenseFilesPath.Select(f => new LicenseFile(f, licenseKey)).ToList();

            var relatedProductCode = GetRelatedLicenseProductCode(CurrentAssembly);
            

            var runTimeLicense = GetPublishLicense(licenseKey);
            
            // With a debugger attached, a temporary license is written and Temporary is returned
            // immediately, skipping the merge below. This happens when the runtime record is of
            // RunTime type or belongs to neither product code, and no license file holds a
            // non-runtime license for either code.
            if (isDebugAttached && HasActiveRunTimeLicense(runTimeLicense, licenseFiles, productCode, relatedProductCode))
            {
                SetTemporaryLicense(productCode, licenseKey);
                return LicenseStatus.Temporary;
            }

            var status = LicenseStatus.Unknown;

            // Status starts as Unknown and is merged for the product code and then the related
            // code, so the highest-ranked status across both wins; an empty related code leaves
            // the first result unchanged.
            status = CheckProductCodeLicenseStatus(isDebugAttached, publishDateTime.Value, productCode, licenseFiles, runTimeLicense, status);
            status = CheckProductCodeLicenseStatus(isDebugAttached, publishDateTime.Value, relatedProductCode, licenseFiles, runTimeLicense, status);
            return status;

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ConvertLicenseResultToBytes(LicenseResult licenseResult, string licenseKey)
        {
            if (licenseResult == null) { return null; }
            var exceptionMessage = licenseResult.Exception != null ? licenseResult.Exception.Message : "";
            // The fields are exception message, status name, IsHandled and the current time as an
            // invariant OA date. ParseBytesToLicenseResult reads them back by position, so the
            // exception message is expected to contain no '|'.
            var message = string.Format("{0}|{1}|{2}|{3}",
                                            exceptionMessage,
                                            licenseResult.Status.ToString(),
                                            licenseResult.IsHandled,
                                            DateTime.Now.ToOADate().ToString(CultureInfo.InvariantCulture));

            return EncryptToBytes(message, licenseKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tuple<LicenseResult, DateTime> ParseBytesToLicenseResult(byte[] encrypted, string licenseKey)
        {
            // Null bytes give null rather than a tuple.
            if (encrypted == null) { return null; }
            var decryptedString = DecryptToString(encrypted, licenseKey);
            var unpackedInfo = decryptedString.Split(new char[] { '|' });

            // Enum.Parse and bool.Parse throw if a field is malformed.
            var status = (LicenseStatus)Enum.Parse(typeof(LicenseStatus), unpackedInfo[1]);
            var exception = string.IsNullOrEmpty(unpackedInfo[0]) ? null : new InvalidLicenseException(unpackedInfo[0], status);
            var isHandled = bool.Parse(unpackedInfo[2]);

            var packedDateTime = DateTime.FromOADate(double.Parse(unpackedInfo[3], CultureInfo.InvariantCulture));
            // Data packed more than 5000 ms before parsing is replaced by an InvalidLicense
            // result, whatever it contained. For example, data packed six seconds earlier is
            // rejected. A timestamp later than now gives a negative difference and is accepted.
            // The tuple's second item is always the parse time.
            if (DateTime.Now.Subtract(packedDateTime).TotalMilliseconds > 5000)
            {
                return new Tuple<LicenseResult, DateTime>(new LicenseResult(false, LicenseStatus.InvalidLicense, new InvalidLicenseException("Status data is invalid.", LicenseStatus.InvalidLicense)), DateTime.Now);
            }
            else
            {
                return new Tuple<LicenseResult, DateTime>(new LicenseResult(isHandled, status, exception), DateTime.Now);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string TransformString(string licenseKey, string base64KeyPackage)
        {
            // Expects exactly "hexkey|iv": the first part is parsed as hex key bytes and the
            // second part's UTF-8 bytes become the IV; any other part count returns an empty
            // string. Despite its name, this overload encrypts licenseKey and returns the result
            // as base64.
            var splitedKeys = base64KeyPackage.Split(new char[] { '|' });
            if (splitedKeys.Length != 2) { return string.Empty; }

            var keyInBytes = HexStringToByteArray(splitedKeys[0]);
            var ivInBytes = Encoding.UTF8.GetBytes(splitedKeys[1]);
            return EncryptToBase64String(licenseKey, keyInBytes, ivInBytes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DecryptToString(string base64EncryptedString, string base64KeyPackage)
        {
            // Uses the same package rules as above, but decrypts base64 ciphertext instead.
            var splitedKeys = base64KeyPackage.Split(new char[] { '|' });
            if (splitedKeys.Length != 2) { return string.Empty; }

            var keyInBytes = HexStringToByteArray(splitedKeys[0]);
            var ivInBytes = Encoding.UTF8.GetBytes(splitedKeys[1]);
            return DecryptToString(base64EncryptedString, keyInBytes, ivInBytes);
        }
        #endregion

        #region Private Methods


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasActiveRunTimeLicense(LicenseRecord runtimeLicenseRecord, List<LicenseFile> licenseFileList, string productCode, string relatedProductCode)
        {
            return (runtimeLicenseRecord.LicenseNode.LicenseType == LicenseType.RunTime ||
                    (runtimeLicenseRecord.LicenseNode.ProductCode != productCode && runtimeLicenseRecord.LicenseNode.ProductCode != relatedProductCode)) &&
                        !licenseFileList.Any(f =>
                        f.GetLicenses(productCode).Any(l => l.LicenseNode.LicenseType != LicenseType.RunTime) ||
                        f.GetLicenses(relatedProductCode).Any(l => l.LicenseNode.LicenseType != LicenseType.RunTime));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseStatus CheckProductCodeLicenseStatus(bool isDebugAttached, DateTime publishDateTime, string productCode, IEnumerable<LicenseFile> licenseFiles, LicenseRecord runtimeLicenseRecord, LicenseStatus inputStatus)
        {
            // An empty code, such as a missing related product, returns the input status
            // unchanged.
            if (string.IsNullOrEmpty(productCode)) { return inputStatus; }

            var result = inputStatus;
            var tempLicenseStatus = LicenseStatus.Unknown;
            // Each license file is validated for this code. Trial or Temporary results can raise
            // the remaining days, and each result is merged into the running status.
            licenseFiles.ForEach(l =>
            {
                tempLicenseStatus = l.ValidatePublishStatus(productCode, publishDateTime, isDebugAttached);
                if (tempLicenseStatus == LicenseStatus.Trial || tempLicenseStatus == LicenseStatus.Temporary) { TrialTimeRemainingByDays = Math.Max(TrialTimeRemainingByDays, l.GetRemainingTime(productCode)); }
                result = result.MergeStatus(tempLicenseStatus);
            });
            // The runtime record is checked after the files in the same way, counting as one more
            // source in the merge.
            tempLicenseStatus = runtimeLicenseRecord.ValidateLicenseStatus(productCode, publishDateTime, isDebugAttached);
            if (tempLicenseStatus == LicenseStatus.Trial || tempLicenseStatus == LicenseStatus.Temporary) { TrialTimeRemainingByDays = Math.Max(TrialTimeRemainingByDays, runtimeLicenseRecord.GetRemainingTime(productCode)); }

            result = result.MergeStatus(tempLicenseStatus);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetUserLicenseStoreFolderPath()
        {
            // Per-user store folder under LocalApplicationData; SetTemporaryLicense writes here
            // and GetLicenseFiles reads here.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorvoTix");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TransformString(string base64String)
        {
            // Each decoded byte b becomes ((b - 1) XOR 0xFF) masked to 8 bits, then the bytes are
            // re-encoded as base64. For example, 0x05 becomes 0x04 and then 0xFB. For 0x00 the
            // subtraction gives -1, and the mask brings the result back to 0x00.
            return Convert.ToBase64String(Convert.FromBase64String(base64String)
                                                 .Select(b => (byte)(((b - 1) ^ 0xff) & 0xff))
                                                 .ToArray());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetTemporaryLicense(string productCode, string licenseKey)
        {
            var folderPath = GetUserLicenseStoreFolderPath();
            // Creates the store folder on first use so the file write below can succeed.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var temppath = Path.Combine(folderPath, TemporaryLicenseFilename);
            var licenseRecord = new LicenseRecord();
            // The temporary record is a Trial license for this product code, valid for all
            // applications and machines, expiring DefaultTrialExpireDays from now.
            licenseRecord.LicenseNode.LicenseId = LicenseNode.TemporaryLicenseId;
            licenseRecord.LicenseNode.UserId = "genericuser@norvotix.example";
            licenseRecord.LicenseNode.ProductExpiredDateTime = DateTime.Now.AddDays(DefaultTrialExpireDays);
            licenseRecord.LicenseNode.ProductCode = productCode;
            licenseRecord.LicenseNode.LicenseType = LicenseType.Trial;
            licenseRecord.LicenseNode.ApplicationName = "ALL";
            licenseRecord.LicenseNode.MachineCode = "ALL";
            // AppendAllLines adds one line per call, so each qualifying debug run adds another
            // record to the same file rather than replacing it.
            File.AppendAllLines(temppath, new[] { licenseRecord.SaveToMessage(licenseKey) });
            // Set directly because ValidateLicenseStatus returns Temporary without reaching
            // CheckProductCodeLicenseStatus.
            TrialTimeRemainingByDays = DefaultTrialExpireDays;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] GetLicenseFiles()
        {
            // Searches the application base directory recursively, so any .lic file in a subfolder
            // also counts.
            var licensePaths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.lic", SearchOption.AllDirectories);
            var licenseIsoFolderPath = GetUserLicenseStoreFolderPath();
            // The per-user folder is added only when it exists, and its files follow the
            // application's files.
            if (Directory.Exists(licenseIsoFolderPath))
            {
                licensePaths = licensePaths.Concat(Directory.GetFiles(licenseIsoFolderPath, "*.lic", SearchOption.AllDirectories)).ToArray();
            }
            return licensePaths;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] EncryptToBytes(byte[] data, byte[] key, byte[] initialVector)
        {
            using (var aesAlg = Aes.Create())
            {
                // Block size is set before the IV, and the IV must match it: 16 bytes for 128-bit
                // blocks.
                aesAlg.BlockSize = AesCipherBlockSize;
                aesAlg.Mode = AesCipherMode;
                aesAlg.Key = key;
                aesAlg.IV = initialVector;
                using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    return ReadAllIntoCryptoTransform(data, encryptor);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] DecryptToBytes(byte[] data, byte[] key, byte[] initialVector)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.BlockSize = AesCipherBlockSize;
                aesAlg.Mode = AesCipherMode;
                aesAlg.Key = key;
                aesAlg.IV = initialVector;
                // Despite its variable name, this holds a decryptor.
                using (var encryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    return ReadAllIntoCryptoTransform(data, encryptor);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] EncryptToBytes(string plainText, string keyPackage)
        {
            var splitedKeys = keyPackage.Split(new char[] { '|' });
            // A malformed package gives null, which ConvertLicenseResultToBytes passes back to its
            // caller.
            if (splitedKeys.Length != 2) { return null; }

            var keyInBytes = HexStringToByteArray(splitedKeys[0]);
            var ivInBytes = Encoding.UTF8.GetBytes(splitedKeys[1]);
            return EncryptToBytes(Encoding.UTF8.GetBytes(plainText), keyInBytes, ivInBytes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DecryptToString(byte[] data, string base64KeyPackage)
        {
            var splitedKeys = base64KeyPackage.Split(new char[] { '|' });
            if (splitedKeys.Length != 2) { return string.Empty; }

            var keyInBytes = HexStringToByteArray(splitedKeys[0]);
            var ivInBytes = Encoding.UTF8.GetBytes(splitedKeys[1]);
            var bytes = DecryptToBytes(data, keyInBytes, ivInBytes);
            return Encoding.UTF8.GetString(bytes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string EncryptToBase64String(string plainText, byte[] key, byte[] initialVector)
        {
            return Convert.ToBase64String(EncryptToBytes(Encoding.UTF8.GetBytes(plainText), key, initialVector));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DecryptToString(string base64EncryptedString, byte[] key, byte[] initialVector)
        {
            var decrypted = DecryptToBytes(Convert.FromBase64String(base64EncryptedString), key, initialVector);
            return Encoding.UTF8.GetString(decrypted);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ReadAllIntoCryptoTransform(byte[] data, ICryptoTransform encryptor)
        {
            using (var memStream = new MemoryStream())
            {
                // Disposing the CryptoStream at the end of the inner using writes the final padded
                // block into memStream. That is why ToArray is called only after the inner block
                // closes.
                using (var cryptStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                using (var structedMemoryStream = new MemoryStream(data))
                {
                    structedMemoryStream.CopyTo(cryptStream);
                }
                return memStream.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] HexStringToByteArray(string hex)
        {
            // Parses two hex digits at each even index, so "0aff" gives 0x0A, 0xFF. An odd-length
            // string makes the last Substring run past the end and throw.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => byte.Parse(hex.Substring(x, 2), System.Globalization.NumberStyles.AllowHexSpecifier)).ToArray();
        }
        #endregion
    }
}
