namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示一个用于构造索引的类
    /// </summary>
    public interface IIndex
    {
        /// <summary>
        /// 获取或设置该索引是否可用
        /// </summary>
        bool IsEnabled { get; set; }
        /// <summary>
        /// 获取一个值确定索引是否已打开
        /// </summary>
        bool IsOpened { get; }
        /// <summary>
        /// 获取一个值指示索引是否为空
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// 打开索引
        /// </summary>
        /// <remarks>
        /// 调用该方法将会自动尝试构建空间索引和属性索引。
        /// 如果您需要等到索引构建完成才能打开索引，请调用带有布尔型参数<see cref="ISpatialIndexBuildable.BuildIndex(bool)"/>的方法，参数设置为true。
        /// </remarks>
        void Open();
        /// <summary>
        /// 关闭索引
        /// </summary>
        void Close();
    }
}
