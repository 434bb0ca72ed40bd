using System.Collections.Generic;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// Represents information about address used in Capabilitities response.
    /// </summary>
    internal class WmsAddressInfo {
        /// <summary>
        /// Gets address.
        /// </summary>
        /// <value>The address.</value>
        public string Address { get; private set; }

        /// <summary>
        /// Gets a type of address.
        /// </summary>
        /// <value>The type of the address.</value>
        public string AddressType { get; private set; }

        /// <summary>
        /// Gets a city.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; private set; }

        /// <summary>
        /// Gets the country.
        /// </summary>
        /// <value>The country.</value>
        public string Country { get; private set; }

        /// <summary>
        /// Gets the postcode for a country.
        /// </summary>
        /// <value>The postcode.</value>
        public string Postcode { get; private set; }

        /// <summary>
        /// Gets the state or province.
        /// </summary>
        /// <value>The state or province.</value>
        public string StateOrProvince { get; private set; }

        /// <summary>
        /// Initializes this instance with specified xml element, instance and namespaces.
        /// </summary>
        /// <param name="wms">The element in xml document with WmsAddressInfo type element.</param>
        /// <param name="namespaces">The namespaces relevant for the request map.</param>
        public void Init(XElement wms, IDictionary<string, XNamespace> namespaces) {
            // Every child is looked up in the "sm" namespace, which is empty before WMS 1.3 and
            // the WMS namespace from 1.3 on, so the same lookups serve both versions.
            XNamespace defNamespace = namespaces["sm"];
            // Each field is optional. A missing element leaves its property null instead of
            // failing.
            this.Address = wms.Element(defNamespace + "Address")?.Value;
            this.AddressType = wms.Element(defNamespace + "AddressType")?.Value;
            this.City = wms.Element(defNamespace + "City")?.Value;
            this.Country = wms.Element(defNamespace + "Country")?.Value;
            // The element name is "PostCode" with a capital C. The lookup is case-sensitive, so
            // "Postcode" would never match.
            this.Postcode = wms.Element(defNamespace + "PostCode")?.Value;
            this.StateOrProvince = wms.Element(defNamespace + "StateOrProvince")?.Value;
        }

    }
}
