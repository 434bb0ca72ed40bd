namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Holds one bounding box read from a single XML element: four coordinates plus an optional
	/// coordinate system identifier, all set only through Parse.
	/// </summary>
	internal class WmsBboxInfo {
		public string Crs {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public double MinX {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public double MaxX {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public double MinY {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public double MaxY {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Reads the CRS or SRS identifier and the four coordinate attributes of the element passed
		/// in. The namespaces map is accepted so that every nested parser has the same call shape.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void Parse (global::System.Xml.Linq.XElement bboxElement, global::System.Collections.Generic.IDictionary<string, global::System.Xml.Linq.XNamespace> namespaces)
		{
			// Crs comes from the "CRS" attribute, or the older "SRS" one, and is null when both are
			// absent. This does not stop the coordinates from being read.
			Crs = bboxElement.Attribute ("CRS")?.Value ?? bboxElement.Attribute ("SRS")?.Value;
			// If an attribute is missing, its value is null and double.Parse throws
			// ArgumentNullException; a non-numeric value throws FormatException. Either one ends
			// the enclosing layer parse. The invariant format means "12.5" always parses with a
			// dot, whatever the device culture is.
			MinX = double.Parse (bboxElement.Attribute ("minx")?.Value, global::System.Globalization.NumberFormatInfo.InvariantInfo);
			MinY = double.Parse (bboxElement.Attribute ("miny")?.Value, global::System.Globalization.NumberFormatInfo.InvariantInfo);
			MaxX = double.Parse (bboxElement.Attribute ("maxx")?.Value, global::System.Globalization.NumberFormatInfo.InvariantInfo);
			MaxY = double.Parse (bboxElement.Attribute ("maxy")?.Value, global::System.Globalization.NumberFormatInfo.InvariantInfo);
		}

	}

}
namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Entry point for reading a capabilities XML document. It loads the document from a server URL
	/// or takes one already loaded, then fills Version, Service and Capability from the root
	/// element.
	/// </summary>
	internal class WmsCapabilitiesInfo {
		/// <summary>
		/// Document root that the private Parse reads; only the constructors that take a URI or a
		/// document set it.
		/// </summary>
		private global::System.Xml.Linq.XDocument rootDocument;
		/// <summary>
		/// Leaves rootDocument and every property unset, so calling Parse on such an instance would
		/// fail at rootDocument.Root.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WmsCapabilitiesInfo ()
			: base ()
		{
		}

		/// <summary>
		/// Builds the GetCapabilities request URL, fetches and parses the XML at once, and fills
		/// the properties, so network or XML errors surface from this constructor. A null serverUri
		/// throws NullReferenceException at AbsoluteUri.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WmsCapabilitiesInfo (global::System.Uri serverUri)
		{
			string uri = GetCapabilitiesUri (serverUri.AbsoluteUri);
			this.rootDocument = LoadDocument (uri);
			Parse ();
		}

		/// <summary>
		/// Parses the given document straight away; a document with no root element fails in Parse.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WmsCapabilitiesInfo (global::System.Xml.Linq.XDocument rootDoc)
		{
			this.rootDocument = rootDoc;
			Parse ();
		}

		/// <summary>
		/// Stays null when the root has no "version" attribute or it is empty; that also selects
		/// the empty XML namespace in Parse.
		/// </summary>
		public global::System.Version Version {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Null when the root has no Service element in the selected namespace.
		/// </summary>
		public global::NorvoTix.MapKit.Layers.WmsServiceInfo Service {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsCapabilityInfo Capability {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Same flow as the Uri constructor: build the request URL, load it with LoadDocument, then
		/// hand the document to the XDocument overload.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static global::NorvoTix.MapKit.Layers.WmsCapabilitiesInfo Parse (global::System.Uri serverUri)
		{
			return WmsCapabilitiesInfo.Parse (LoadDocument (WmsCapabilitiesInfo.GetCapabilitiesUri (serverUri.AbsoluteUri)));
		}

		/// <summary>
		/// The constructor already runs the instance Parse on rootDoc, and Parse is then called
		/// once more on the same instance before it is returned.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static global::NorvoTix.MapKit.Layers.WmsCapabilitiesInfo Parse (global::System.Xml.Linq.XDocument rootDoc)
		{
			WmsCapabilitiesInfo wmsCapabilitiesInfo = new WmsCapabilitiesInfo (rootDoc);
			wmsCapabilitiesInfo.Parse ();
			return wmsCapabilitiesInfo;
		}

		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static string GetCapabilitiesUri (string absUri)
		{
			global::System.Collections.Generic.Dictionary<string, string> dictionary = new global::System.Collections.Generic.Dictionary<string, string> ();
			dictionary ["SERVICE"] = "WMS";
			dictionary ["REQUEST"] = "GETCAPABILITIES";
			global::System.UriBuilder uriBuilder = new global::System.UriBuilder (absUri);
			// UriBuilder.Query returns the query with its leading '?', so it is stripped before
			// new pairs are appended and the query is set again.
			string str = uriBuilder.Query.TrimStart ('?');
			// Adds a separator only when there are existing parameters, so an empty query does not
			// start with '&'.
			if (!string.IsNullOrEmpty (str)) {
				str += "&";
			}
			foreach (string key in dictionary.Keys) {
				// Both the pair and the current query are upper-cased, so the check ignores case.
				// It is a substring test: any existing text that contains "SERVICE=WMS" counts as
				// present.
				string keyValue = string.Format ("{0}={1}", key, dictionary [key]).ToUpperInvariant ();
				if (!str.ToUpperInvariant ().Contains (keyValue)) {
					str += string.Format ("{0}&", keyValue);
				}
			}
			// Each appended pair ends with '&'; trimming removes the final one. With no existing
			// query and both pairs added, "SERVICE=WMS&REQUEST=GETCAPABILITIES&" becomes
			// "SERVICE=WMS&REQUEST=GETCAPABILITIES".
			uriBuilder.Query = str.TrimEnd (new char[] { '&' });
			string uri = uriBuilder.ToString();
			return uri;
		}

		/// <summary>
		/// XmlReader.Create resolves the URI itself, fetching it over the network or from a file,
		/// and the whole document is read into memory before return.
		/// </summary>
		private static global::System.Xml.Linq.XDocument LoadDocument (string uri)
		{
			global::System.Xml.XmlReaderSettings settings = new global::System.Xml.XmlReaderSettings ();
			// With Ignore, a DOCTYPE declaration is skipped instead of making the reader throw, as
			// the default Prohibit setting does.
			settings.DtdProcessing = global::System.Xml.DtdProcessing.Ignore;
			settings.IgnoreWhitespace = true;
			// XDocument.Load reads the reader to the end, so disposing the reader afterwards
			// leaves the returned document complete.
			using (global::System.Xml.XmlReader reader = global::System.Xml.XmlReader.Create (uri, settings)) {
				return global::System.Xml.Linq.XDocument.Load (reader);
			}
		}

		/// <summary>
		/// Reads the version first, because it decides the XML namespace used for every element
		/// lookup below and in all nested parsers.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Parse ()
		{
			// A version string Version.Parse cannot handle, such as "1.3-beta", throws here and
			// ends the whole parse.
			string value = this.rootDocument.Root.Attribute ("version")?.Value;
			if (!string.IsNullOrEmpty (value)) {
				Version = global::System.Version.Parse (value);
			}
			global::System.Xml.Linq.XNamespace xmlns = string.Empty;
			// Only a 1.x version with minor number 3 (for example "1.3.0") uses the qualified
			// namespace. Any other version, or none, matches elements with no namespace, such as
			// "1.1.1" documents.
			if (Version != null && Version.Major == 1 && Version.Minor == 3) {
				xmlns = "http://www.opengis.net/wms";
			}
			global::System.Xml.Linq.XNamespace xNamespace = "http://www.w3.org/1999/xlink";
			global::System.Xml.Linq.XNamespace xNamespace2 = "http://www.w3.org/2001/XMLSchema-instance";
			// Shared lookup passed down the parser tree. The nested parsers read "sm" as the
			// element namespace, so this key must always be set. The xlink and xsi entries are
			// there for parsers that need attribute namespaces.
			global::System.Collections.Generic.IDictionary<string, global::System.Xml.Linq.XNamespace> namespaces = new global::System.Collections.Generic.Dictionary<string, global::System.Xml.Linq.XNamespace> ();
			namespaces ["sm"] = xmlns;
			namespaces ["xlink"] = xNamespace;
			namespaces ["xsi"] = xNamespace2;
			// Service and Capability are both optional; each stays null when its element is
			// absent. Only the first matching direct child of the root is read.
			global::System.Xml.Linq.XElement xElement = this.rootDocument.Root.Element (xmlns + "Service");
			if (xElement != null) {
				this.Service = new WmsServiceInfo ();
				Service.Parse (xElement, namespaces);
			}
			global::System.Xml.Linq.XElement xElement2 = this.rootDocument.Root.Element (xmlns + "Capability");
			if (xElement2 != null) {
				this.Capability = new WmsCapabilityInfo ();
				Capability.Parse (xElement2, namespaces);
			}
		}

	}

}
namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Reads the Capability section: the three request descriptions and the top-level layer tree.
	/// </summary>
	internal class WmsCapabilityInfo {
		public global::NorvoTix.MapKit.Layers.WmsLayerInfo Layer {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsRequestInfo GetMap {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsRequestInfo GetFeatureInfo {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsRequestInfo GetCapabilities {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// The namespace comes from the shared map; a map without "sm" throws KeyNotFoundException
		/// here.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Parse (global::System.Xml.Linq.XElement tmpCapabilityElement, global::System.Collections.Generic.IDictionary<string, global::System.Xml.Linq.XNamespace> namespaces)
		{

			global::System.Xml.Linq.XNamespace xNamespace = namespaces ["sm"];
			global::System.Xml.Linq.XElement xElement = tmpCapabilityElement.Element (xNamespace + "Request");

			// Request is the only required child. Without it the parse fails with FormatException,
			// and that exception propagates out of the WmsCapabilitiesInfo constructor.
			if (xElement == null)
			{
				throw new global::System.FormatException ("Wms capabilities do not contains request information.");
			}
			// Each request type is optional; its property stays null when the server does not list
			// that operation.
			global::System.Xml.Linq.XElement xElement2 = xElement.Element (xNamespace + "GetMap");
			if (xElement2 != null) {
				GetMap = new WmsRequestInfo ();
				GetMap.Parse (xElement2, namespaces);
			}
			global::System.Xml.Linq.XElement xElement3 = xElement.Element (xNamespace + "GetFeatureInfo");
			if (xElement3 != null) {
				GetFeatureInfo = new WmsRequestInfo ();
				GetFeatureInfo.Parse (xElement3, namespaces);
			}
			global::System.Xml.Linq.XElement xElement4 = xElement.Element (xNamespace + "GetCapabilities");
			if (xElement4 != null) {
				GetCapabilities = new WmsRequestInfo ();
				GetCapabilities.Parse (xElement4, namespaces);
			}
			// Element returns only the first direct Layer child. Any further top-level Layer
			// siblings are not read, while nested layers are read recursively by WmsLayerInfo.
			global::System.Xml.Linq.XElement xElement5 = tmpCapabilityElement.Element (xNamespace + "Layer");
			if (xElement5 != null) {
				this.Layer = new WmsLayerInfo ();
				Layer.Parse (xElement5, namespaces);
			}
		}

	}

}
namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// Holds contact details from one element: three text fields plus optional address and
	/// primary-person objects, each parsed by its own class.
	/// </summary>
	internal class WmsContractInfo {
        public string VoiceTelephone {
            [System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
            [System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
        }

		public string FacsimileTelephone {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public string ElectronicMailAddress {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsAddressInfo Address {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::NorvoTix.MapKit.Layers.WmsPersonPrimaryInfo PersonPrimary {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Every child is optional. Missing text elements give null and missing sub-elements leave
		/// their objects null, so callers must check before using them.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Parse (global::System.Xml.Linq.XElement contractInfoElement, global::System.Collections.Generic.IDictionary<string, global::System.Xml.Linq.XNamespace> namespaces)
		{
			global::System.Xml.Linq.XNamespace xNamespace = namespaces ["sm"];
			global::System.Xml.Linq.XElement xElement = contractInfoElement.Element (xNamespace + "ContactAddress");
			if (xElement != null) {
				Address = new WmsAddressInfo ();
				Address.Parse (xElement, namespaces);
			}
			// Value joins all the text inside the element, and the "?." yields null instead of
			// throwing when the element is missing.
			ElectronicMailAddress = contractInfoElement.Element (xNamespace + "ContactElectronicMailAddress")?.Value;
			FacsimileTelephone = contractInfoElement.Element (xNamespace + "ContactFacsimileTelephone")?.Value;
			global::System.Xml.Linq.XElement xElement2 = contractInfoElement.Element (xNamespace + "ContactPersonPrimary");
			if (xElement2 != null) {
				PersonPrimary = new WmsPersonPrimaryInfo ();
				PersonPrimary.Parse (xElement2, namespaces);
			}
			VoiceTelephone = contractInfoElement.Element (xNamespace + "ContactVoiceTelephone")?.Value;
		}

	}

}
namespace NorvoTix.MapKit.Layers {
	/// <summary>
	/// One node of the layer tree. Each instance keeps its own direct children's data, and the
	/// Layers collection holds fully parsed child nodes.
	/// </summary>
	internal class WmsLayerInfo {
		public string Name {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public string Title {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public string Abstract {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Kept as the raw attribute string (null when absent) and not converted to a boolean.
		/// </summary>
		public string Querable {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Crss and Srss are filled separately from CRS and SRS elements, so a document uses one or
		/// both depending on which element names it contains.
		/// </summary>
		public global::System.Collections.ObjectModel.Collection<string> Crss {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::System.Collections.ObjectModel.Collection<string> Srss {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::System.Collections.ObjectModel.Collection<string> Keywords {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::System.Collections.ObjectModel.Collection<global::NorvoTix.MapKit.Layers.WmsStyleInfo> Styles {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::System.Collections.ObjectModel.Collection<global::NorvoTix.MapKit.Layers.WmsLayerInfo> Layers {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		public global::System.Collections.ObjectModel.Collection<global::NorvoTix.MapKit.Layers.WmsBboxInfo> Bboxes {
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get;
			[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set;
		}

		/// <summary>
		/// Every collection is created up front, so after construction they are empty and never
		/// null, and Parse can add to them without checks.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WmsLayerInfo ()
        {
            this.Crss = new System.Collections.ObjectModel.Collection<string>();
            this.Srss = new System.Collections.ObjectModel.Collection<string>();
            this.Keywords = new System.Collections.ObjectModel.Collection<string>();
            this.Styles = new System.Collections.ObjectModel.Collection<WmsStyleInfo>();
            this.Bboxes = new System.Collections.ObjectModel.Collection<WmsBboxInfo>();
            this.Layers = new System.Collections.ObjectModel.Collection<WmsLayerInfo>();
        }

		/// <summary>
		/// Fills this node from the direct children of layerElement, then recurses into each child
		/// Layer element. The result is a tree as deep as the XML, built depth-first in document
		/// order. Values from a parent, such as its CRS list or bounding boxes, are not copied into
		/// children.
		/// </summary>
		[System.Runtime.CompilerServices. MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Parse (global::System.Xml.Linq.XElement layerElement, global::System.Collections.Generic.IDictionary<string, global::System.Xml.Linq.XNamespace> namespaces)
		{

			global::System.Xml.Linq.XNamespace xNamespace = namespaces ["sm"];
			// Name, Title and Abstract are null when their elements are absent; a layer without
			// Name is still added to the tree.
			this.Name = layerElement.Element (xNamespace + "Name")?.Value;
			this.Title = layerElement.Element (xNamespace + "Title")?.Value;
			this.Abstract = layerElement.Element (xNamespace + "Abstract")?.Value;
			this.Querable = layerElement.Attribute ("queryable")?.Value;
			// Keywords are read only from Keyword elements inside KeywordList; Keyword elements
			// directly under the layer are not collected.
			global::System.Xml.Linq.XElement xElement = layerElement.Element (xNamespace + "KeywordList");
			if (xElement != null) {
				global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable = xElement.Elements (xNamespace + "Keyword");
				foreach (global::System.Xml.Linq.XElement item in enumerable) {
					Keywords.Add (item.Value);
				}
			}
			// Elements returns direct children only, so CRS entries of nested layers go into those
			// layers' own collections.
			global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable2 = layerElement.Elements (xNamespace + "CRS");
			foreach (global::System.Xml.Linq.XElement item2 in enumerable2) {
				Crss.Add (item2.Value);
			}
			global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable3 = layerElement.Elements (xNamespace + "SRS");
			foreach (global::System.Xml.Linq.XElement item3 in enumerable3) {
				Srss.Add (item3.Value);
			}
			// Each BoundingBox becomes its own WmsBboxInfo. A box missing any coordinate attribute
			// throws and aborts the parse of the whole document.
			global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable4 = layerElement.Elements (xNamespace + "BoundingBox");
			foreach (global::System.Xml.Linq.XElement item4 in enumerable4) {
				WmsBboxInfo wmsBboxInfo = new WmsBboxInfo ();
				wmsBboxInfo.Parse (item4, namespaces);
				Bboxes.Add (wmsBboxInfo);
			}
			global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable5 = layerElement.Elements (xNamespace + "Style");
			foreach (global::System.Xml.Linq.XElement item5 in enumerable5) {
				WmsStyleInfo wmsStyleInfo = new WmsStyleInfo ();
				wmsStyleInfo.Parse (item5, namespaces);
				Styles.Add (wmsStyleInfo);
			}
			// Each child layer gets a new instance and is parsed fully before the next sibling,
			// using the same namespace map so it matches the same element names.
			global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> enumerable6 = layerElement.Elements (xNamespace + "Layer");
			foreach (global::System.Xml.Linq.XElement item6 in enumerable6) {
				WmsLayerInfo wmsLayerInfo = new WmsLayerInfo ();
				wmsLayerInfo.Parse (item6, namespaces);
				this.Layers.Add (wmsLayerInfo);
			}
		}

	}

}
