/*
 * Fills the collection with four built-in behaviors, each stored under one of the static key
 * strings below, and exposes typed properties that look each one up by that same key. Keys come
 * from each behavior's Name, so the constructor and the getters must use the same string for a
 * lookup to find its entry.
 */
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// MouseBehavior 的集合类
    /// </summary>
    public class MouseBehaviorCollection : Shared.KeyedCollection<MouseBehavior>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MouseBehaviorCollection()
        {
            // Name must be set here because MouseBehavior.GetKey returns Name, so the key string
            // assigned is what the getters below look up.
            this.Add(new ViewportBehavior() { Name = ViewportBehaviorKey });
            this.Add(new TrackBehavior() { Name = TrackBehaviorKey });
            this.Add(new EditBehavior() { Name = EditBehaviorKey });
            this.Add(new ZoomBoxBehavior() { Name = ZoomBoxBehaviorKey });
        }

        /// <summary>
        /// 区域放大MouseBehavior
        /// </summary>
        public ZoomBoxBehavior ZoomBoxBehavior
        {
            get
            {
                // The as cast yields null, not an exception, if the item stored under this key is
                // not a ZoomBoxBehavior.
                return this[ZoomBoxBehaviorKey] as ZoomBoxBehavior;
            }
        }

        /// <summary>
        /// 编辑MouseBehavior
        /// </summary>
        public EditBehavior EditBehavior
        {
            get
            {
                return this[EditBehaviorKey] as EditBehavior;
            }
        }

        /// <summary>
        /// 追踪MouseBehavior
        /// </summary>
        public TrackBehavior TrackBehavior
        {
            get
            {
                return this[TrackBehaviorKey] as TrackBehavior;
            }
        }

        /// <summary>
        /// 漫游MouseBehavior
        /// </summary>
        public ViewportBehavior ViewportBehavior
        {
            get
            {
                // Like the other getters, this returns null if the entry under "Viewport" is of
                // another type.
                return this[ViewportBehaviorKey] as ViewportBehavior;
            }
        }

        /// <summary>
        /// 获取系统内置的区域放大MouseBehavior的Name
        /// </summary>
        internal static readonly string ZoomBoxBehaviorKey = "ZoomBox";

        /// <summary>
        /// 获取系统内置的编辑MouseBehavior的Name
        /// </summary>
        internal static readonly string EditBehaviorKey = "Edit";

        /// <summary>
        /// 获取系统内置的追踪MouseBehavior的Name
        /// </summary>
        internal static readonly string TrackBehaviorKey = "Track";

        /// <summary>
        /// 获取系统内置的漫游MouseBehavior的Name
        /// </summary>
        internal static readonly string ViewportBehaviorKey = "Viewport";
    }
}
