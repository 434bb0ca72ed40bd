/*
 * Converts settings to and from XML text so objects that implement IStorable can save and reload
 * their state. The reader extensions look up a child element by name under a root element and
 * parse its text; the writer extensions format a value and append it as a new child. The parsers
 * and formatters use the invariant culture, so files read the same under any locale. Objects that
 * are themselves storable are wrapped in a named element whose single child carries a Type
 * attribute, and that attribute is used to pick the concrete class on reload. The Load/Save
 * helpers at the end turn one item into one element, for use as the item functions of
 * ReadCollection and AppendEnumerable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;

namespace NorvoTix.MapKit.Utilities
{
    /// <summary>
    /// Implements methods to read and write. There are extension methods that XElement class.
    /// </summary>
    internal static class StorageHelper
    {
        #region XElement Reader Extensions

        /// <summary>
        /// Reads a bitmap from an XML element.
        /// </summary>
        /// <param name="rootElement">The XML element to read.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <returns>The loaded bitmap.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Drawing.Bitmap ReadBitmap(this XElement rootElement, string objectName)
        {
            // Stays null when the element is missing or empty, which is how AppendBitmap records a
            // null bitmap.
            System.Drawing.Bitmap bitmapImage = null;
            var xml = rootElement.Element(objectName)?.Value;
            if (!string.IsNullOrEmpty(xml))
            {
                // The MemoryStream is not disposed here because a GDI+ Bitmap built from a stream
                // needs that stream to stay open for the bitmap's lifetime.
                bitmapImage = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(xml)));
            }

            return bitmapImage;
        }

        /// <summary>
        /// Appends the bitmap to a specified XML element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendBitmap(this XElement rootElement, string objectName, System.Drawing.Bitmap value)
        {
            if (value != null)
            {
                using (var mem = new MemoryStream())
                {
                    // The image is always stored as PNG whatever its source format, then
                    // base64-encoded so the bytes can sit in element text.
                    value.Save(mem, System.Drawing.Imaging.ImageFormat.Png);

                    string img = Convert.ToBase64String(mem.ToArray());

                    rootElement.Add(new XElement(objectName) { Value = img });
                }
            }
        }

        /// <summary>
        /// Reads an XML element that represents an item of the NorvoTix.MapKit.Style.XmlStorable object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement ReadProperty(this XElement rootElement, string propertyName)
        {
            XElement propertyElement = rootElement.Element(propertyName);
            if (propertyElement != null)
            {
                // Only the first child is returned, matching AppendStorable, which wraps the one
                // element from SaveAsXml inside an element named after the property.
                return propertyElement.Elements().FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Reads a StorableObejct from the configuration file.
        /// With inheritance anatomy, this method works well with derived classes of the StorableObject.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static T ReadStorable<T>(this XElement rootElement, string propertyName, Func<T> createInstanceFunc = null)
            where T : IStorable
        {
            T readStorableObject = default(T);
            XElement xml = ReadProperty(rootElement, propertyName);
            if (xml != null)
            {
                if (createInstanceFunc == null)
                {
                    // The Type attribute holds a full type name, as written by CreateObjectRoot,
                    // and it is resolved only within T's assembly; that type needs a parameterless
                    // constructor. If no such type exists there, GetType yields null and
                    // CreateInstance throws.
                    readStorableObject = (T)Activator.CreateInstance(typeof(T).Assembly.GetType(xml.Attribute("Type").Value));
                }
                else
                {
                    // A supplied factory skips the Type attribute entirely, so the instance is
                    // always of the factory's type.
                    readStorableObject = createInstanceFunc();
                }

                readStorableObject.LoadFromXml(xml);
            }

            return readStorableObject;
        }

        /// <summary>
        /// Reads a collection from the XML.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadCollection<T>(this XElement rootElement, string propertyName, ICollection<T> items, Func<XElement, T> getItemFunc)
        {
            // The collection is cleared before reading, so a missing property element, which
            // throws on the next step, leaves it empty rather than holding stale items.
            items.Clear();
            // Every child element is passed to getItemFunc in document order, whatever its name;
            // AppendEnumerable always writes this container, even for an empty sequence.
            rootElement.Element(propertyName).Elements().ForEach(element =>
                                                  {
                                                      items.Add(getItemFunc(element));
                                                  });
        }

        /// <summary>
        /// Reads the geocolor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static GeoColor ReadGeoColor(this XElement rootElement, string objectName)
        {
            GeoColor geoColor = null;
            XElement element = rootElement.Element(objectName);
            if (element != null)
            {
                // FromHex reverses the GeoColor.ToHex text written by AppendGeoColor.
                geoColor = GeoColor.FromHex(element.Value);
            }

            return geoColor;
        }

        /// <summary>
        /// Reads the text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadText(this XElement rootElement, string objectName)
        {
            // Returns null both for a missing element and for one skipped by AppendText because
            // its string was null or empty.
            return rootElement.Element(objectName)?.Value;
        }

        /// <summary>
        /// Reads the TimeSpan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan ReadTimeSpan(this XElement rootElement, string objectName)
        {
            // The value is a tick count, not formatted time; for example 1.5 seconds is stored as
            // 15000000, and TimeSpan.FromTicks turns that back into 00:00:01.5.
            return TimeSpan.FromTicks(long.Parse(rootElement.Element(objectName).Value, NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Reads the byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte ReadByte(this XElement rootElement, string objectName)
        {
            // Like the other non-nullable readers, this one throws when the element is missing, so
            // the writer must always have appended it.
            return byte.Parse(rootElement.Element(objectName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads the int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadInt(this XElement rootElement, string objectName)
        {
            return int.Parse(rootElement.Element(objectName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads the unsigned int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static uint ReadUInt(this XElement rootElement, string objectName)
        {
            return uint.Parse(rootElement.Element(objectName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads the bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBoolean(this XElement rootElement, string objectName)
        {
            // bool.Parse ignores case, so the "True" and "False" written by AppendBoolean read
            // back correctly.
            return bool.Parse(rootElement.Element(objectName).Value);
        }

        /// <summary>
        /// Reads the float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float ReadFloat(this XElement rootElement, string objectName)
        {
            return float.Parse(rootElement.Element(objectName).Value, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Reads the float array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static float[] ReadFloatArray(this XElement rootElement, string objectName)
        {
            // A missing element means AppendFloatArray was given null, so null is returned instead
            // of an empty array.
            XElement element = rootElement.Element(objectName);

            if (element == null)
            {
                return null;
            }

            // For example "1.5,2" becomes {1.5, 2}; an element with empty text, written for an
            // empty array, gives an empty array because empty entries are dropped.
            return element.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, NumberFormatInfo.InvariantInfo)).ToArray();
        }

        /// <summary>
        /// Reads the double.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double ReadDouble(this XElement rootElement, string objectName)
        {
            string value = rootElement.Element(objectName).Value;

            // The two extremes are matched by their exact invariant text before parsing, so a
            // value written for MaxValue or MinValue comes back as that exact constant instead of
            // depending on how double.Parse handles the text.
            if (value == double.MaxValue.ToString(CultureInfo.InvariantCulture))
            {
                return double.MaxValue;
            }

            if (value == double.MinValue.ToString(CultureInfo.InvariantCulture))
            {
                return double.MinValue;
            }

            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the Nullable double.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double? ReadDoubleNullable(this XElement rootElement, string objectName)
        {
            double? value = null;
            XElement element = rootElement.Element(objectName);
            if (element != null)
            {
                // Any element present must hold a parsable number; AppendDoubleNullable writes no
                // element at all for null, and that case returns null.
                value = double.Parse(element.Value, NumberFormatInfo.InvariantInfo);
            }

            return value;
        }

        /// <summary>
        /// Admits only the types a saved object of type T writes: its own type (such as WebProxy) and the Uri and
        /// ArrayList a WebProxy holds.
        /// </summary>
        private sealed class SavedObjectBinder<T> : SerializationBinder
        {
            /// <summary>
            /// Called by BinaryFormatter for each type named in the stream, before an instance of
            /// it is created.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The assembly-qualified name is rebuilt from the two parts; a type that cannot be
                // resolved gives null and is rejected below.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // Admits T, any type assignable to T, Uri and ArrayList; any other type name
                // throws, which stops Deserialize for the whole stream.
                if (type == null || !(typeof(T).IsAssignableFrom(type) || type == typeof(Uri) || type == typeof(System.Collections.ArrayList)))
                {
                    throw new SerializationException("Unexpected type: " + typeName);
                }

                return type;
            }
        }

        /// <summary>
        /// Reads the object with types.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static T ReadObjectWithBinaryFormatter<T>(this XElement rootElement, string objectName)
        {
            T readObject = default(T);
            var binaryFormatter = new BinaryFormatter();
            // The binder must be set before Deserialize, because it limits which types the stream
            // may create.
            binaryFormatter.Binder = new SavedObjectBinder<T>();
            string xml = rootElement.Element(objectName)?.Value;

            if (!string.IsNullOrEmpty(xml))
            {
                // The base64 text from AppendObjectWithBinaryFormatter is decoded back to bytes; a
                // missing or empty element leaves the default of T.
                readObject = (T)binaryFormatter.Deserialize(new MemoryStream(Convert.FromBase64String(xml)));
            }

            return readObject;
        }

        /// <summary>
        /// Reads an enum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static T ReadEnum<T>(this XElement rootElement, string objectName)
        {
            // The final argument makes the match ignore case; a combined flags value written as
            // "A, B" by AppendEnum also parses back.
            return (T)Enum.Parse(typeof(T), rootElement.Element(objectName).Value, true);
        }

        /// <summary>
        /// Loads the uri.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Uri ReadUri(this XElement rootElement, string objectName)
        {
            XElement element = rootElement.Element(objectName);
            if (element == null)
            {
                return null;
            }

            // The Uri constructor throws if the text is not a valid absolute URI.
            return new Uri(element.Value);
        }

        /// <summary>
        /// Loads the version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Version ReadVersion(this XElement rootElement, string objectName)
        {
            XElement element = rootElement.Element(objectName);
            if (element == null)
            {
                return null;
            }

            // The Version constructor needs two to four numeric parts, such as "1.2.3", and throws
            // otherwise.
            return new Version(element.Value);
        }

        /// <summary>
        /// Reads the text encoding.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Encoding ReadEncoding(this XElement rootElement, string objectName)
        {
            var value = rootElement.Element(objectName)?.Value;

            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            Encoding encoding = null;

            // These labels are exact, case-sensitive names; a value such as "utf-8", the WebName
            // written by AppendEncoding, matches none of them and goes to the default branch.
            switch (value)
            {
                case "UTF32":
                    encoding = Encoding.UTF32;
                    break;
                case "UTF8":
                    encoding = Encoding.UTF8;
                    break;
                case "UTF7":
                    encoding = Encoding.UTF7;
                    break;
                case "Unicode":
                    encoding = Encoding.Unicode;
                    break;
                case "BigEndianUnicode":
                    encoding = Encoding.BigEndianUnicode;
                    break;
                case "ASCII":
                    encoding = Encoding.ASCII;
                    break;
                default:
                    // Encoding.GetEncoding looks the name up among registered encodings and throws
                    // if it is not found.
                    encoding = Encoding.GetEncoding(value);
                    break;
            }

            return encoding;
        }

        #endregion // XElement Reader Extensions

        #region XElement Writer Extensions

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendStorable(this XElement rootElement, string objectName, IStorable objectInstance)
        {
            if (objectInstance != null)
            {
                // Writes nothing for null, so ReadStorable then finds no property element and
                // returns the default of T.
                rootElement.Add(new XElement(objectName, objectInstance.SaveAsXml()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement CreateObjectRoot(object rootInstance, string rootName)
        {
            // The full name stored here is what ReadStorable and LoadStorable later resolve within
            // the storable type's own assembly.
            return new XElement(rootName, new XAttribute("Type", rootInstance.GetType().FullName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendGeoColor(this XElement rootElement, string objectName, GeoColor color)
        {
            if (color != null)
            {
                // No element is written for null, and ReadGeoColor then returns null.
                rootElement.Add(new XElement(objectName) { Value = GeoColor.ToHex(color) });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendEncoding(this XElement rootElement, string objectName, Encoding encoding)
        {
            if (encoding != null)
            {
                // WebName is the lowercase name of the encoding, for example "utf-8", which
                // ReadEncoding resolves through Encoding.GetEncoding.
                rootElement.Add(new XElement(objectName) { Value = encoding.WebName });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendUri(this XElement rootElement, string objectName, Uri uri)
        {
            if (uri != null)
            {
                // No element is written for null, so ReadUri returns null; the text is the Uri's
                // display form.
                rootElement.Add(new XElement(objectName) { Value = uri.ToString() });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendObjectWithBinaryFormatter(this XElement rootElement, string objectName, object obj)
        {
            // Nothing is appended for a null object, and ReadObjectWithBinaryFormatter then
            // returns the default of T.
            var binaryFormatter = new BinaryFormatter();
            if (obj != null)
            {
                using (var mem = new MemoryStream())
                {
                    // The serialized bytes are base64-encoded so they can sit in element text.
                    binaryFormatter.Serialize(mem, obj);
                    string xml = Convert.ToBase64String(mem.ToArray());
                    rootElement.Add(new XElement(objectName) { Value = xml });
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendTimeSpan(this XElement rootElement, string objectName, TimeSpan timeSpan)
        {
            // Written as a tick count in invariant digits for ReadTimeSpan to parse back.
            rootElement.Add(new XElement(objectName) { Value = timeSpan.Ticks.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendVersion(this XElement rootElement, string objectName, Version version)
        {
            if (version != null)
            {
                rootElement.Add(new XElement(objectName) { Value = version.ToString() });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendBoolean(this XElement rootElement, string objectName, bool value)
        {
            // Always written, so ReadBoolean can count on the element being present.
            rootElement.Add(new XElement(objectName) { Value = value.ToString() });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendByte(this XElement rootElement, string objectName, byte value)
        {
            // Always written, matching ReadByte, which throws when the element is missing.
            rootElement.Add(new XElement(objectName) { Value = value.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendInt(this XElement rootElement, string objectName, int value)
        {
            rootElement.Add(new XElement(objectName) { Value = value.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendUInt(this XElement rootElement, string objectName, uint value)
        {
            rootElement.Add(new XElement(objectName) { Value = value.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendFloat(this XElement rootElement, string objectName, float value)
        {
            // The invariant culture keeps the decimal point a period, so ReadFloat parses the text
            // the same way under any locale.
            rootElement.Add(new XElement(objectName) { Value = value.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendFloatArray(this XElement rootElemnt, string objectName, float[] value)
        {
            if (value != null)
            {
                var builder = new StringBuilder();

                // Values are joined with commas and no trailing separator; for example {1.5, 2}
                // gives "1.5,2" and an empty array gives an empty element.
                for (int i = 0; i < value.Length; i++)
                {
                    float v = value[i];
                    builder.Append(v.ToString(CultureInfo.InvariantCulture));
                    if (i != value.Length - 1)
                    {
                        builder.Append(",");
                    }
                }

                string str = builder.ToString();

                rootElemnt.Add(new XElement(objectName) { Value = str });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendDoubleNullable(this XElement rootElement, string objectName, double? value)
        {
            // Skipping a null value leaves no element, which ReadDoubleNullable maps back to null.
            if (value.HasValue)
            {
                rootElement.Add(new XElement(objectName) { Value = value.Value.ToString(CultureInfo.InvariantCulture) });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendDouble(this XElement rootElement, string objectName, double value)
        {
            // Always written, matching ReadDouble, which throws when the element is missing.
            rootElement.Add(new XElement(objectName) { Value = value.ToString(CultureInfo.InvariantCulture) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendEnum(this XElement rootElement, string objectName, Enum enumValue)
        {
            // Writes the enum name, or a comma-separated list of names for combined flags, which
            // ReadEnum parses.
            rootElement.Add(new XElement(objectName) { Value = enumValue.ToString() });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendText(this XElement rootElement, string objectName, string text)
        {
            // Empty strings are skipped as well as null, so an empty string reads back as null.
            if (!string.IsNullOrEmpty(text))
            {
                rootElement.Add(new XElement(objectName) { Value = text });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AppendEnumerable<T>(this XElement rootElement, string objectName, IEnumerable<T> items, Func<T, XElement> getItemFunc)
        {
            // The container is added before the items and even when the sequence is empty, so
            // ReadCollection can always find it.
            var objectElement = new XElement(objectName);
            rootElement.Add(objectElement);
            items.ForEach(item =>
                {
                    // With no item function the container stays empty rather than failing.
                    if (getItemFunc != null)
                    {
                        objectElement.Add(getItemFunc(item));
                    }
                });
        }

        #endregion // XElement Writer Extensions

        #region Implementation Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static GeoColor LoadGeoColor(XElement element)
        {
            // Item reader for ReadCollection, pairing with SaveGeocolor.
            return GeoColor.FromHex(element.Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement SaveGeocolor(GeoColor color)
        {
            // Every item goes in an element named "Item"; ReadCollection reads children regardless
            // of their names.
            return new XElement("Item") { Value = GeoColor.ToHex(color) };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string LoadText(XElement element)
        {
            // Item reader for ReadCollection that returns the element text unchanged, pairing with
            // SaveText.
            return element.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement SaveText(string text)
        {
            // Pairs with LoadText; unlike AppendText, an empty string still produces an element.
            return new XElement("Item") { Value = text };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static T LoadStorable<T>(XElement element)
            where T : IStorable
        {
            // Resolves the concrete class the same way as the default path of ReadStorable, so the
            // element must carry the Type attribute.
            var storable = (T)Activator.CreateInstance(typeof(T).Assembly.GetType(element.Attribute("Type").Value));
            storable.LoadFromXml(element);
            return storable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement SaveStorable(IStorable item)
        {
            // Item writer for AppendEnumerable; the element returned is the item's own root, which
            // LoadStorable reads back directly.
            return item.SaveAsXml();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static XElement SaveStringKeyValuePair(KeyValuePair<string, string> item)
        {
            // Key and value are stored as attributes of one "Item" element; a null value makes the
            // XAttribute constructor throw.
            return new XElement("Item", new XAttribute("Key", item.Key), new XAttribute("Value", item.Value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static KeyValuePair<string, string> LoadStringKeyValuePair(XElement item)
        {
            // Throws if either attribute is missing, so it only reads elements in the form
            // SaveStringKeyValuePair writes.
            return new KeyValuePair<string, string>(item.Attribute("Key").Value, item.Attribute("Value").Value);
        }

        #endregion // Implementation Methods
    }
}
