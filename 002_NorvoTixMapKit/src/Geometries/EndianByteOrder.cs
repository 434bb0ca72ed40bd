namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示字节顺序
    /// </summary>
    public enum EndianByteOrder
    {
        /// <summary>
        /// 大端字节顺序，最高有效字节 (MSB)是最左边的字节
        /// </summary>
        BigEndian,
        /// <summary>
        /// 小端字节顺序，最高有效字节 (MSB)是最右边的字节
        /// </summary>
        LittleEndian
    };
}
