/*
 * Builds Bing tile request URIs from imagery metadata that is downloaded per maps type and kept as
 * an XML file under the temp folder. GetRequestingUri calls GetMetadata, which reads the saved
 * file or, when the file is missing or older than a day, requests fresh XML and saves it.
 * BingMapsMetadata.Parse then takes the URL template and subdomain list from that XML, and each
 * tile's row, column and zoom become a quadkey and a subdomain choice that fill the template. File
 * reads, writes and deletes lock on the interned path string, so every instance using the same
 * maps type shares one lock. Drawing goes through the base tile pipeline, with a scale hook that
 * keeps the coarsest level out of use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Defines the metadata for bing maps.
    /// </summary>
    internal partial class BingMapsMetadata
    {
        public BingMapsMetadata()
            : this(null)
        {
        }

        public BingMapsMetadata(string imageUriTemplate)
            : this(imageUriTemplate, null)
        {

        }

        public BingMapsMetadata(string imageUriTemplate, IEnumerable<string> subDomains)
        {
            ImageUriTemplate = imageUriTemplate;
            SubDomains = new Collection<string>();
            subDomains.ForEach(d => SubDomains.Add(d));
        }

        /// <summary>
        /// Get or sets tile resourses url template to retrieve an internet tile.
        /// </summary>
        public string ImageUriTemplate { get; set; }

        public Collection<string> SubDomains { get; private set; }

        /// <summary>
        /// Template and subdomains are overwritten only when both ImageUrl and the
        /// ImageUrlSubdomains list exist under ImageryMetadata. The null-conditional chain turns
        /// any missing step below Response into null, and then the object keeps its prior values,
        /// which for a new instance means an empty SubDomains list that GetRequestingUri answers
        /// with null.
        /// </summary>
        public void Parse(XDocument metadataXml)
        {
            XNamespace ns = "http://schemas.microsoft.com/search/local/ws/rest/v1";
            XContainer responseNode = metadataXml.Element(ns + "Response");
            XElement imageUrlTemplateXElement = responseNode.Element(ns + "ResourceSets")?.Element(ns + "ResourceSet")?.Element(ns + "Resources")?.Element(ns + "ImageryMetadata")?.Element(ns +"ImageUrl");
            IEnumerable<XElement> subDomainXElements = responseNode.Element(ns + "ResourceSets")?.Element(ns + "ResourceSet")?.Element(ns + "Resources")?.Element(ns + "ImageryMetadata")?.Element(ns +"ImageUrlSubdomains")?.Elements(ns + "string");
            if (imageUrlTemplateXElement != null && subDomainXElements != null)
            {
                this.ImageUriTemplate = imageUrlTemplateXElement.Value;
                // Clearing first makes the list mirror this response instead of appending to
                // earlier entries.
                this.SubDomains.Clear();
                foreach (var subDomain in subDomainXElements)
                {
                    this.SubDomains.Add(subDomain.Value);
                }
            }
        }
    }

    public partial class BingMapsSource : TileServiceSource
    {
        #region Fields

        /// <summary>
        /// Saved metadata older than this many days, measured from the file's write time, is
        /// fetched again.
        /// </summary>
        private static readonly int metadataTimeoutInDays = 1;
        private static readonly GeoBound maxBound = new GeoBound(-2.0037508352e7, -2.0037508352e7, 2.0037508352e7, 2.0037508352e7);
        /// <summary>
        /// Shared by every instance; both the tile matrix and the snapped-scale handler index into
        /// this list.
        /// </summary>
        private static readonly ScaleLevels bingMapsScales = new ScaleLevels();
        /// <summary>
        /// Slot {0} takes the maps type name and {1} the key, filled with invariant culture in
        /// RequestMetadata.
        /// </summary>
        private static readonly string serviceTemplate = "http://dev.virtualearth.net/REST/v1/Imagery/Metadata/{0}?&incl=ImageryProviders&o=xml&key={1}";
        private BingMapsType mapsType;
        private string mapsKey;

        #endregion

        #region Constructors

        public BingMapsSource()
            : this(BingMapsType.Road)
        { }

        public BingMapsSource(BingMapsType mapsType)
            : this(mapsType, string.Empty)
        { }

        public BingMapsSource(BingMapsType mapsType, string mapsKey)
        {
            MapsType = mapsType;
            MapsKey = mapsKey;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the bing maps type.
        /// </summary>
        public BingMapsType MapsType
        {
            get { return mapsType; }
            set
            {
                if (mapsType == value)
                {
                    return;
                }
                mapsType = value;
                // Cached tiles are keyed only by column, row and zoom, so without this clear,
                // tiles of the old type would be served for the new one. Assigning the type it
                // already has keeps the cache.
                ImageCache.Clear();
            }
        }

        /// <summary>
        /// Get or set the bing maps key.
        /// </summary>
        public string MapsKey
        {
            get { return mapsKey; }
            // Changing the key leaves cached tiles and the metadata file as they are, because the
            // file is named by maps type only. A new key is therefore first used at the next
            // metadata request.
            set { mapsKey = value; }
        }

        #endregion

        #region Protected Methods

        protected override TileMatrix GetTileMatrix()
        {
            // The base constructor calls this once, while TileWidth and TileHeight still hold 256,
            // so later size changes do not reach the matrix.
            return new TileMatrix(maxBound, GeoUnit.Meter, TileWidth, TileHeight, bingMapsScales);
        }

        protected override GeoBound GetBoundCore()
        {
            return maxBound;
        }

        /// <summary>
        /// Column is passed as the quadkey X and row as the quadkey Y.
        /// </summary>
        public override Uri GetRequestingUri(int row, int column, int zoom)
        {
            var metadata = GetMetadata();
            if (metadata.SubDomains.Count == 0)
            {
                return null;
            }
            var quadKey = GetQuadKey(column, row, zoom);
            // Spreads tiles over the subdomains by their linear index in a grid 2^zoom wide. For
            // example, zoom 2, row 1 and column 3 with four subdomains give 4*1+3 = 7, and 7 % 4 =
            // 3.
            var subDomainIndex = Math.Abs((int)Math.Pow(2, zoom) * row + column) % metadata.SubDomains.Count;
            // These are plain text replacements, so a placeholder absent from the template changes
            // nothing, and the suffix is appended after all of them.
            return new Uri(metadata.ImageUriTemplate.Replace("{subdomain}", metadata.SubDomains[subDomainIndex]).Replace("{quadkey}", quadKey).Replace("{culture}", "en-US") + "&n=z");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get bitmap snapshot image by the specified view bound, snapshot image width and height.
        /// </summary>
        /// <param name="drawingBound">Specifies the view to snapshot with geographic Coordintes.</param>
        /// <param name="imageWidth">Specifies the width of snapshot image.</param>
        /// <param name="imageHeight">Specifies the height of snapshot image.</param>
        /// <param name="cancellationTokenSource">A System.Threading.CancellationTokenSource that can be used to cancel the task.</param>
        /// <returns>Returns snapshot image.</returns>
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // The handler must be on the shared Matrix before the base draw queries it for a
            // scale. Detaching first means repeated draws never leave more than one copy attached.
            Matrix.GottenSnappedScale -= Matrix_GottenSnappedScale;     //先remvoe 防止内存泄露
            Matrix.GottenSnappedScale += Matrix_GottenSnappedScale;
            return base.GetImageToDraw(drawingBound, imageWidth, imageHeight, cancellationTokenSource);
        }

        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            // Assigning through the setter means that loading a different type also clears the
            // cached tiles.
            MapsType = StorageHelper.ReadEnum<BingMapsType>(state, "MapsType");
            MapsKey = StorageHelper.ReadText(state, "MapsKey");
        }

        public override XElement SaveAsXml()
        {
            var element = base.SaveAsXml();
            StorageHelper.AppendEnum(element, "MapsType", MapsType);
            StorageHelper.AppendText(element, "MapsKey", MapsKey);
            return element;
        }

        #endregion

        #region Private Methods

        private void Matrix_GottenSnappedScale(object sender, GottenSnappedScaleEventArgs e)
        {
            // A query that snaps to index 0 is moved to index 1 and given that level's scale, so
            // the first entry of bingMapsScales is never drawn.
            if (e.SnappedScaleIndex == 0)
            {
                e.SnappedScaleIndex = 1;
                e.SnappedScale = bingMapsScales[e.SnappedScaleIndex].Scale;
            }
        }

        private BingMapsMetadata GetMetadata()
        {
            // The path depends only on MapsType, so all sources of one type share a single
            // metadata file.
            var metadataFilePath = GetMetadataFilePath();
            XDocument metadataXml = null;
            // The metadata file is refreshed when it is missing or more than metadataTimeoutInDays
            // old, measured from its last write time.
            if (IsFileOutOfDate(metadataFilePath))
            {
                RemoveFileIfExist(metadataFilePath);
                metadataXml = RequestMetadata(metadataFilePath);
            }
            else
            {
                // Read under the same lock as the writes, so another thread's delete or save is
                // never seen half done; a file deleted meanwhile is requested again.
                lock (string.Intern(metadataFilePath))
                {
                    if (File.Exists(metadataFilePath))
                    {
                        metadataXml = XDocument.Load(metadataFilePath);
                    }
                }
                // Null here means the file vanished between the age check and the read.
                metadataXml = metadataXml ?? RequestMetadata(metadataFilePath);
            }
            BingMapsMetadata metadata = null;
            if (metadataXml != null)
            {
                metadata = new BingMapsMetadata();
                metadata.Parse(metadataXml);
            }
            return metadata;
        }

        private string GetMetadataFilePath()
        {
            string folder = Path.Combine(Path.GetTempPath(), "NorvoTix", "BingMaps");
            // For example, MapsType Road gives BingMapsMetadata-Road.xml inside the temp folder's
            // NorvoTix/BingMaps directory.
            string filePath = Path.Combine(folder, string.Format("BingMapsMetadata-{0}.xml", MapsType));
            return filePath;
        }

        private XDocument RequestMetadata(string metadataFilePath)
        {
            var requestUri = string.Format(CultureInfo.InvariantCulture, serviceTemplate, MapsType.ToString(), MapsKey);
            // Download errors are rethrown, so GetRequestingUri throws instead of returning a URI.
            // In the tile pipeline, SetTileImgeAndCheck catches the error and uses the no-image
            // placeholder.
            var result = GetStreamFormUri(new Uri(requestUri));
            if(result.Error!=null)
            {
                throw result.Error;
            }
            // The response is parsed before the lock, so only directory creation and the save are
            // serialized with readers and deleters.
            var xDocument = XDocument.Load(result.Stream);
            lock (string.Intern(metadataFilePath))
            {
                CreateDirectoryIfNotExist(metadataFilePath);
                xDocument.Save(metadataFilePath);
                return xDocument;
            }
        }

        private static bool IsFileOutOfDate(string filePath)
        {
            var metadataCacheFileInfo = new FileInfo(filePath);
            if (metadataCacheFileInfo.Exists)
            {
                // Compares local times including fractions of a day; a file written 25 hours ago
                // gives about 1.04, which is over the limit of 1.
                return TimeSpan.FromTicks(DateTime.Now.Ticks - metadataCacheFileInfo.LastWriteTime.Ticks).TotalDays > metadataTimeoutInDays;
            }
            // A missing file counts as out of date, so the caller requests it.
            return true;
        }

        private static void RemoveFileIfExist(string metadataCacheFilePath)
        {
            lock (string.Intern(metadataCacheFilePath))
            {
                if (File.Exists(metadataCacheFilePath))
                {
                    File.Delete(metadataCacheFilePath);
                }
            }
        }

        private static void CreateDirectoryIfNotExist(string metadataCacheFilePath)
        {
            var folder = Directory.GetParent(metadataCacheFilePath);
            if (!folder.Exists)
            {
                folder.Create();
            }
        }

        /// <summary>
        /// Interleaves the bits from the highest level down, with each digit being 1 for a set X
        /// bit plus 2 for a set Y bit. For tileX 3, tileY 5 and level 3, bit 4 gives 0+2=2, bit 2
        /// gives 1+0=1 and bit 1 gives 1+2=3, so the result is "213". A level of 0 or less yields
        /// an empty string.
        /// </summary>
        private static string GetQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            string text = string.Empty;
            for (int i = levelOfDetail; i > 0; i--)
            {
                int digit = 0;
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit += 2;
                }
                text = text + digit;
            }
            return text;
        }

        #endregion
    }

}
