/*
 * Holds the tile image URI template and the subdomain names that BingMapsSource.GetRequestingUri
 * fills into each tile request. The constructors set both values directly. Initialize replaces
 * them from an imagery metadata XML document when that document has the expected elements.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示描述 Bing 地图类型的元数据。
    /// </summary>
    internal partial class BingMapsMetadata
    {
        /// <summary>
        /// 初始化 <see cref="BingMapsMetadata"/> 类的新实例。
        /// </summary>
        /// <param name="imageUriTemplate">HTTP 请求 URI 模板</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BingMapsMetadata(string imageUriTemplate)
            : this(imageUriTemplate, null)
        {
        }

        /// <summary>
        /// 初始化 <see cref="BingMapsMetadata"/> 类的新实例。
        /// </summary>
        /// <param name="imageUriTemplate">HTTP 请求 URI 模板</param>
        /// <param name="subDomains">子地址</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BingMapsMetadata(string imageUriTemplate, IEnumerable<string> subDomains)
        {
            this.ImageUriTemplate = imageUriTemplate;
            this.SubDomains = new Collection<string>();
            subDomains.ForEach(it => this.SubDomains.Add(it));
        }

        /// <summary>
        /// 获取或设置 HTTP 请求 URI 模板。
        /// </summary>
        public string ImageUriTemplate { get; set; }

        /// <summary>
        /// 获取集合子地址。
        /// </summary>
        /// <value>一个包含字符串的列表。</value>
        public Collection<string> SubDomains { get; private set; }

        /// <summary>
        /// 初始化模型元数据。
        /// </summary>
        /// <param name="doc">XML 文档</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(XDocument doc)
        {
            var nameSpace = (XNamespace)"http://schemas.microsoft.com/search/local/ws/rest/v1";
            var response = doc.Element(nameSpace + "Response");
            // Element takes the first matching child, so only the first resource set's first
            // imagery metadata is read. A missing step makes the null-conditional chain yield
            // null.
            var imageUrlElement = response.Element(nameSpace + "ResourceSets")?.Element(nameSpace + "ResourceSet")?.Element(nameSpace + "Resources")?.Element(nameSpace + "ImageryMetadata")?.Element(nameSpace + "ImageUrl");
            var subDomainsElements = response.Element(nameSpace + "ResourceSets")?.Element(nameSpace + "ResourceSet")?.Element(nameSpace + "Resources")?.Element(nameSpace + "ImageryMetadata")?.Element(nameSpace + "ImageUrlSubdomains")?.Elements(nameSpace + "string");
            
            // Both values are replaced together or not at all. If either element is missing, the
            // values set at construction stay.
            if (imageUrlElement != null && subDomainsElements != null)
            {
                this.ImageUriTemplate = imageUrlElement.Value;
                // Clearing first replaces the list instead of appending to it, so running
                // Initialize twice on a document with three subdomains still leaves three, not
                // six.
                this.SubDomains.Clear();
                foreach (var sub in subDomainsElements)
                {
                    this.SubDomains.Add(sub.Value);
                }
            }
        }
    }
}
