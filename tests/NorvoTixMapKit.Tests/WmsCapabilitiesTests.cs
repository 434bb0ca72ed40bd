/*
 * Tests that WMS capabilities documents of versions 1.3.0 and 1.1.1 are parsed into a tree of
 * layers with version, CRS lists, bounding boxes and a GetMap request. They also check that a
 * Capability with no Request element makes parsing throw FormatException, that a WmsSource picks
 * the BBOX axis order from its current Crs and Version on each request, and that a capabilities
 * URI keeps the caller's query.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using Xunit;

namespace NorvoTix.MapKit.Tests
{
    public class WmsCapabilitiesTests
    {
        [Fact]
        public void CapabilitiesOfWms130AreParsedIntoLayers()
        {
            XDocument document = XDocument.Parse(
                "<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Service><Name>WMS</Name><Title>Test</Title></Service>" +
                "<Capability><Request><GetMap><Format>image/png</Format><DCPType><HTTP><Get><OnlineResource xmlns:xlink=\"http://www.w3.org/1999/xlink\" xlink:href=\"http://127.0.0.1/wms?\"/></Get></HTTP></DCPType></GetMap></Request>" +
                "<Layer><Title>Root</Title><CRS>EPSG:4326</CRS>" +
                "<Layer queryable=\"1\"><Name>roads</Name><Title>Roads</Title><CRS>EPSG:3857</CRS>" +
                "<BoundingBox CRS=\"EPSG:4326\" minx=\"-10\" miny=\"-20\" maxx=\"30\" maxy=\"40\"/></Layer>" +
                "<Layer><Name>rivers</Name><Title>Rivers</Title></Layer></Layer></Capability></WMS_Capabilities>");

            WmsCapabilitiesInfo info = WmsCapabilitiesInfo.Parse(document);

            Assert.Equal(1, info.Version.Major);
            Assert.Equal(3, info.Version.Minor);
            // The root layer carries the nested layers in its Layers list.
            WmsLayerInfo root = info.Capability.Layer;
            Assert.Equal("Root", root.Title);
            // The children come back in document order.
            Assert.Equal(new[] { "roads", "rivers" }, root.Layers.Select(l => l.Name));
            // The queryable attribute is kept as the string "1", not turned into a bool.
            Assert.Equal("1", root.Layers[0].Querable);
            // Single proves the child holds only its own EPSG:3857 and not the root's EPSG:4326.
            Assert.Equal("EPSG:3857", root.Layers[0].Crss.Single());
            Assert.Single(root.Layers[0].Bboxes);
            Assert.NotNull(info.Capability.GetMap);
        }

        [Fact]
        public void BoundingBoxOfWms111TakesItsSystemFromTheSrsAttribute()
        {
            XDocument document = XDocument.Parse(
                "<WMT_MS_Capabilities version=\"1.1.1\"><Service><Name>OGC:WMS</Name><Title>Test</Title></Service>" +
                "<Capability><Request><GetMap><Format>image/png</Format></GetMap></Request>" +
                "<Layer><Title>Root</Title><SRS>EPSG:4326</SRS>" +
                "<BoundingBox SRS=\"EPSG:4326\" minx=\"-10\" miny=\"-20\" maxx=\"30\" maxy=\"40\"/></Layer></Capability></WMT_MS_Capabilities>");

            // A 1.1.1 document has no namespace and names its system with SRS, yet the value still
            // lands in Crs.
            WmsBboxInfo box = WmsCapabilitiesInfo.Parse(document).Capability.Layer.Bboxes.Single();

            Assert.Equal("EPSG:4326", box.Crs);
            Assert.Equal(-10, box.MinX);
        }

        [Fact]
        public void CapabilityWithoutRequestIsRejected()
        {
            // A Layer is present but no Request, so Parse must reject the document.
            XDocument document = XDocument.Parse("<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Capability><Layer><Name>a</Name></Layer></Capability></WMS_Capabilities>");

            Assert.Throws<System.FormatException>(() => WmsCapabilitiesInfo.Parse(document));
        }

        [Fact]
        public void BboxAxisOrderFollowsACrsOrVersionChangedAfterARequest()
        {
            // AxisOrder left Unknown: WMS 1.3.0 with EPSG:4326 sends latitude first, a projected CRS or 1.1.1 x first.
            var source = new WmsSource(new Uri("http://127.0.0.1/wms"));
            var bound = new GeoBound(-10, 35, 30, 60);
            // The bound's x and y swap here, which shows that a new source uses 1.3.0 with
            // EPSG:4326.
            Assert.Contains("BBOX=35,-10,60,30&", source.GetRequestUri(bound, 256, 256).Query);

            // The same source is reused, so the order is worked out on each request, not fixed
            // when it is built.
            source.Crs = "EPSG:3857";
            Assert.Contains("BBOX=-10,35,30,60&", source.GetRequestUri(bound, 256, 256).Query);

            source.Crs = "EPSG:4326";
            // The geographic CRS is back, but under 1.1.1 the order stays x first.
            source.Version = new Version(1, 1, 1);
            Assert.Contains("BBOX=-10,35,30,60&", source.GetRequestUri(bound, 256, 256).Query);
        }

        [Fact]
        public void CapabilitiesUriKeepsTheQueryAndAddsServiceAndRequestOnce()
        {
            // The query already holds a lowercase service=WMS.
            string uri = WmsCapabilitiesInfo.GetCapabilitiesUri("http://127.0.0.1:8080/wms?map=world&service=WMS");

            Assert.Contains("map=world", uri);
            Assert.Contains("REQUEST=GETCAPABILITIES", uri);
            // Uppercasing makes the count ignore case, so one match means the existing service
            // entry was not added a second time.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(uri.ToUpperInvariant(), "SERVICE=WMS"));
        }
    }
}
