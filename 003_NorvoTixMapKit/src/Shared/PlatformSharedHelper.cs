/*
 * Thin platform wrappers for encodings and embedded resources. Resources come from this library's
 * own assembly, so a missing path gives a null stream.
 */
using System.Text;
using System.IO;
using System.Reflection;

namespace NorvoTix.MapKit.Shared
{
	internal static class PlatformSharedHelper
	{
		public static Encoding DefaultEncoding
		{
			get
			{
				// Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on
				// .NET Core.
				return Encoding.Default;
			}
		}

		public static Stream GetManifestResourceStream(string resourcePath)
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
		}

		public static Encoding GetZipStoreDefaultEncoding()
		{
			return Encoding.UTF8;
		}


		public static Encoding GetEncoding(int codePage)
		{
			return Encoding.GetEncoding(codePage);
		}
	}
}
