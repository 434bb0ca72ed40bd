/*
 * Holds the parts of a postal address read from an XML element whose child elements are in the
 * namespace registered under the key "sm".
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    internal class WmsAddressInfo
    {
        public string Address { get; private set; }

        public string AddressType { get; private set; }

        public string City { get; private set; }

        public string Country { get; private set; }

        public string Postcode { get; private set; }

        public string StateOrProvince { get; private set; }

        public void Parse(XElement addressElement, IDictionary<string, XNamespace> namespaces)
        {
            // The dictionary must hold an "sm" entry; each missing child element leaves its
            // property null through the null-conditional access.
            XNamespace sm = namespaces["sm"];
            this.Address = addressElement.Element(sm + "Address")?.Value;
            this.AddressType = addressElement.Element(sm + "AddressType")?.Value;
            this.City = addressElement.Element(sm + "City")?.Value;
            this.Country = addressElement.Element(sm + "Country")?.Value;
            // The element read here is named PostCode, with a capital C.
            this.Postcode = addressElement.Element(sm + "PostCode")?.Value;
            this.StateOrProvince = addressElement.Element(sm + "StateOrProvince")?.Value;
        }
    }
}
