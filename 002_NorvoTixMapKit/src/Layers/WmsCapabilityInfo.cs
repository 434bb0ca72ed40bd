using System.Collections.Generic;
using System.Xml.Linq;
using System;

namespace NorvoTix.MapKit.Layers {
    /// <summary>
    /// Represents a service capability info.
    /// </summary>
    internal class WmsCapabilityInfo {
        #region "Properties"

        /// <summary>
        /// Gets the layer info.
        /// </summary>
        /// <value>The layer information.</value>
        public WmsLayerInfo Layer { get; private set; }
        /// <summary>
        /// Gets the get map request.
        /// </summary>
        /// <value>The get map request.</value>
        public WmsRequestInfo GetMap { get; private set; }
        /// <summary>
        /// Gets the get feature info request.
        /// </summary>
        /// <value>The get feature information request.</value>
        public WmsRequestInfo GetFeatureInfo { get; private set; }
        /// <summary>
        /// Gets the get capabilities request.
        /// </summary>
        /// <value>The get capabilities request.</value>
        public WmsRequestInfo GetCapabilities { get; private set; }
        #endregion

        #region "Methods"

        /// <summary>
        /// Every lookup uses the namespace stored under "sm", so the caller must always supply that
        /// key.
        /// </summary>
        public void Init(XElement wms, IDictionary<string, XNamespace> namespaces) {
            XNamespace defWms = namespaces["sm"];
            // The Request element is the only mandatory part. Without it no operation can be
            // described, so parsing stops with a FormatException.
            XElement request = wms.Element(defWms + "Request");
            if (request == null) throw new FormatException("Wms capabilities do not contains request information.");
            // Each operation is optional. An operation that is absent leaves its property null, so
            // callers must check before use.
            XElement mapWms = request.Element(defWms + "GetMap");
            if (mapWms != null) {
                this.GetMap = new WmsRequestInfo();
                this.GetMap.Init(mapWms, namespaces);
            }
            XElement featureWms = request.Element(defWms + "GetFeatureInfo");
            if (featureWms != null) {
                this.GetFeatureInfo = new WmsRequestInfo();
                this.GetFeatureInfo.Init(featureWms, namespaces);
            }
            XElement capabilitiesfWms = request.Element(defWms + "GetCapabilities");
            if (capabilitiesfWms != null) {
                this.GetCapabilities = new WmsRequestInfo();
                this.GetCapabilities.Init(capabilitiesfWms, namespaces);
            }
            // Only the first top-level Layer is read. Nested layers are handled by
            // WmsLayerInfo.Init.
            XElement layerInfo = wms.Element(defWms + "Layer");
            if (layerInfo != null) {
                // The layer is read after the requests, so a FormatException about the Request
                // element is raised before any layer parsing starts.
                this.Layer = new WmsLayerInfo();
                this.Layer.Init(layerInfo, namespaces);
            }
        }

        #endregion
    }
}
