/*
 * Carries an encrypted text that LicenseHelper decrypts and parses as the product publish time.
 */
using System;

namespace NorvoTix.MapKit.Shared
{
	public class PublishInfoAttribute : Attribute
	{
		private string info;

		public PublishInfoAttribute() { }

		public PublishInfoAttribute(string info)
		{
			this.Info = info;
		}

		public string Info
		{
			get
			{
				return info;
			}

			set
			{
				info = value;
			}
		}
	}
}
