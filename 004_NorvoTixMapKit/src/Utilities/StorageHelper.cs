/*
 * Converts property values and IStorable objects to and from child XElements of a parent node,
 * pairing each Set writer with a Get reader that parses the same text back. Numbers use invariant
 * formatting so a document reads back identically under any culture, and arbitrary objects are
 * stored as Base64 DataContractSerializer output. Storables carry a "Type" attribute that readers
 * resolve in the assembly of T, instantiate and fill via LoadFromXml. Collections sit under one
 * wrapper element whose children come from item converters, and are read by clearing the target
 * and converting each child.
 */
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Utilities
{
    internal static class StorageHelper
    {
        /// <summary>
        /// Returns the first child of the named wrapper element, which is the storable element
        /// SetNodeObject nested there; a missing wrapper or one with no children yields null.
        /// </summary>
        internal static XElement GetNodeObject(this XElement parentNode, string nodeName)
        {
            XElement element = parentNode.Element(nodeName);
            if (element == null)
            {
                return null;
            }
            return element.Elements().FirstOrDefault<XElement>();
        }

        /// <summary>
        /// Returns default(T) when GetNodeObject finds nothing; otherwise builds the instance from
        /// the factory if given, else from the stored type name, and fills it via LoadFromXml.
        /// </summary>
        internal static T GetObject<T>(this XElement parentNode, string nodeName, Func<T> createInstanceFunc = null) where T: IStorable
        {
            T local = default(T);
            XElement objectElement = parentNode.GetNodeObject(nodeName);
            if (objectElement != null)
            {
                if (createInstanceFunc == null)
                {
                    // Assembly.GetType looks only in the assembly that defines T, so the Type
                    // attribute must name a type from that assembly; a missing attribute or an
                    // unknown name makes this line throw.
                    local = (T)Activator.CreateInstance(typeof(T).Assembly.GetType(objectElement.Attribute("Type").Value));
                }
                else
                {
                    local = createInstanceFunc();
                }
                local.LoadFromXml(objectElement);
            }
            return local;
        }

        /// <summary>
        /// Clears items first so the call replaces rather than appends, then adds one converted
        /// item per child in document order; unlike most readers here, the wrapper element must
        /// exist or Elements is called on null.
        /// </summary>
        internal static void GetObjects<T>(this XElement parentNode, string nodeName, ICollection<T> items, Func<XElement, T> getItemFunc)
        {
            items.Clear();
            foreach (XElement element in parentNode.Element(nodeName).Elements())
            {
                items.Add(getItemFunc(element));
            }
        }

        /// <summary>
        /// A missing element gives null, matching SetPropertyColor, which writes nothing for a null
        /// color.
        /// </summary>
        internal static GeoColor GetPropertyColor(this XElement parentNode, string nodeName)
        {
            GeoColor color = null;
            XElement element = parentNode.Element(nodeName);
            if (element != null)
            {
                color = GeoColor.FromHex(element.Value);
            }
            return color;
        }

        internal static string GetPropertyString(this XElement parentNode, string nodeName)
        {
            return parentNode.Element(nodeName)?.Value;
        }

        /// <summary>
        /// The element text is a tick count as written by SetValue(TimeSpan), e.g. "15000000" is
        /// 1.5 seconds; the element must exist.
        /// </summary>
        internal static TimeSpan GetPropertyTimeSpan(this XElement parentNode, string nodeName)
        {
            return TimeSpan.FromTicks(Convert.ToInt64(parentNode.Element(nodeName).Value, NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// This and the other scalar readers below dereference the element directly, so a missing
        /// node throws, and out-of-range text such as "256" for a byte throws OverflowException
        /// rather than wrapping.
        /// </summary>
        internal static byte GetValueAsByte(this XElement parentNode, string nodeName)
        {
            return Convert.ToByte(parentNode.Element(nodeName).Value, NumberFormatInfo.InvariantInfo);
        }

        internal static int GetValueAsInt32(this XElement parentNode, string nodeName)
        {
            return Convert.ToInt32(parentNode.Element(nodeName).Value, NumberFormatInfo.InvariantInfo);
        }

        internal static uint GetValueAsUInt32(this XElement parentNode, string nodeName)
        {
            return Convert.ToUInt32(parentNode.Element(nodeName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" and "False" in any letter case, which covers the text
        /// bool.ToString writes.
        /// </summary>
        internal static bool GetValueAsBoolean(this XElement parentNode, string nodeName)
        {
            return Convert.ToBoolean(parentNode.Element(nodeName).Value);
        }

        internal static float GetValueAsSingle(this XElement parentNode, string nodeName)
        {
            return Convert.ToSingle(parentNode.Element(nodeName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Inverse of the float[] SetValue: "1.5,2,3" gives {1.5f, 2f, 3f}. An empty element text
        /// gives an empty array.
        /// </summary>
        internal static float[] GetValueAsSingleArray(this XElement parentNode, string nodeName)
        {
            XElement element = parentNode.Element(nodeName);
            // Null marks a missing element, which SetValue(float[]) produces for a null array.
            if (element == null)
            {
                return null;
            }
            return element.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select<string, float>(s => Convert.ToSingle(s, NumberFormatInfo.InvariantInfo)).ToArray<float>();
        }

        internal static double GetValueAsDouble(this XElement parentNode, string nodeName)
        {
            string s = parentNode.Element(nodeName).Value;
            // The exact invariant text of double.MaxValue and double.MinValue is mapped straight
            // back to those constants instead of being parsed, so extremes written by
            // SetValue(double) return as the same values.
            if (s == double.MaxValue.ToString(CultureInfo.InvariantCulture))
            {
                return double.MaxValue;
            }
            if (s == double.MinValue.ToString(CultureInfo.InvariantCulture))
            {
                return double.MinValue;
            }
            return Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }

        internal static double? GetValueAsNullableDouble(this XElement parentNode, string nodeName)
        {
            // A missing element gives null, the form SetValue(double?) leaves for a null value; a
            // present element is parsed with invariant rules like the other numbers.
            double? nullable = null;
            XElement element = parentNode.Element(nodeName);
            if (element != null)
            {
                nullable = new double?(Convert.ToDouble(element.Value, NumberFormatInfo.InvariantInfo));
            }
            return nullable;
        }

        /// <summary>
        /// Reverses SetValue(object): Base64 text is decoded and read by a serializer built for T,
        /// so the stored root must be T's data contract; missing or empty text returns default(T).
        /// </summary>
        internal static T GetValueAsObject<T>(this XElement parentNode, string nodeName)
        {
            T local = default(T);
            string s = parentNode.Element(nodeName)?.Value;
            if (!string.IsNullOrEmpty(s))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(s)))
                {
                    local = (T)serializer.ReadObject(stream);
                }
            }
            return local;
        }

        /// <summary>
        /// Parsing ignores letter case and accepts the comma-separated names SetValue(Enum) writes
        /// for flag combinations, such as "Read, Write", as well as numeric text; the element must
        /// exist.
        /// </summary>
        internal static T GetValueAsEnum<T>(this XElement parentNode, string nodeName)
        {
            return (T) Enum.Parse(typeof(T), parentNode.Element(nodeName).Value, true);
        }

        /// <summary>
        /// A missing element gives null; the Uri(string) constructor needs absolute text and throws
        /// UriFormatException for a relative one.
        /// </summary>
        internal static Uri GetValueAsUri(this XElement parentNode, string nodeName)
        {
            XElement element = parentNode.Element(nodeName);
            if (element == null)
            {
                return null;
            }
            return new Uri(element.Value);
        }

        /// <summary>
        /// A missing element gives null; otherwise the text must hold two to four dot-separated
        /// numbers, as Version.ToString writes, or the constructor throws.
        /// </summary>
        internal static Version GetValueAsVersion(this XElement parentNode, string nodeName)
        {
            XElement element = parentNode.Element(nodeName);
            if (element == null)
            {
                return null;
            }
            return new Version(element.Value);
        }

        internal static Encoding GetValueAsEncoding(this XElement parentNode, string nodeName)
        {
            // Missing or empty text means no encoding was stored, since SetPropertyEncoding writes
            // nothing for null.
            string encodingName = parentNode.Element(nodeName)?.Value;
            if (string.IsNullOrEmpty(encodingName))
            {
                return null;
            }

            Encoding encoding = null;
            switch (encodingName)
            {
                // The key "Default" maps to null, the same result as an absent element.
                case "Default":
                    break;

                case "ASCII":
                    encoding = System.Text.Encoding.ASCII;
                    break;

                case "BigEndianUnicode":
                    encoding = System.Text.Encoding.BigEndianUnicode;
                    break;

                case "Unicode":
                    encoding = System.Text.Encoding.Unicode;
                    break;

                case "UTF32":
                    encoding = System.Text.Encoding.UTF32;
                    break;

                case "UTF7":
                    encoding = System.Text.Encoding.UTF7;
                    break;

                case "UTF8":
                    encoding = System.Text.Encoding.UTF8;
                    break;

                default:
                    // Text that matches no key is compared with the EncodingName of the six
                    // encodings listed here, the display name SetPropertyEncoding writes; an
                    // unmatched name yields null rather than throwing.
                    encoding = new[] { System.Text.Encoding.ASCII, System.Text.Encoding.BigEndianUnicode, System.Text.Encoding.Unicode, System.Text.Encoding.UTF32, System.Text.Encoding.UTF7, System.Text.Encoding.UTF8 }.FirstOrDefault(e => e.EncodingName == encodingName);
                    break;
            }
            
            return encoding;
        }

        /// <summary>
        /// Wraps the storable's own XML in an element named nodeName, the two-level shape
        /// GetNodeObject unwraps; a null storable adds nothing.
        /// </summary>
        internal static void SetNodeObject(this XElement parentNode, string nodeName, IStorable storable)
        {
            if (storable != null)
            {
                parentNode.Add(new XElement(nodeName, storable.SaveAsXml()));
            }
        }

        /// <summary>
        /// Starts an element whose Type attribute holds the object's full runtime type name, the
        /// attribute GetObject and ToStorableValue resolve to recreate it.
        /// </summary>
        internal static XElement SetObject(object o, string nodeName)
        {
            return new XElement(nodeName, new XAttribute("Type", o.GetType().FullName));
        }

        internal static void SetPropertyColor(this XElement parentNode, string nodeName, GeoColor value)
        {
            if (value != null)
            {
                parentNode.Add(new XElement(nodeName) { Value = GeoColor.ToHex(value) });
            }
        }

        /// <summary>
        /// EncodingName is the display name and differs from the switch keys in
        /// GetValueAsEncoding, which maps it back to the encoding of that name.
        /// </summary>
        internal static void SetPropertyEncoding(this XElement parentNode, string nodeName, Encoding encoding)
        {            
            if (encoding != null)
            {
                parentNode.Add(new XElement(nodeName) { Value = encoding.EncodingName });
            }
        }

        internal static void SetPropertyUri(this XElement parentNode, string nodeName, Uri value)
        {
            if (value != null)
            {
                parentNode.Add(new XElement(nodeName) { Value = value.ToString() });
            }
        }

        /// <summary>
        /// Overload resolution picks this writer only when no more specific SetValue overload
        /// matches the argument's static type; null adds no element.
        /// </summary>
        internal static void SetValue(this XElement parentNode, string nodeName, object value)
        {
            if (value != null)
            {
                // The serializer uses the runtime type, so GetValueAsObject<T> must be called with
                // that same type to recognise the root.
                DataContractSerializer serializer = new DataContractSerializer(value.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.WriteObject(stream, value);
                    var base64String = Convert.ToBase64String(stream.ToArray());
                    parentNode.Add(new XElement(nodeName) { Value = base64String });
                }
            }
        }

        internal static void SetValue(this XElement parentNode, string nodeName, TimeSpan value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.Ticks.ToString(NumberFormatInfo.InvariantInfo) });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, Version value)
        {
            if (value != null)
            {
                parentNode.Add(new XElement(nodeName) { Value = value.ToString() });
            }
        }

        internal static void SetValue(this XElement parentNode, string nodeName, bool value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString() });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, byte value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString(NumberFormatInfo.InvariantInfo) });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, int value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString(NumberFormatInfo.InvariantInfo) });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, uint value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString(NumberFormatInfo.InvariantInfo) });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, float value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString(NumberFormatInfo.InvariantInfo) });
        }

        /// <summary>
        /// Values are joined with commas and no trailing separator, e.g. {1.5f, 2f} gives "1.5,2";
        /// invariant formatting keeps a decimal comma from colliding with the separator. An empty
        /// array writes an empty element, null writes none.
        /// </summary>
        internal static void SetValue(this XElement parentNode, string nodeName, float[] value)
        {
            if (value != null)
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    float num2 = value[i];
                    builder.Append(num2.ToString(NumberFormatInfo.InvariantInfo));
                    if (i != (value.Length - 1))
                    {
                        builder.Append(",");
                    }
                }
                string str = builder.ToString();
                parentNode.Add(new XElement(nodeName) { Value = str });
            }
        }

        internal static void SetValue(this XElement parentNode, string nodeName, double? value)
        {
            if (value != null)
            {
                parentNode.Add(new XElement(nodeName) { Value = value.Value.ToString(NumberFormatInfo.InvariantInfo) });
            }
        }

        internal static void SetValue(this XElement parentNode, string nodeName, double value)
        {
            parentNode.Add(new XElement(nodeName) { Value = value.ToString(NumberFormatInfo.InvariantInfo) });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, Enum value)
        {
            // Enum.ToString writes the member name, or comma-joined names for a flags combination,
            // which GetValueAsEnum parses back.
            parentNode.Add(new XElement(nodeName) { Value = value.ToString() });
        }

        internal static void SetValue(this XElement parentNode, string nodeName, string value)
        {
            // Both null and empty strings are skipped, so an empty string reads back as null
            // through GetPropertyString.
            if (!string.IsNullOrEmpty(value))
            {
                parentNode.Add(new XElement(nodeName) { Value = value });
            }
        }

        internal static void SetValues<T>(this XElement parentNode, string nodeName, IEnumerable<T> items, Func<T, XElement> getItemFunc)
        {
            // The wrapper is added even for no items, so GetObjects finds it and yields an empty
            // collection; a null getItemFunc leaves the wrapper without children.
            XElement objectElement = new XElement(nodeName);
            parentNode.Add(objectElement);
            LinqExtensions.ForEach<T>(items, item =>
            {
                if (getItemFunc != null)
                {
                    objectElement.Add(getItemFunc(item));
                }
            });
        }

        /// <summary>
        /// Item converters used as getItemFunc with SetValues and GetObjects; each To...Element has
        /// a matching To...Value that reads its output back.
        /// </summary>
        internal static XElement ToColorElement(GeoColor color)
        {
            return new XElement("Item") { Value = GeoColor.ToHex(color) };
        }

        internal static GeoColor ToColorValue(XElement element)
        {
            return GeoColor.FromHex(element.Value);
        }

        internal static XElement ToStringElement(string str)
        {
            return new XElement("Item") { Value = str };
        }

        internal static string ToStringValue(XElement element)
        {
            return element.Value;
        }

        internal static XElement ToStorableElement(IStorable storable)
        {
            return storable.SaveAsXml();
        }

        internal static T ToStorableValue<T>(XElement element) where T: IStorable
        {
            // Same type resolution as GetObject without a factory: the Type attribute must name a
            // type in T's assembly.
            T storable = (T)Activator.CreateInstance(typeof(T).Assembly.GetType(element.Attribute("Type").Value));
            storable.LoadFromXml(element);
            return storable;
        }

        internal static XElement ToStringPairElement(KeyValuePair<string, string> item)
        {
            // Key and value become attributes of one Item element; XAttribute rejects a null
            // value, so pairs need non-null strings.
            return new XElement("Item", new object[] { new XAttribute("Key", item.Key), new XAttribute("Value", item.Value) });
        }

        internal static KeyValuePair<string, string> ToStringPairValue(XElement element)
        {
            return new KeyValuePair<string, string>(element.Attribute("Key").Value, element.Attribute("Value").Value);
        }

    }
}
