/*
 * Turns parts of a WMS capabilities XML document into plain objects, one class per element kind:
 * legend URLs, online resources, contact person, request entries, service metadata and styles.
 * Each class has a Parse method that takes the element and a prefix-to-namespace map; the map must
 * hold an "sm" entry, and also an "xlink" entry where links are read. A parent parser creates a
 * child object only when the matching child element exists, and passes the same map down, so a
 * style fills its legend URL, which fills its online resource. Missing optional elements leave the
 * matching property null.
 */
namespace NorvoTix.MapKit.Layers
{
  #region 引用命名空间

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml.Linq;


  #endregion







  /// <summary>
  /// Holds the size, format and link read from one LegendURL element.
  /// </summary>
  class WmsLegendUrlInfo
  {
    public int Width { get; private set; }

    public int Height { get; private set; }

    public string Format { get; private set; }

    public WmsOnlineResourceInfo OnlineResource { get; private set; }

    public void Parse(XElement legendUrlElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];

      // The width and height attributes are required: a missing one throws NullReferenceException
      // and a non-integer value throws FormatException. InvariantInfo keeps parsing independent of
      // the current culture, so "256" always gives 256.
      this.Width = int.Parse(legendUrlElement.Attribute("width").Value, NumberFormatInfo.InvariantInfo);
      this.Height = int.Parse(legendUrlElement.Attribute("height").Value, NumberFormatInfo.InvariantInfo);
      this.Format = legendUrlElement.Element(smNs + "Format")?.Value;

      XElement onlineResourceElement = legendUrlElement.Element(smNs + "OnlineResource");
      if (onlineResourceElement != null)
      {
        OnlineResource = new WmsOnlineResourceInfo();
        OnlineResource.Parse(onlineResourceElement, namespaces);
      }
    }
  }

  class WmsOnlineResourceInfo
  {
    public string Href { get; private set; }

    /// <summary>
    /// Parse does not read Verb; the request parser sets it from the local name of the enclosing
    /// element, for example "Get" for a Get element.
    /// </summary>
    public string Verb { get; internal set; }

    public string Type { get; private set; }

    public void Parse(XElement onlineResourceElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];
      XNamespace xlinkNs = namespaces["xlink"];

      // Both values come from xlink-namespaced attributes, so an unqualified href attribute is not
      // picked up and Href stays null.
      this.Type = onlineResourceElement.Attribute(xlinkNs + "type")?.Value;
      this.Href = onlineResourceElement.Attribute(xlinkNs + "href")?.Value;
    }
  }

  class WmsPersonPrimaryInfo
  {
    public string Person { get; private set; }

    public string Organization { get; private set; }

    public void Parse(XElement personPrimaryElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];

      // The element name uses the "ContactOrganization" spelling, so a differently spelled element
      // is not matched.
      this.Organization = personPrimaryElement.Element(smNs + "ContactOrganization")?.Value;
      this.Person = personPrimaryElement.Element(smNs + "ContactPerson")?.Value;
    }
  }

  class WmsRequestInfo
  {
    public System.Collections.ObjectModel.Collection<string> Formats { get; private set; }

    public System.Collections.ObjectModel.Collection<WmsOnlineResourceInfo> OnlineResources { get; private set; }

    public WmsRequestInfo()
    {
      // The collections are created once here and Parse only appends to them, so parsing twice
      // into the same instance duplicates the entries.
      Formats = new System.Collections.ObjectModel.Collection<string>();
      OnlineResources = new System.Collections.ObjectModel.Collection<WmsOnlineResourceInfo>();
    }

    public void Parse(XElement getMapElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];
      XNamespace xlinkNs = namespaces["xlink"];

      // Only the first DCPType and its HTTP child are read; if either is missing, no resources are
      // added.
      XElement httpElement = getMapElement.Element(smNs + "DCPType")?.Element(smNs + "HTTP");
      if (httpElement != null)
      {
        // Each child of HTTP becomes one resource tagged with that child's local name as its verb,
        // and a child without an OnlineResource is skipped. An HTTP element with Get and Post
        // children that both have one therefore yields two entries.
        foreach (XElement element in httpElement.Elements())
        {
          WmsOnlineResourceInfo info = new WmsOnlineResourceInfo();
          info.Verb = element.Name.LocalName;

          XElement onlineResourceElement = element.Element(smNs + "OnlineResource");
          if (onlineResourceElement != null)
          {
            info.Parse(onlineResourceElement, namespaces);

            OnlineResources.Add(info);
          }
        }
      }

      // Formats keep document order, one string per Format element.
      var formatElements = getMapElement.Elements(smNs + "Format");
      foreach (XElement formatElement in formatElements)
      {
        Formats.Add(formatElement.Value);
      }
    }
  }

  /// <summary>
  /// Holds service-level metadata; Keywords is never null, while each string and nested object
  /// stays null when its element is missing.
  /// </summary>
  class WmsServiceInfo
  {
    public WmsServiceInfo()
    {
      this.Keywords = new System.Collections.ObjectModel.Collection<string>();
    }

    public string Name { get; private set; }

    public string Fees { get; private set; }

    public string Title { get; private set; }

    public string Abstract { get; private set; }

    public string AccessConstraints { get; private set; }

    public System.Collections.ObjectModel.Collection<string> Keywords { get; private set; }

    public WmsContractInfo ContractInfo { get; private set; }

    public WmsOnlineResourceInfo OnlineResource { get; private set; }

    public void Parse(XElement serviceElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];
      XNamespace xlinkNs = namespaces["xlink"];

      this.Name = serviceElement.Element(smNs + "Name")?.Value;
      this.Title = serviceElement.Element(smNs + "Title")?.Value;

      XElement onlineResourceElement = serviceElement.Element(smNs + "OnlineResource");
      if (onlineResourceElement != null)
      {
        OnlineResource = new WmsOnlineResourceInfo();
        OnlineResource.Parse(onlineResourceElement, namespaces);
      }

      this.Abstract = serviceElement.Element(smNs + "Abstract")?.Value;
      this.Fees = serviceElement.Element(smNs + "Fees")?.Value;
      this.AccessConstraints = serviceElement.Element(smNs + "AccessConstraints")?.Value;

      // Keywords are read only from Keyword elements inside the first KeywordList; without a
      // KeywordList the collection stays empty.
      var keywordElements = serviceElement.Element(smNs + "KeywordList")?.Elements(smNs + "Keyword");
      if (keywordElements != null)
      {
        foreach (var keywordElement in keywordElements)
        {
          Keywords.Add(keywordElement.Value);
        }
      }

      XElement contractInfoElement = serviceElement.Element(smNs + "ContactInformation");
      if (contractInfoElement != null)
      {
        this.ContractInfo = new WmsContractInfo();
        this.ContractInfo.Parse(contractInfoElement, namespaces);
      }
    }
  }

  class WmsStyleInfo
  {
    #region 属性

    public string Name { get; private set; }

    public string Title { get; private set; }

    public string Abstract { get; private set; }

    public WmsLegendUrlInfo LegendUrl { get; private set; }

    #endregion

    #region 公共方法

    public void Parse(XElement styleElement, IDictionary<string, XNamespace> namespaces)
    {
      XNamespace smNs = namespaces["sm"];

      this.Name = styleElement.Element(smNs + "Name")?.Value;
      this.Title = styleElement.Element(smNs + "Title")?.Value;
      this.Abstract = styleElement.Element(smNs + "Abstract")?.Value;

      // Only the first LegendURL of a style is kept.
      XElement legendUrlElement = styleElement.Element(smNs + "LegendURL");
      if (legendUrlElement != null)
      {
        LegendUrl = new WmsLegendUrlInfo();
        LegendUrl.Parse(legendUrlElement, namespaces);
      }
    }

    #endregion
  }
}
