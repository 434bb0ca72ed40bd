using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示 Bing 地图的数据源。
    /// </summary>
    /// <seealso cref="TileServiceSource" />
    public partial class BingMapsSource : TileServiceSource
    {
        /// <summary>
        /// 刷新 Bing 服务器的缓存时间。单位：天
        /// </summary>
        private static readonly int BingMapsCacheDuration;

        /// <summary>
        /// 范围。
        /// </summary>
        private static readonly GeoBound TileMatrixBound;

        /// <summary>
        /// Z 参数对应的比例尺列表。
        /// </summary>
        private static readonly ScaleLevels MatrixSizes;

        /// <summary>
        /// Bing 服务器的 URI 描述字符串格式。
        /// </summary>
        private static readonly string ServiceUriFormatting;

        /// <summary>
        /// 一个读写锁。
        /// </summary>
        private static readonly ReaderWriterLockSlim ReadWriteLockSlim;

        private BingMapsType mapsType;
        
        /// <summary>
        /// API 密钥。
        /// </summary>
        private string mapsKey;

        /// <summary>
        /// 初始化 <see cref="BingMapsSource"/> 类的新实例。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BingMapsSource()
            : this(BingMapsType.Road)
        {
        }

        /// <summary>
        /// 初始化 <see cref="BingMapsSource"/> 类的新实例。
        /// </summary>
        /// <param name="mapsType">Bing 地图类型</param>
        /// <param name="mapsKey">使用 Bing 地图API的密钥</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BingMapsSource(BingMapsType mapsType, string mapsKey)
            : base()
        {
            this.MapsType = mapsType;
            this.MapsKey = mapsKey;
        }

        /// <summary>
        /// 获取或设置 Bing 地图类型。
        /// </summary>
        public BingMapsType MapsType
        {
            get
            {
                return this.mapsType;
            }

            set
            {
                // Assigning the same value again returns early so the cache is not cleared for
                // nothing.
                if (this.mapsType == value) return;
                this.mapsType = value;
                // Tiles are cached without the map type in the key, so a stale aerial tile could
                // otherwise be shown on a road map.
                this.ImageCache.Clear();
            }
        }

        /// <summary>
        /// 获取或设置用于使用 Bing 地图API的密钥。
        /// </summary>
        public string MapsKey
        {
            get
            {
                return this.mapsKey;
            }

            set
            {
                // Changing the key neither clears the cache nor refetches metadata; the metadata
                // file on disk is reused until it expires.
                this.mapsKey = value;
            }
        }

        #region protected
        /// <summary>
        /// 将 <see cref="TileMatrix"/> 初始化为 Bing 地图的范围和瓦片尺寸。
        /// </summary>
        /// <returns>一个 <see cref="TileMatrix"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override TileMatrix GetTileMatrix()
        {
            // This runs from the base constructor, before BingMapsSource's constructor body, so it
            // reads only static fields and the tile size.
            return new TileMatrix(TileMatrixBound, GeoUnit.Meter, this.TileWidth, this.TileHeight, MatrixSizes);
        }
        #endregion

        #region ServiceSource

        /// <summary>
        /// 获取 <see cref="BingMapsSource"/> 的范围。
        /// </summary>
        /// <returns>一个 <see cref="GeoBound"/>。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override GeoBound GetBoundCore()
        {
            return TileMatrixBound;
        }

        /// <summary>
        /// 获取图像的 URI。
        /// </summary>
        /// <param name="row">一个瓦片的行号</param>
        /// <param name="column">一个瓦片的列号</param>
        /// <param name="zoom">一个级别</param>
        /// <returns>一个 <see cref="Uri"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Uri GetRequestingUri(int row, int column, int zoom)
        {
            var metadata = this.GetBingMapsMetadata();
            // With no subdomains there is no server to pick from; the null result makes tile
            // fetching fail and a placeholder image is drawn.
            if (metadata.SubDomains.Count == 0) return null;
            
            string quadKey = GetQuadKey(column, row, zoom);
            // Rows are spread across servers as 2^zoom * row + column. For example, zoom 2, row 1,
            // column 3 gives 4*1+3 = 7, and 7 % 4 subdomains = server 3.
            var serverNumber = (int)Math.Pow(2, zoom);
            var serverIndex = Math.Abs(serverNumber * row + column) % metadata.SubDomains.Count;

            var uri = metadata.ImageUriTemplate;
            uri = uri.Replace("{subdomain}", metadata.SubDomains[serverIndex]);
            uri = uri.Replace("{quadkey}", quadKey);
            uri = uri.Replace("{culture}", "en-US");
            // This suffix is appended to every tile request after the template placeholders are
            // filled in.
            uri += "&n=z";
            return new Uri(uri);
        }

        /// <summary>
        /// 获取要在指定范围上绘制的文件图像。
        /// </summary>
        /// <param name="drawingBound">一个范围。</param>
        /// <param name="imageWidth">图像的宽度。</param>
        /// <param name="imageHeight">图像的高度。</param>
        /// <param name="cancellationTokenSource">用于取消绘制转储，创建图像的取消令牌</param>
        /// <returns>一个图像</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoImage GetImageToDraw(GeoBound drawingBound, int imageWidth, int imageHeight, CancellationTokenSource cancellationTokenSource)
        {
            // Removing before adding keeps exactly one subscription, however many times the view
            // is drawn.
            this.Matrix.GottenSnappedScale -= this.GottenSnappedScaleHandle;
            this.Matrix.GottenSnappedScale += this.GottenSnappedScaleHandle;
            return base.GetImageToDraw(drawingBound, imageWidth, imageHeight, cancellationTokenSource);
        }
        #endregion

        #region Matrix_GottenSnappedScale

        /// <summary>
        /// 处理 <see cref="GottenSnappedScaleEventArgs"/> 事件。
        /// </summary>
        /// <param name="sender">一个对象</param>
        /// <param name="e">一个 <see cref="GottenSnappedScaleEventArgs"/></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GottenSnappedScaleHandle(object sender, GottenSnappedScaleEventArgs e)
        {
            // Bing 无法读取 Zoom = 0 的瓦片
            if (e.SnappedScaleIndex == 0)
            {
                // Zoom level 0 is raised to level 1 and its scale is taken from the same table, so
                // the matrix queries tiles at level 1.
                e.SnappedScaleIndex = 1;
                e.SnappedScale = MatrixSizes[e.SnappedScaleIndex].Scale;
            }
        }

        #endregion

        /// <summary>
        /// 从可序列化的状态中加载。
        /// </summary>
        /// <param name="state">一个状态</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.MapsType = state.GetValue<BingMapsType>("MapsType");
            // MapsType is assigned before MapsKey, so a loaded type that differs from the current
            // one clears the cache first.
            this.MapsKey = state.GetValue("MapsKey");
        }

        /// <summary>
        /// 将当前数据源状态存储为一个可序列化的对象结构。
        /// </summary>
        /// <returns>一个<see cref="XElement"/>。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            var xml = base.SaveAsXml();
            xml.SetValue("MapsType", MapsType);
            xml.SetValue("MapsKey", MapsKey);
            return xml;
        }

        #region
        /// <summary>
        /// 获取 <see cref="BingMapsMetadata"/> 。
        /// </summary>
        /// <returns>一个 <see cref="BingMapsMetadata"/>。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private BingMapsMetadata GetBingMapsMetadata()
        {
            var metadataFile = GetMapsMetadataPath();

            XDocument doc = null;
            // A metadata file that is missing or older than the cache duration is fetched again;
            // otherwise the file on disk is read under the read lock.
            if (CheckTimeOut(metadataFile))
            {
                DeleteMapsMetadata(metadataFile);
                doc = DownloadMetadataServer(metadataFile);
            }
            else
            {
                ReadWriteLockSlim.EnterReadLock();
                try
                {
                    if (File.Exists(metadataFile))
                        doc = XDocument.Load(metadataFile);
                }
                finally
                {
                    ReadWriteLockSlim.ExitReadLock();
                }

                if (doc == null)
                    doc = DownloadMetadataServer(metadataFile);
            }

            BingMapsMetadata metadata = null;
            if (doc != null)
            {
                metadata = new BingMapsMetadata();
                metadata.Initialize(doc);
            }

            return metadata;
        }

        /// <summary>
        /// 获取临时文件的路径。
        /// </summary>
        /// <returns>一个路径。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetMapsMetadataPath()
        {
            var temp = Path.GetTempPath();
            // There is one file for each map type, so aerial and road metadata expire and refresh
            // independently.
            return Path.Combine(temp, "NorvoTix", "BingMaps", string.Format("BingMapsMetadata-{0}.xml", this.MapsType));
        }

        /// <summary>
        /// 从服务器下载元数据，并将其作为 <see cref="XDocument"/> 返回。
        /// </summary>
        /// <param name="path">一个路径</param>
        /// <returns>一个 <see cref="XDocument"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XDocument DownloadMetadataServer(string path)
        {
            // The invariant culture keeps the formatting of the service address independent of the
            // machine locale.
            string uri = string.Format(CultureInfo.InvariantCulture, ServiceUriFormatting, this.MapsType.ToString(), this.MapsKey);
            var stream = this.GetStreamFormUri(new Uri(uri));

            if (stream.Error != null)
                throw stream.Error;

            var doc = XDocument.Load(stream.Stream);

            try
            {
                // The write lock serialises saves from the parallel tile threads that share this
                // path; reads in GetBingMapsMetadata take the read lock.
                ReadWriteLockSlim.EnterWriteLock();
                CreatePathDir(path);
                doc.Save(path);
                return doc;
            }
            finally
            {
                ReadWriteLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取备份文件是否已超时。
        /// </summary>
        /// <param name="path">一个路径。</param>
        /// <returns>
        ///   <c>true</c> 如果已超时，则为 <c>false</c>。
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckTimeOut(string path)
        {
            var fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                // Age is measured from the file's last write time; each save resets it. For
                // example, a file 1.2 days old with a 1-day duration is refetched.
                bool timeOut = TimeSpan.FromTicks(DateTime.Now.Ticks - fileInfo.LastWriteTime.Ticks).TotalDays > BingMapsCacheDuration ? true : false;    // 超过 1 天
                return timeOut;
            }
            else
            {
                // A missing file counts as expired, which starts the first download.
                return true;
            }
        }

        /// <summary>
        /// 删除指定路径的元数据。
        /// </summary>
        /// <param name="path">文件路径。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteMapsMetadata(string path)
        {
            try
            {
                ReadWriteLockSlim.EnterWriteLock();
                if (File.Exists(path))
                    File.Delete(path);
            }
            finally
            {
                ReadWriteLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// 创建文件夹。
        /// </summary>
        /// <param name="path">一个路径。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreatePathDir(string path)
        {
            var fileDir = Directory.GetParent(path);
            if (!fileDir.Exists)
            {
                fileDir.Create();
            }
        }

        /// <summary>
        /// 生成一个四键树。
        /// </summary>
        /// <param name="tileX">X 瓦片坐标</param> 
        /// <param name="tileY">Y 瓦片坐标</param> 
        /// <param name="levelOfDetail">1 到 23 之间的级别</param> 
        /// <returns>一个键</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            string quadKey = string.Empty;

            // One digit is written per level, from the highest bit down. For example, x=3, y=5,
            // level 3 gives "213". Level 0 gives an empty key.
            for (int i = levelOfDetail; i > 0; i--)
            {
                int digit = 0;
                int mask = 1 << (i - 1);

                if ((tileX & mask) != 0)
                {
                    // A set X bit adds 1 and a set Y bit adds 2, so every digit is between 0 and
                    // 3.
                    digit++;
                }

                if ((tileY & mask) != 0)
                {
                    digit += 2;
                }

                quadKey += digit;
            }

            return quadKey;
        }
        #endregion

        static BingMapsSource()
        {
            BingMapsCacheDuration = 1;
            // This is the square Web Mercator extent in metres, with the origin at the centre.
            TileMatrixBound = new GeoBound(-20037508.3520, -20037508.3520, 20037508.3520, 20037508.3520);
            MatrixSizes = new ScaleLevels();
            ServiceUriFormatting = "https://dev.virtualearth.net/REST/v1/Imagery/Metadata/{0}?&incl=ImageryProviders&o=xml&key={1}";
            ReadWriteLockSlim = new ReaderWriterLockSlim();
        }
    }
}
