using System.Collections.Generic;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// Represents a contract information used in Capabilities response.
    /// </summary>
    internal class WmsContractInfo {
        #region "Properties"
        /// <summary>
        /// Gets the telephone number used for voice.
        /// </summary>
        /// <value>The voice telephone.</value>
        public string VoiceTelephone { get; private set; }
        /// <summary>
        /// Gets the facsimile telephone number.
        /// </summary>
        /// <value>The facsimile telephone.</value>
        public string FacsimileTelephone { get; private set; }
        /// <summary>
        /// Gets the email address of primary contact.
        /// </summary>
        /// <value>The electronic mail address.</value>
        public string ElectronicMailAddress { get; private set; }
        /// <summary>
        /// Gets the info about primary contract address.
        /// </summary>
        /// <value>The primary contact address.</value>
        public WmsAddressInfo Address { get; private set; }
        /// <summary>
        /// Gets the primary person information.
        /// </summary>
        /// <value>The primary person.</value>
        public WmsPersonPrimaryInfo PersonPrimary { get; private set; }
        #endregion

        #region "Methods"


        /// <summary>
        /// Initializes the specified xml element and wms version.
        /// </summary>
        /// <param name="wms">The xml element containing info for contract.</param>
        /// <param name="namespaces">The namespaces relevant for the request map.</param>
        public void Init(XElement wms, IDictionary<string, XNamespace> namespaces) {
            // All contact elements are unqualified before WMS 1.3 and in the WMS namespace from
            // 1.3 on. The "sm" entry decides which.
            XNamespace defNamespace = namespaces["sm"];
            // The address block is named ContactAddress in the document. It becomes a nested
            // object only when present, otherwise Address stays null.
            XElement contractEl = wms.Element(defNamespace + "ContactAddress");
            if (contractEl != null) {
                this.Address = new WmsAddressInfo();
                this.Address.Init(contractEl, namespaces);
            }
            // Plain text fields map straight to element values. A missing element gives null and
            // never an empty string.
            this.ElectronicMailAddress = wms.Element(defNamespace + "ContactElectronicMailAddress")?.Value;
            this.FacsimileTelephone = wms.Element(defNamespace + "ContactFacsimileTelephone")?.Value;
            // The primary person block is optional like the address, and is parsed by its own Init
            // with the same namespace map.
            XElement personEl = wms.Element(defNamespace + "ContactPersonPrimary");
            if (personEl != null) {
                this.PersonPrimary = new WmsPersonPrimaryInfo();
                this.PersonPrimary.Init(personEl, namespaces);
            }
            this.VoiceTelephone = wms.Element(defNamespace + "ContactVoiceTelephone")?.Value;
        }

        #endregion
    }
}
