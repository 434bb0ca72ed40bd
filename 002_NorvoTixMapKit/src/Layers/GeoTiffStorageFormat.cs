namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// RGBA is zero, so an unset format defaults to RGBA.
    /// </summary>
    internal enum GeoTiffStorageFormat
    {
        /// <summary>
        /// 以序列化RGBA存储数据
        /// </summary>
        RGBA,
        /// <summary>
        /// 以条带化存储数据
        /// </summary>
        StripOriented,
        /// <summary>
        /// 以瓦块化存储数据
        /// </summary>
        TiledOriented,
    }
}
