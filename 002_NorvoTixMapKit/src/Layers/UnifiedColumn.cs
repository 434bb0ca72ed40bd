using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示一个统一的数据列。
    /// </summary>
    public class UnifiedColumn
    {
        /// <summary>
        /// 初始化 <see cref="UnifiedColumn"/> 类的新实例。
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="columnType">列类型</param>
        /// <param name="maxLength">最大长度</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnifiedColumn(string columnName, UnifiedColumnType columnType, int maxLength)
        {
            // These only store the values; no check is made on the name or on the maximum length.
            this.ColumnName = columnName;
            this.MaxLength = maxLength;
            this.ColumnType = columnType;
        }

        /// <summary>
        /// 获取或设置列类型。
        /// </summary>
        public UnifiedColumnType ColumnType { get; set; }

        /// <summary>
        /// 获取或设置列名。
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 获取或设置最大长度。
        /// </summary>
        public int MaxLength { get; set; }
    }
}
