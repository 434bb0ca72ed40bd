using System;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// 表示要素编辑操作的编辑模式。
    /// </summary>
    /// <remarks>
    /// <see cref="InEditingModes"/> 设置 <see cref="Shapefile"/> 类的编辑方式。
    /// <see cref="InEditingModes"/> 指定允许用户对选定的要素执行的值。
    /// 将 <see cref="InEditingModes.Translate"/> 值设置为 <see cref="Shapefile"/> 时，表示应用程序当前处于平移（拖尾）模式。
    /// 在平移模式下，用户仅能移动选定的要素。
    /// 将 <see cref="InEditingModes.Resize"/> 值设置为 <see cref="Shapefile"/> 时，表示应用程序当前处于缩放模式。
    /// 在缩放模式下，用户既可以移动要素，也可以调整其大小。
    /// 将 <see cref="InEditingModes.Rotation"/> 值设置为 <see cref="Shapefile"/> 时，表示应用程序当前处于旋转模式。
    /// 在旋转模式下，用户既可以移动要素，也可以对选定的要素进行旋转。
    /// 将 <see cref="InEditingModes.Reshape"/> 值设置为 <see cref="Shapefile"/> 时，表示应用程序当前处于形状模式。
    /// 在形状模式下，用户可以调整连接到选定要素上的节点的大小，但不能移动或添加节点。
    /// </remarks>
    [Flags]
    public enum InEditingModes
    {
        /// <summary>
        /// 不表示变换模式。用作设置的枚举变量，以禁用变换模式。
        /// </summary>
        None = 0x00,
        /// <summary>
        ///  用户只能移动选定的要素。
        /// </summary>
        Translate = 0x01,
        /// <summary>
        ///  用户既可以移动要素，也可以调整其大小。
        /// </summary>
        Resize = 0x04,
        /// <summary>
        ///  用户既可以移动要素，也可以对选定的要素进行旋转。
        /// </summary>
        Rotation = 0x02,
        /// <summary>
        ///  用户可以调整连接到线或面对象所选要素上的节点的大小，但不能移动或添加节点。
        /// </summary>
        Reshape = 0x08,
    }
}
