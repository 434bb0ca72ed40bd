using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// Represents an information about GetCapabilities document response.
    /// </summary>
    internal class WmsCapabilitiesInfo {
        #region "Fields"

        private System.Xml.Linq.XDocument document;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsCapabilitiesInfo"/> class.
        /// </summary>
        public WmsCapabilitiesInfo() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WmsCapabilitiesInfo"/> class.
        /// </summary>
        /// <param name="capabilitiesRequestUrl">The capabilities request URL.</param>
        public WmsCapabilitiesInfo(Uri capabilitiesRequestUrl) {
            // The address is reduced to its absolute form before the GetCapabilities query is
            // added, so it must be an absolute URI.
            string baseUrl = capabilitiesRequestUrl.AbsoluteUri;
            string fullUrl = WmsCapabilitiesInfo.BuildCapabilitiesRequestAddress(baseUrl);
            this.document = WmsCapabilitiesInfo.LoadDocument(fullUrl);
            this.Init();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="WmsCapabilitiesInfo"/> class with a specified <see cref="XDocument"/>.
        /// </summary>
        /// <param name="document">The <see cref="XDocument"/> containing capabilities info.</param>
        public WmsCapabilitiesInfo(XDocument document) {
            // The document is kept as given and read at once. Its root must carry the Service and
            // Capability children.
            this.document = document;
            this.Init();
        }
        #endregion

        #region "Properties"

        /// <summary>
        /// Gets version of the wms service.
        /// </summary>
        public Version Version { get; private set; }
        /// <summary>
        /// Gets service description.
        /// </summary>
        public WmsServiceInfo Service { get; private set; }
        /// <summary>
        /// Gets service capabilities desription.
        /// </summary>
        public WmsCapabilityInfo Capability { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Loads capabilities from the specified uri.
        /// </summary>
        /// <param name="capabilitiesRequestUrl">The capabilities request URL.</param>
        /// <returns>WmsCapabilitiesInfo.</returns>
        public static WmsCapabilitiesInfo LoadWmsCapabilities(Uri capabilitiesRequestUrl) {
            // This performs the same fetch as the Uri constructor, then builds the result from the
            // loaded document.
            string baseUrl = capabilitiesRequestUrl.AbsoluteUri;
            string fullUrl = WmsCapabilitiesInfo.BuildCapabilitiesRequestAddress(baseUrl);
            XDocument document = WmsCapabilitiesInfo.LoadDocument(fullUrl);
            return LoadWmsCapabilities(document);
        }

        public static WmsCapabilitiesInfo LoadWmsCapabilities(XDocument document) {
            WmsCapabilitiesInfo info = new WmsCapabilitiesInfo(document);
            info.Init();
            return info;
        }

        /// <summary>
        /// Build a capabilities request using the wms GetCapabilities syntax.
        /// </summary>
        /// <param name="capabilitiesBase">Endpoint url of the service</param>
        /// <returns>GetCapabilities request</returns>
        public static string BuildCapabilitiesRequestAddress(string capabilitiesBase) {
            // Both keys are always appended unless the query already carries the same pair, so a
            // caller's own parameters are kept.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["SERVICE"] = "WMS";
            parameters["REQUEST"] = "GETCAPABILITIES";
            UriBuilder builder = new UriBuilder(capabilitiesBase);
            // UriBuilder.Query returns the existing query with its leading "?", which stays at the
            // front of the rebuilt string.
            string uri = builder.Query;
            if (!string.IsNullOrEmpty(uri)) {
                // A separator is added only when a query already exists, so the new pairs never
                // start with "&".
                uri += "&";
            }
            foreach (string key in parameters.Keys) {
                // The pair is uppercased so the check below ignores case. For example,
                // "service=wms" in the query counts as already present.
                string item = string.Format("{0}={1}", key, parameters[key]).ToUpperInvariant();
                if (!uri.ToUpperInvariant().Contains(item)) {
                    uri += string.Format("{0}&", item);
                }
            }
            // The trailing "&" left by the loop is removed before the query is put back.
            builder.Query = uri.TrimEnd('&');
            return builder.ToString();
        }

        private static XDocument LoadDocument(string url) {
            // DTD declarations are skipped rather than rejected, so documents that carry a DOCTYPE
            // still load.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            using (XmlReader reader = XmlReader.Create(url, settings)) {
                return XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init() {
            // The version attribute is optional. Without it Version stays null and the empty
            // namespace is used.
            string version = this.document.Root.Attribute("version")?.Value;
            if (!string.IsNullOrEmpty(version)) this.Version = Version.Parse(version);
            XNamespace defaultNs = string.Empty;
            // Only version 1.3 documents qualify their elements with the WMS namespace. Any other
            // version, or none, is read with unqualified names.
            if (this.Version != null && this.Version.Major == 1 && this.Version.Minor == 3) {
                defaultNs = "http://www.opengis.net/wms";
            }
            XNamespace xlinkNs = "http://www.w3.org/1999/xlink";
            XNamespace xsiNs = "http://www.w3.org/2001/XMLSchema-instance";
            IDictionary<string, XNamespace> namespaces = new Dictionary<string, XNamespace>();
            // Every Init method below reads the element namespace from the "sm" key, so that key
            // must always be set.
            namespaces["sm"] = defaultNs;
            namespaces["xlink"] = xlinkNs;
            namespaces["xsi"] = xsiNs;
            // A missing Service or Capability element leaves that property null rather than
            // failing.
            XElement serviceWms = document.Root.Element(defaultNs + "Service");
            if (serviceWms != null) {
                this.Service = new WmsServiceInfo();
                this.Service.Init(serviceWms, namespaces);
            }
            XElement capabilityWms = document.Root.Element(defaultNs + "Capability");
            if (capabilityWms != null) {
                this.Capability = new WmsCapabilityInfo();
                this.Capability.Init(capabilityWms, namespaces);
            }
        }

        #endregion
    }
}
