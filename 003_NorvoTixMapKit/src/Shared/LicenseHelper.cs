/*
 * Works out the library's license status and holds the AES helpers the license records use. A
 * "key|iv" string is built from an embedded resource of the assembly that defines Layer. That
 * string decrypts the assembly's PublishInfoAttribute into a publish time and is passed to every
 * .lic file found under the working directory. GetHighPriority folds the per-file statuses into
 * one result, which GetLicenseResult wraps and GetWaterMark turns into overlay text. A result can
 * also be sealed into an encrypted, timestamped byte array that is rejected once it is over 5000
 * ms old. The public TrialDays field is shared state that the status checks and the
 * temporary-license writer overwrite.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Shared
{
	internal static class LicenseHelper
	{
		/// <summary>
		/// Every Aes instance here is set up from these two fields, so encryption and decryption
		/// always agree on CBC mode with 128-bit blocks.
		/// </summary>
		private static readonly CipherMode cipherMode = CipherMode.CBC;
		private static readonly int blockSize = 128;
		private static readonly int tempTrialDays = 7;
		private static readonly string tempTrialLicenseFileName = "temporary.lic";
		/// <summary>
		/// This assembly supplies the embedded key resource, the product code and the publish-info
		/// attribute.
		/// </summary>
		private static readonly Assembly checkAssembly = typeof(Layer).Assembly;
		/// <summary>
		/// Mutable static state: GetLicenseStatus sets it to 100, the internal status fold raises
		/// it to the largest trial length seen, and AppendTempTrialNode resets it to tempTrialDays.
		/// </summary>
		public static int TrialDays;

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetLicenseKey()
		{
			return GetLicenseKey("NorvoTix.MapKit.iOS.Resources.Images.no-image.png");
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static LicenseResult GetLicenseResult()
		{
			// A missing embedded resource gives an empty key and so InvalidLicense; a malformed
			// one throws, because GetLicenseKey does not guard the array length.
			var licenseStatus = GetLicenseStatus();
			// The result always has IsHandled false and no exception, so only the status carries
			// information.
			var result = GetLicenseResultFromStatus(licenseStatus);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetWaterMark(LicenseStatus status)

		{
			// Full gives an empty watermark. SubscriptionExpired gets its own text, and every
			// other status, including InvalidLicense and Unknown, falls to the trial text.
			switch (status)
			{
				case LicenseStatus.SubscriptionExpired:
					return "NorvoTix Subscription expired";
				case LicenseStatus.Full:
					return string.Empty;
				default:
					return "NorvoTix Trial Version";
			}
		}

		private static LicenseResult GetLicenseResultFromStatus(LicenseStatus licenseStatus)
		{
			return new LicenseResult(false, licenseStatus, null);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetLocalMachineCode()
		{
			// The machine name itself serves as the machine code, so renaming the host changes the
			// code.
			return Environment.MachineName;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetRelatedProductCode(Assembly assembly)
		{
			var productCode = GetProductCode(assembly);
			// A missing AssemblyDefaultAliasAttribute yields null here, which maps to an empty
			// string.
			if (string.IsNullOrEmpty(productCode))
			{
				return string.Empty;
			}

			var result = string.Empty;
			// Only these two product codes have a partner code; any other code leaves the result
			// empty.
			switch (productCode)
			{
				case "43ce609351a64c7b8f161bd7":
					{
						result = "43ce609351a64c7b8f161bd4";
						break;
					}
				case "43ce609351a64c7b8f161bd9":
					{
						result = "43ce609351a64c7b8f161be1";
						break;
					}
			}
			return result;
		}
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static DateTime? GetProductPublishTime(Assembly assembly, string licenseKey)
		{
			// Only the first PublishInfoAttribute is used; if none exists, content is null.
			var customAttributes = assembly.GetCustomAttributes(typeof(PublishInfoAttribute), false);
			var attribute = customAttributes?.FirstOrDefault() as PublishInfoAttribute;
			var content = attribute?.Info;

			double d = -1;
			// With a key that does not split into two parts, DecryptText returns an empty string,
			// TryParse fails and the method returns null. Otherwise the plaintext must be an
			// invariant-culture number, read as an OLE Automation date, where the fraction is the
			// time of day (for example .5 is noon).
			if (double.TryParse(DecryptText(content, licenseKey), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out d))
			{
				return DateTime.FromOADate(d);
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetProductCode(Assembly assembly)
		{
			var customAttributes = assembly.GetCustomAttributes(typeof(AssemblyDefaultAliasAttribute), false);
			var attribute = customAttributes?.FirstOrDefault() as AssemblyDefaultAliasAttribute;
			var productCode = attribute?.DefaultAlias;
			return productCode;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static LicenseRecord GetLicenseFromAttribute(string licenseKey)
		{
			// GetEntryAssembly can be null, for example under some hosts. That leaves content
			// null, and an empty, undecrypted LicenseRecord is returned.
			var customAttributes = Assembly.GetEntryAssembly()?.GetCustomAttributes(typeof(RuntimeLicenseKeyAttribute), false);
			var attribute = customAttributes?.FirstOrDefault() as RuntimeLicenseKeyAttribute;
			var content = attribute?.Content;

			var result = new LicenseRecord();
			if (!string.IsNullOrEmpty(content))
			{
				result.Decrypt(content, licenseKey);
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static LicenseStatus GetHighPriority(this LicenseStatus source, LicenseStatus target)
		{
			// Priority is the enum's numeric order: the larger underlying value wins, and on a tie
			// source is returned.
			if (source < target)
			{
				return target;
			}

			return source;
		}
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string GetLicenseKey(string imageName)
		{
			using (var stream = checkAssembly.GetManifestResourceStream(imageName))
			{
				// Without the resource there is no key; an empty key splits into no "hexKey|iv"
				// pair, which every caller treats as no key.
				if (stream == null)
				{
					return string.Empty;
				}

				using (var streamReader = new StreamReader(stream))
				{
					// The key material is the third-from-last and second-from-last '-'-separated
					// segments of the resource text. Each one goes through DecryptLicenseKey, and
					// the two are joined as "key|iv", the form the Encrypt and Decrypt helpers
					// split on.
					var array = streamReader.ReadToEnd().Split('-');
					return $"{DecryptLicenseKey(array[array.Length - 3])}|{DecryptLicenseKey(array[array.Length - 2])}";
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static LicenseStatus GetLicenseStatus()
		{
			var isDebugAttached = Debugger.IsAttached;
			return GetLicenseStatus(isDebugAttached);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static LicenseStatus GetLicenseStatus(bool isDebugAttached)
		{
			var licenseKey = GetLicenseKey();
			var result = LicenseStatus.InvalidLicense;
			var currentProductCode = GetProductCode(checkAssembly);
			// The publish time is read before the product-code check, so a bad key affects this
			// even when the code is missing.
			var publishDateTime = GetProductPublishTime(checkAssembly, licenseKey);

			if (string.IsNullOrEmpty(currentProductCode))
			{
				return LicenseStatus.InvalidLicense;
			}

			if (!publishDateTime.HasValue)
			{
				return LicenseStatus.InvalidLicense;
			}

			// Reset on every call, before any license file is read.
			TrialDays = 100;
			// The search is relative to the current working directory and recurses into every
			// subfolder. Each match is parsed with the same key.
			var licenseFiles = Directory.GetFiles("./", "*.lic", SearchOption.AllDirectories)
				.Select(f => new LicenseFile(f, licenseKey)).ToList();
			if (licenseFiles.Count == 0)
			{
				return LicenseStatus.InvalidLicense;
			}

			result = LicenseStatus.InvalidLicense;
			// Starting from InvalidLicense, each file's status is folded in, so the strongest
			// status across all files is returned.
			licenseFiles.ForEach(l =>
			 {
				 result = GetHighPriority(result, l.GetLicenseStatus(currentProductCode, publishDateTime.Value,
				 isDebugAttached));
			 });
			return result;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static byte[] EncryptCaughtStatus(LicenseResult licenseResult, string licenseKey)
		{
			if (licenseResult == null)
			{
				return null;
			}
			var message = licenseResult.Exception != null ? licenseResult.Exception.Message : "";
			// The layout is "message|Status|IsHandled|OADate". The timestamp uses local time and
			// invariant culture so DecryptCaughtStatus can parse it back. A key without exactly
			// one '|' returns null.
			return EncryptTextToByteArray($"{message}|{licenseResult.Status.ToString()}|" +
												   $"{licenseResult.IsHandled}|" +
												   $"{DateTime.Now.ToOADate().ToString(CultureInfo.InvariantCulture)}",
													 licenseKey);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static Tuple<LicenseResult, DateTime> DecryptCaughtStatus(byte[] statusData, string licenseKey)
		{
			if (statusData == null)
			{
				return null;
			}

			// The field order must match EncryptCaughtStatus: message, status name, IsHandled,
			// timestamp.
			var propertyStrings = DecryptByteArrayToText(statusData, licenseKey).Split('|');
			var status = (LicenseStatus)Enum.Parse(typeof(LicenseStatus), propertyStrings[1], false);
			var invalidLicenseException = string.IsNullOrEmpty(propertyStrings[0])
														? null
														: new InvalidLicenseException(propertyStrings[0], status);
			var isHandled = bool.Parse(propertyStrings[2]);
			var dateTime = DateTime.FromOADate(double.Parse(propertyStrings[3], CultureInfo.InvariantCulture));
			// Freshness check: data stamped, say, 6000 ms ago exceeds 5000 and is replaced by an
			// InvalidLicense result carrying an exception, whatever status it held.
			if (DateTime.Now.Subtract(dateTime).TotalMilliseconds > 5000)
			{
				return
					new Tuple<LicenseResult, DateTime>(
						new LicenseResult(false, LicenseStatus.InvalidLicense,
										 new InvalidLicenseException("Status data is invalid.",
																	 LicenseStatus.InvalidLicense)),
						DateTime.Now);
			}
			return
				new Tuple<LicenseResult, DateTime>(new LicenseResult(isHandled, status, invalidLicenseException),
												   DateTime.Now);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string EncryptText(string text, string key)
		{
			var strArray = key.Split('|');
			if (strArray.Length != 2)
			{
				return string.Empty;
			}

			// The first half of the key is hex, giving AES key bytes, so it must be 32, 48 or 64
			// hex characters. The second half is taken as raw UTF-8, so for CBC with a 128-bit
			// block it must encode to 16 bytes.
			var keyBytes = FromHexString(strArray[0]);
			var ivBytes = Encoding.UTF8.GetBytes(strArray[1]);
			return EncryptText(text, keyBytes, ivBytes);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static string DecryptText(string text, string key)
		{
			var strArray = key.Split('|');
			if (strArray.Length != 2)
			{
				return string.Empty;
			}

			var keyBytes = FromHexString(strArray[0]);
			var ivBytes = Encoding.UTF8.GetBytes(strArray[1]);
			return DecryptText(text, keyBytes, ivBytes);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static bool IsGenerateTemporaryLicense(LicenseRecord attributeLicenseRecord, List<LicenseFile> licenseFileList, string currentProductCode, string relatedProductCode)
		{
			// Since && binds tighter than ||, this passes when the attribute record is RunTime, or
			// when its product code is neither the current nor the related code.
			if (!(attributeLicenseRecord.LicenseNode.LicenseType == LicenseType.RunTime ||
				  attributeLicenseRecord.LicenseNode.ProductCode != currentProductCode && attributeLicenseRecord.LicenseNode.ProductCode != relatedProductCode))
			{
				return false;
			}

			// A temporary license is indicated only if no file holds a non-RunTime record for the
			// current or related product.
			return !licenseFileList.Any(f => f.GetRecordsWithSpecificProduct(currentProductCode).Any(r =>
			   r.LicenseNode.LicenseType != LicenseType.RunTime) ||
			   f.GetRecordsWithSpecificProduct(relatedProductCode).Any(r =>
			   r.LicenseNode.LicenseType != LicenseType.RunTime));
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static LicenseStatus GetLicenseStatusInternal(bool isDebugAttached, DateTime publishDateTime,
		string productCode, IEnumerable<LicenseFile> licenseFiles, LicenseRecord attributeLicenseRecord,
		LicenseStatus currentStatus)
		{
			// With no product code the incoming status is returned untouched and TrialDays is left
			// as is.
			if (string.IsNullOrEmpty(productCode))
			{
				return currentStatus;
			}
			var result = currentStatus;
			var tempLicenseStatus = LicenseStatus.Unknown;
			licenseFiles.ForEach(l =>
			{
				tempLicenseStatus = l.GetLicenseStatus(productCode, publishDateTime, isDebugAttached);
				//尝试获取许可证允许的最大试用天数
				if (tempLicenseStatus == LicenseStatus.Trial || tempLicenseStatus == LicenseStatus.Temporary)
				{
					// Only Trial and Temporary results can raise TrialDays, and Math.Max means it
					// never shrinks during the fold.
					TrialDays = Math.Max(TrialDays, l.GetTrialDays(productCode));
				}
				result = GetHighPriority(result, tempLicenseStatus);
			});
			// The attribute record is folded in last, after all files, under the same
			// Trial/Temporary rule.
			tempLicenseStatus = attributeLicenseRecord.GetLicenseStatus(productCode, publishDateTime, isDebugAttached);
			if (tempLicenseStatus == LicenseStatus.Trial || tempLicenseStatus == LicenseStatus.Temporary)
			{
				TrialDays = Math.Max(TrialDays, attributeLicenseRecord.GetTrialDays(productCode));
			}
			result = GetHighPriority(result, tempLicenseStatus);
			return result;
		}


		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string GetLocalLicenseDirectory()
		{
			var licenseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorvoTix");
			return licenseDirectory;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string DecryptLicenseKey(string text)
		{
			// Each decoded byte b becomes (b - 1) XOR 0xFF, truncated to a byte; for example 0x10
			// gives 0x0F XOR 0xFF = 0xF0. The bytes are re-encoded as Base64. Invalid Base64
			// throws FormatException.
			var bytes = Convert.FromBase64String(text).Select(x => (byte)((x - 1) ^ 0xFF)).ToArray();
			return Convert.ToBase64String(bytes);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static void AppendTempTrialNode(string currentProductCode, string licenseKey)
		{
			var licenseDirectory = GetLocalLicenseDirectory();

			if (!Directory.Exists(licenseDirectory))
			{
				Directory.CreateDirectory(licenseDirectory);
			}

			var path = Path.Combine(licenseDirectory, tempTrialLicenseFileName);

			var lr = new LicenseRecord();
			lr.LicenseNode.LicenseId = LicenseNode.TemporaryLicenseId;
			lr.LicenseNode.UserId = "genericuser@vendor.example";
			// Expiry is local time now plus tempTrialDays (7).
			lr.LicenseNode.ProductExpiredDateTime = DateTime.Now.AddDays(tempTrialDays);
			lr.LicenseNode.ProductCode = currentProductCode;
			lr.LicenseNode.LicenseType = LicenseType.Trial;
			lr.LicenseNode.ApplicationName = "ALL";
			lr.LicenseNode.MachineCode = "ALL";
			// AppendAllLines creates the file if it is absent, otherwise it adds a line, so each
			// call stores one more encrypted record.
			File.AppendAllLines(path, new[] { lr.Encrypt(licenseKey) });
			TrialDays = tempTrialDays;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string[] GetLicenseFilePaths()
		{
			// Scans the app base directory plus the per-user NorvoTix folder where temporary
			// licenses are written.
			var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.lic", SearchOption.AllDirectories);
			var licenseDirectory = GetLocalLicenseDirectory();
			if (Directory.Exists(licenseDirectory))
			{
				// Files from both locations are concatenated without removing duplicates.
				files = files.Concat(Directory.GetFiles(licenseDirectory, "*.lic", SearchOption.AllDirectories)).ToArray();
			}
			return files;
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static byte[] EncryptBytes(byte[] bytes, byte[] keyAes, byte[] iv)
		{
			using (var aes = Aes.Create())
			{
				aes.BlockSize = blockSize;
				aes.Mode = cipherMode;
				aes.Key = keyAes;
				aes.IV = iv;

				using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
				{
					var encrypted = TransformBytesWithCryptor(bytes, encryptor);
					return encrypted;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static byte[] DecryptBytes(byte[] bytes, byte[] keyAes, byte[] iv)
		{
			using (var aes = Aes.Create())
			{
				aes.BlockSize = blockSize;
				aes.Mode = cipherMode;
				aes.Key = keyAes;
				aes.IV = iv;

				using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
				{
					return TransformBytesWithCryptor(bytes, decryptor);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static byte[] EncryptTextToByteArray(string text, string key)
		{
			var strArray = key.Split('|');
			if (strArray.Length != 2)
			{
				return null;
			}

			var keyBytes = FromHexString(strArray[0]);
			var ivBytes = Encoding.UTF8.GetBytes(strArray[1]);
			return EncryptBytes(Encoding.UTF8.GetBytes(text), keyBytes, ivBytes);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string DecryptByteArrayToText(byte[] data, string key)
		{
			var strArray = key.Split('|');
			if (strArray.Length != 2)
			{
				return String.Empty;
			}

			var keyBytes = FromHexString(strArray[0]);
			var ivBytes = Encoding.UTF8.GetBytes(strArray[1]);
			// A wrong key or corrupt data usually fails on padding removal and throws
			// CryptographicException, rather than returning garbage.
			var result = DecryptBytes(data, keyBytes, ivBytes);
			return Encoding.UTF8.GetString(result);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string EncryptText(string text, byte[] keyAes, byte[] iv)
		{
			return Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(text), keyAes, iv));
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static string DecryptText(string text, byte[] keyAes, byte[] iv)
		{
			// The text must be Base64; a null text throws from Convert.FromBase64String.
			var bytes = DecryptBytes(Convert.FromBase64String(text), keyAes, iv);
			return Encoding.UTF8.GetString(bytes);
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static byte[] TransformBytesWithCryptor(byte[] bytes, ICryptoTransform encryptor)
		{
			using (var msEncrypt = new MemoryStream())
			{
				using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					using (var memoryStream = new MemoryStream(bytes))
					{
						// The CryptoStream has to be disposed before ToArray, because disposing
						// writes the final padded block; reading msEncrypt inside the inner using
						// would lose it.
						memoryStream.CopyTo(csEncrypt);
					}
				}
				return msEncrypt.ToArray();
			}
		}

		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		private static byte[] FromHexString(string hex)
		{
			// Every even index starts a two-character hex pair; for example "0A1F" gives bytes
			// 0x0A and 0x1F. An odd-length string makes the last Substring run past the end and
			// throw.
			return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => byte.Parse(hex.Substring(x, 2), NumberStyles.AllowHexSpecifier)).ToArray();
		}
	}
}
