/*
 * Turns one WMS capabilities Layer element into a tree of layer descriptions. Parse reads the
 * element's name, title, abstract, keywords, CRS and SRS codes, bounding boxes and styles. Child
 * Layer elements are parsed recursively into Layers. The namespaces dictionary must hold both "sm"
 * and "xlink" entries. Calling Parse twice on one instance overwrites the text properties but
 * appends to the lists again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace NorvoTix.MapKit.Layers
{
    class WmsLayerInfo
    {
        public string Name { get; private set; }

        public string Title { get; private set; }

        public string Abstract { get; private set; }

        public string Querable { get; private set; }

        public Collection<string> Crss { get; private set; }

        public Collection<string> Srss { get; private set; }

        public Collection<string> Keywords { get; private set; }

        public Collection<WmsStyleInfo> Styles { get; private set; }

        public Collection<WmsLayerInfo> Layers { get; private set; }

        public Collection<WmsBboxInfo> Bboxes { get; private set; }

        /// <summary>
        /// Each list is created up front, so Parse only appends and a layer without matching XML
        /// keeps an empty list rather than null.
        /// </summary>
        public WmsLayerInfo()
        {
            Crss = new Collection<string>();
            Srss = new Collection<string>();
            Keywords = new Collection<string>();
            Styles = new Collection<WmsStyleInfo>();
            Bboxes = new Collection<WmsBboxInfo>();
            Layers = new Collection<WmsLayerInfo>();
        }

        public void Parse(System.Xml.Linq.XElement layerElement, IDictionary<string, System.Xml.Linq.XNamespace> namespaces)
        {
            var smNs = namespaces["sm"];
            var xlinkNs = namespaces["xlink"];
            // A missing element leaves its property null through the null-conditional access
            // instead of throwing.
            Name = layerElement.Element(smNs + "Name")?.Value;
            Title = layerElement.Element(smNs + "Title")?.Value;
            Abstract = layerElement.Element(smNs + "Abstract")?.Value;
            // The attribute is looked up without a namespace and stored as raw text, not converted
            // to a boolean.
            Querable = layerElement.Attribute("queryable")?.Value;
            //get keywords
            var keywordListElem = layerElement.Element(smNs + "KeywordList");
            // Keywords are only collected from inside a KeywordList element, so loose Keyword
            // children are ignored.
            if (keywordListElem != null)
            {
                var keywordElems = keywordListElem.Elements(smNs + "Keyword");
                foreach (var keywordElem in keywordElems)
                {
                    Keywords.Add(keywordElem.Value);
                }
            }
            //get crss
            var crss = layerElement.Elements(smNs + "CRS");
            // Codes are added in document order with no duplicate check.
            foreach (var crsElem in crss)
            {
                Crss.Add(crsElem.Value);
            }
            //get srss
            var srss = layerElement.Elements(smNs + "SRS");
            foreach (var srsElem in srss)
            {
                Srss.Add(srsElem.Value);
            }
            //get bboxes
            var bboxes = layerElement.Elements(smNs + "BoundingBox");
            foreach (var bboxElem in bboxes)
            {
                var wmsBbox = new WmsBboxInfo();
                // Bounding boxes are filled through Init while styles use Parse, but both receive
                // the same namespaces dictionary.
                wmsBbox.Init(bboxElem, namespaces);
                Bboxes.Add(wmsBbox);
            }
            //get styles
            var styles = layerElement.Elements(smNs + "Style");
            foreach (var styleElem in styles)
            {
                var styleInfo = new WmsStyleInfo();
                styleInfo.Parse(styleElem, namespaces);
                Styles.Add(styleInfo);
            }
            //get sublayers
            var layers = layerElement.Elements(smNs + "Layer");
            foreach (var subLayerElem in layers)
            {
                // Each sublayer is built only from its own element, so nothing is copied down from
                // this parent layer.
                var newLayerItem = new WmsLayerInfo();
                newLayerItem.Parse(subLayerElem, namespaces);
                this.Layers.Add(newLayerItem);
            }
        }
    }
}
