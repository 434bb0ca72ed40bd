using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示 Bing 服务器中的瓦片图层。
    /// </summary>
    /// <seealso cref="ServiceLayer" />
    public partial class BingMapsLayer : ServiceLayer
    {
        /// <summary>
        /// BingMapsLayer holds no state of its own for these properties; reading or writing them
        /// goes straight to this source.
        /// </summary>
        private BingMapsSource source;

        /// <summary>
        /// 初始化 <see cref="BingMapsLayer"/> 类的新实例。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BingMapsLayer()
            : this(BingMapsType.Road)
        {
        }

        /// <summary>
        /// 获取或设置 Bing 地图类型。
        /// </summary>
        public BingMapsType MapsType
        {
            get
            {
                return this.source.MapsType;
            }

            set
            {
                // Assigning a different type clears the source's tile cache, so tiles for the old
                // type are not reused.
                this.source.MapsType = value;
            }
        }

        /// <summary>
        /// 获取或设置用于使用 Bing 地图API的密钥。
        /// </summary>
        public string MapsKey
        {
            get
            {
                return this.source.MapsKey;
            }

            set
            {
                this.source.MapsKey = value;
            }
        }
    }
}
