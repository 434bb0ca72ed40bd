using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Shared;
#if !(NETFX_CORE || NETSTANDARD1_4)
using System.Drawing;
using System.Drawing.Imaging;
#endif
#if !(MonoMac || MonoTouch) && !(NETCORE || NETFX_CORE)
using System.Security;
#endif
#if UNIVERSALWINDOWS
using Windows.Storage;
using Windows.Storage.Streams;
#endif
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Utilities
{
	internal static class StorageHelper
	{
		internal static Bitmap GetBitmap(this XElement element, string name)
		{
			Bitmap bm = null;
#if !(NETFX_CORE || NETSTANDARD1_4)
			var stringValue = element.Element(name)?.Value;
			if (!string.IsNullOrEmpty(stringValue))
			{
				var bytes = Convert.FromBase64String(stringValue);
				bm = new Bitmap(new MemoryStream(bytes));
			}
#endif
			return bm;
		}

		internal static void SetBitmap(this XElement element, string name, Bitmap bitmap)
		{
#if !(NETFX_CORE || NETSTANDARD1_4)
			if (bitmap != null)
			{
				var memoryStream = new MemoryStream();
				bitmap.Save(memoryStream, ImageFormat.Png);
				var stringValue = Convert.ToBase64String(memoryStream.ToArray());
				element.Add(new XElement(name) { Value = stringValue });
			}
#endif
		}

		internal static XElement GetInnerElement(this XElement element, string name)
		{
			return element.Element(name)?.Elements().FirstOrDefault();
		}

		internal static T GetStorable<T>(this XElement element, string name, Func<T> createInstanceFunc = null) where T : IStorable
		{
			var result = default(T);

			var innerElement = element.GetInnerElement(name);
			if (innerElement != null)
			{
				result = createInstanceFunc != null ? createInstanceFunc() : (T)Activator.CreateInstance(PlatformSharedHelper.GetAssembly(typeof(T)).GetType(innerElement.Attribute("Type").Value));
				result.LoadFromXml(innerElement);
			}

			return result;
		}

		internal static void LoadItemsFromXml<T>(this XElement element, string name, ICollection<T> items, Func<XElement, T> getItemFunc)
		{
			items.Clear();
			element.Element(name).Elements().ForEach(i => items.Add(getItemFunc(i)));
		}

		internal static GeoColor GetColor(this XElement element, string name)
		{
			GeoColor result = null;

			var colorStringValue = element.Element(name)?.Value;
			if (colorStringValue != null)
			{
				result = GeoColor.FromHex(colorStringValue);
			}

			return result;
		}

		internal static string GetString(this XElement element, string name)
		{
			return element.Element(name)?.Value;
		}

		internal static TimeSpan GetTimeSpan(this XElement element, string name)
		{
			return TimeSpan.FromTicks(long.Parse(element.Element(name).Value, NumberFormatInfo.InvariantInfo));
		}

		internal static byte GetByte(this XElement element, string name)
		{
			return byte.Parse(element.Element(name).Value, NumberFormatInfo.InvariantInfo);
		}

		internal static int GetInt(this XElement element, string name)
		{
			return int.Parse(element.Element(name).Value, NumberFormatInfo.InvariantInfo);
		}

		internal static uint GetUInt(this XElement element, string name)
		{
			return uint.Parse(element.Element(name).Value, NumberFormatInfo.InvariantInfo);
		}

		internal static bool GetBool(this XElement element, string name)
		{
			return bool.Parse(element.Element(name).Value);
		}

		internal static float GetFloat(this XElement element, string name)
		{
			return float.Parse(element.Element(name).Value, NumberFormatInfo.InvariantInfo);
		}

		internal static float[] GetFloats(this XElement element, string name)
		{
			return element.Element(name)?.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, NumberFormatInfo.InvariantInfo)).ToArray();
		}

		internal static double GetDouble(this XElement element, string name)
		{
			var s = element.Element(name).Value;
			if (s == double.MaxValue.ToString(CultureInfo.InvariantCulture)) { return double.MaxValue; }
			else if (s == double.MinValue.ToString(CultureInfo.InvariantCulture)) { return double.MinValue; }
			else { return double.Parse(s, CultureInfo.InvariantCulture); }
		}

		internal static double? GetNDouble(this XElement element, string name)
		{
			double? result = null;

			var valueElement = element.Element(name);
			if (valueElement != null)
			{
				result = double.Parse(valueElement.Value, NumberFormatInfo.InvariantInfo);
			}

			return result;
		}

		internal static T GetBinary<T>(this XElement element, string name)
		{
			T result = default(T);

			var formatter = new BinaryFormatter();

			var stringValue = element.Element(name)?.Value;
			if (!string.IsNullOrEmpty(stringValue))
			{
				result = (T)formatter.Deserialize(new MemoryStream(Convert.FromBase64String(stringValue)));
			}

			return result;
		}

		internal static T GetEnum<T>(this XElement element, string name)
		{
			return (T)Enum.Parse(typeof(T), element.Element(name).Value, true);
		}

		internal static Uri GetUri(this XElement element, string name)
		{
			var s = element.Element(name);
			if (s != null)
			{
				return new Uri(s.Value);
			}
			return null;
		}

		internal static Version GetVersion(this XElement element, string name)
		{
			var s = element.Element(name);
			if (s != null)
			{
				return new Version(s.Value);
			}
			return null;
		}

		internal static System.Text.Encoding GetEncoding(this XElement element, string name)
		{
			var s = element.Element(name)?.Value;
			if (string.IsNullOrEmpty(s))
			{
				return null;
			}

			System.Text.Encoding result = null;
			switch (s)
			{
				case "ASCII":
					result = System.Text.Encoding.ASCII;
					break;
				case "BigEndianUnicode":
					result = System.Text.Encoding.BigEndianUnicode;
					break;
				case "Default":
					break;
				case "Unicode":
					result = System.Text.Encoding.Unicode;
					break;
				case "UTF32":
					result = System.Text.Encoding.UTF32;
					break;
				case "UTF7":
					result = System.Text.Encoding.UTF7;
					break;
				case "UTF8":
					result = System.Text.Encoding.UTF8;
					break;
				default:
					result = new[] { System.Text.Encoding.ASCII, System.Text.Encoding.BigEndianUnicode, System.Text.Encoding.Unicode, System.Text.Encoding.UTF32, System.Text.Encoding.UTF7, System.Text.Encoding.UTF8 }.FirstOrDefault(e => e.EncodingName == s);
					break;
			}

			return result;
		}

		internal static void Add(this XElement element, string name, IStorable value)
		{
			if (value != null)
			{
				element.Add(new XElement(name, value.SaveAsXml()));
			}
		}

		internal static XElement CreateStorableItemElement(object item, string name)
		{
			return new XElement(name, new XAttribute("Type", item.GetType().FullName));
		}

		internal static void Add(this XElement element, string name, GeoColor color)
		{
			if (color != null)
			{
				element.Add(new XElement(name) { Value = GeoColor.ToHex(color) });
			}
		}

		internal static void Add(this XElement element, string name, System.Text.Encoding encoding)
		{
			if (encoding != null)
			{
				element.Add(new XElement(name) { Value = encoding.EncodingName });
			}
		}

		internal static void Add(this XElement element, string name, Uri uri)
		{
			if (uri != null)
			{
				element.Add(new XElement(name) { Value = uri.ToString() });
			}
		}

		internal static void Add(this XElement element, string name, object value)
		{
			var formatter = new BinaryFormatter();
			if (value != null)
			{
				using (var memoryStream = new MemoryStream())
				{
					formatter.Serialize(memoryStream, value);
					var stringValue = Convert.ToBase64String(memoryStream.ToArray());
					element.Add(new XElement(name) { Value = stringValue });
				}
			}
		}

		internal static void Add(this XElement element, string name, TimeSpan value)
		{
			element.Add(new XElement(name) { Value = value.Ticks.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, Version version)
		{
			if (version != null)
			{
				element.Add(new XElement(name) { Value = version.ToString() });
			}
		}

		internal static void Add(this XElement element, string name, bool value)
		{
			element.Add(new XElement(name) { Value = value.ToString() });
		}

		internal static void Add(this XElement element, string name, byte value)
		{
			element.Add(new XElement(name) { Value = value.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, int value)
		{
			element.Add(new XElement(name) { Value = value.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, uint value)
		{
			element.Add(new XElement(name) { Value = value.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, float value)
		{
			element.Add(new XElement(name) { Value = value.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, float[] values)
		{
			if (values != null)
			{
				var stringValue = new System.Text.StringBuilder();
				for (var i = 0; i < values.Length; i++)
				{
					var value = values[i];
					stringValue.Append(value.ToString(CultureInfo.InvariantCulture));
					if (i != values.Length - 1)
					{
						stringValue.Append(",");
					}
				}
				element.Add(new XElement(name) { Value = stringValue.ToString() });
			}
		}

		internal static void Add(this XElement element, string name, double? value)
		{
			if (value != null)
			{
				element.Add(new XElement(name) { Value = value.Value.ToString(CultureInfo.InvariantCulture) });
			}
		}

		internal static void Add(this XElement element, string name, double value)
		{
			element.Add(new XElement(name) { Value = value.ToString(CultureInfo.InvariantCulture) });
		}

		internal static void Add(this XElement element, string name, Enum value)
		{
			element.Add(new XElement(name) { Value = value.ToString() });
		}

		internal static void Add(this XElement element, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				element.Add(new XElement(name) { Value = value });
			}
		}

		internal static void Add<T>(this XElement element, string name, IEnumerable<T> items, Func<T, XElement> getItemFunc)
		{
			var objectElement = new XElement(name);
			element.Add(objectElement);
			items.ForEach(item =>
			{
				if (getItemFunc != null)
				{
					objectElement.Add(getItemFunc(item));
				}
			});
		}

		internal static XElement CreateXColorItem(GeoColor value)
		{
			return new XElement("Item") { Value = GeoColor.ToHex(value) };
		}

		internal static GeoColor ReadGeoColorItem(XElement element)
		{
			return GeoColor.FromHex(element.Value);
		}

		internal static XElement CreateXStringItem(string value)
		{
			return new XElement("Item") { Value = value };
		}

		internal static string ReadStringItem(XElement element)
		{
			return element.Value;
		}

		internal static XElement CreateXStorableItem(IStorable value)
		{
			return value.SaveAsXml();
		}

		internal static T ReadStorableItem<T>(XElement element) where T : IStorable
		{
			T result;
			var t = PlatformSharedHelper.GetAssembly(typeof(T)).GetType(element.Attribute("Type").Value);
			result = (T)Activator.CreateInstance(t);
			result.LoadFromXml(element);

			return result;
		}

		internal static XElement CreateXKeyValuePairItem(KeyValuePair<string, string> item)
		{
			return new XElement("Item", new XAttribute("Key", item.Key), new XAttribute("Value", item.Value));
		}

		internal static KeyValuePair<string, string> ReadKeyValuePairItem(XElement element)
		{
			return new KeyValuePair<string, string>(element.Attribute("Key").Value, element.Attribute("Value").Value);
		}
	}

}
