namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 谷歌地图图像格式
    /// </summary>
    public enum GoogleMapsImageFormat
    {
        /// <summary>
        /// JPEG压缩格式
        /// </summary>
        Jpeg, 
        /// <summary>
        /// GIF压缩格式
        /// </summary>
        Gif, 
        /// <summary>
        /// PNG8 压缩格式
        /// </summary>
        Png8, 
        /// <summary>
        /// PNG32压缩格式
        /// </summary>
        Png32
    }
}
