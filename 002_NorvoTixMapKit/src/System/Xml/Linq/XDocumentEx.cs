/*
 * Adds file saving and a small path-based element query to XDocument; the query understands only
 * slash-separated element names, not full XPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Xml.Linq
{
    internal static class XDocumentEx
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Save(this XDocument doc, string filepath)
        {
            // An existing file is deleted and a missing directory created before writing.
            if (File.Exists(filepath))
                File.Delete(filepath);

            var directory = Path.GetDirectoryName(filepath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (var stream = File.Create(filepath))
            {
                doc.Save(stream);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<XElement> XPathSelectElements(this XDocument doc, string xpath)
        {
            var elementNames = xpath.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            var root = doc.Root;
            // The first name must equal the root's name; for "/map/layers/layer" the root must be
            // map, then the layer children of each layers child of the root are returned.
            if (root.Name != elementNames.First())
                return new List<XElement>();

            elementNames = elementNames.Skip(1).ToArray();
            return XPathSelectElements(new[] { root }, elementNames);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable<XElement> XPathSelectElements(this IEnumerable<XElement> elements, string[] elementNames)
        {
            if (!elementNames.Any())
            {
                return elements;
            }

            var name = elementNames.First();
            elementNames = elementNames.Skip(1).ToArray();
            // Each step keeps the children with the next name; SelectMany is deferred, so the tree
            // is only walked when the result is enumerated.
            return XPathSelectElements(elements.SelectMany(e => e.Elements(name)), elementNames);
        }
    }
}
