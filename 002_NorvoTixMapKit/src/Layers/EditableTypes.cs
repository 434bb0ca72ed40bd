using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 表示可空间要素和属性的编辑类型
    /// </summary>
    [Flags]
    public enum EditableTypes
    {
        /// <summary>
        /// 不允许编辑
        /// </summary>
        None = 0x00,
        /// <summary>
        /// 允许添加要素
        /// </summary>
        FeatureAdding = 0x01,
        /// <summary>
        /// 允许移除要素
        /// </summary>
        FeatureRemoving = 0x02,
        /// <summary>
        /// 允许编辑要素
        /// </summary>
        FeatureUpdating = 0x04,
        /// <summary>
        /// 允许添加字段
        /// </summary>
        ColumnAdding = 0x08,
        /// <summary>
        /// 允许移除字段
        /// </summary>
        ColumnRemoving = 0x10,
        /// <summary>
        /// 允许编辑字段
        /// </summary>
        ColumnUpdating = 0x20,
        /// <summary>
        /// 允许编辑要素的添加、移除、编辑
        /// </summary>
        AllFeatureChanges = FeatureAdding | FeatureRemoving | FeatureUpdating,
        /// <summary>
        /// 允许编辑字段的添加、移除、编辑
        /// </summary>
        AllColumnChanges = ColumnAdding | ColumnRemoving | ColumnUpdating,
        /// <summary>
        /// 允许编辑要素、字段的添加、移除、编辑。
        /// </summary>
        All = FeatureAdding | FeatureRemoving | FeatureUpdating | ColumnAdding | ColumnRemoving | ColumnUpdating 
    };
}
