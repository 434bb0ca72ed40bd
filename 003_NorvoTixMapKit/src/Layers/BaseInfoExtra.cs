/*
 * Picks one of five embedded XML resources by a case-insensitive name, runs an XPath query over it
 * and keeps the matching elements for lookup by attribute value. The constructor stores the name
 * and path, then calls _InitXmlDoc, so NodeList and ExtraXmlNode see the elements selected at
 * construction; a false result from that load makes the constructor throw.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Resources;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class BaseInfoExtra
    {
        #region Constructors and Destructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BaseInfoExtra(string baseInfoFile, string xmlPath)
        {
            this.baseInfoFile = baseInfoFile;
            this.xmlPath = xmlPath;
            // Attached to the Resources type whose byte properties supply the XML documents.
            manager = new ResourceManager(typeof(NorvoTix.MapKit.Layers.Resources));

            if (!_InitXmlDoc())
            {
                throw new XmlException("Xml node list is not loaded.");
            }
        }

        #endregion


        #region Properties

        internal List<XElement> NodeList
        {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return list; }
        }

        #endregion

        
        #region Private Functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FileExists()
        {
            bool ret = false;
            // Treats baseInfoFile as a file path on disk, whereas _InitXmlDoc treats the same
            // value as a resource name.
            if (System.IO.File.Exists(baseInfoFile))
            {
                ret = true;
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool _InitXmlDoc()
        {
            bool ret = false;
            byte[] docByte = null;
            // Names are upper-cased before comparing, so "datums" or "Datums" both select
            // Resources.Datums.
            if (string.Equals(baseInfoFile.ToUpperInvariant(), "PROJ"))
            {
                docByte = Resources.Proj;
            }
            else if (string.Equals(baseInfoFile.ToUpperInvariant(), "DATUMS"))
            {
                docByte = Resources.Datums;
            }
            else if (string.Equals(baseInfoFile.ToUpperInvariant(), "ELLPS"))
            {
                docByte = Resources.Ellps;
            }
            else if (string.Equals(baseInfoFile.ToUpperInvariant(), "MERIDIANS"))
            {
                docByte = Resources.Meridians;
            }
            else if (string.Equals(baseInfoFile.ToUpperInvariant(), "UNIT"))
            {
                docByte = Resources.Unit;
            }
            
            // An empty byte array is handled like an unknown name, and no document is parsed from
            // it.
            if (docByte != null && docByte.Length != 0)
            {
                using (MemoryStream ms = new MemoryStream(docByte))
                {
                    doc = XDocument.Load(ms);
                    ms.Close();
                }
            }
            // Elements matching xmlPath are kept in document order for later lookups.
            list = doc.XPathSelectElements(xmlPath).ToList<XElement>();

            if (list != null)
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        #region some Functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal XElement ExtraXmlNode(string xmlKeyField, string xmlKeyWord)
        {
            XElement node = null;
            foreach(XElement element in list)
            {
                // The loop does not stop at the first match, so when several elements carry the
                // same attribute value the last one is returned; the comparison is case-sensitive
                // and null comes back when none match.
                if (element.Attribute(xmlKeyField).Value == xmlKeyWord)
                     node = element;
            }
            return node;
        }
        #endregion

        #region Fileds
        
        private string baseInfoFile;
        private string xmlPath;
        private ResourceManager manager;
        private XDocument doc;
        /// <summary>
        /// Filled once by _InitXmlDoc during construction.
        /// </summary>
        private List<XElement> list;
        #endregion
    }
}
