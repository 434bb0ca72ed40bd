/*
 * Holds encrypted license text on the entry assembly, which LicenseHelper decrypts into a
 * LicenseRecord.
 */
using System;

namespace NorvoTix.MapKit.Shared
{
	public class RuntimeLicenseKeyAttribute : Attribute
	{
		private string content;

		public RuntimeLicenseKeyAttribute(string content)
		{
			this.Content = content;
		}

		public string Content
		{
			get
			{
				return content;
			}

			set
			{
				content = value;
			}
		}
	}
}
