/*
 * Holds placements keyed by their IKey names and acts on them together: Draw draws each one in
 * turn against the same map state, and disposing the group disposes every member.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System;

namespace NorvoTix.MapKit.WinForms
{
    /// <summary>
    /// 自定义装饰器
    /// </summary>
    public class PlacementGroup : KeyedCollection<Placement>, IDisposable, IKey
    {

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }


        string IKey.GetKey()
        {
            return Name;
        }

        /// <summary>
        /// 绘制组内所有装饰
        /// </summary>
        public void Draw(System.Drawing.Graphics g, MapInfo mapInfo)
        {
            // Items drawn later paint over earlier ones where they overlap.
            this.ForEach(item => item.Draw(g, mapInfo));
        }


        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Members are disposed only on an explicit Dispose; the finalizer path leaves them
            // alone.
            if (disposing)
            {
                this.ForEach(item => item.Dispose());
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~PlacementGroup()
        {
            Dispose(false);
        }

    }
}
