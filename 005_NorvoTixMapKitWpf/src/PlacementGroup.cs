/*
 * Keeps an ordered, keyed set of placements together with a Canvas that hosts them as children,
 * mirroring insertions, replacements, removals and clears onto the canvas so it can be added to
 * the visual tree as one layer. Draw caches the map context and redraws each member; Refresh
 * repeats that with the cached context, and new or replacing items are drawn with it as they
 * arrive. The group and its items persist as XML under Name and Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Controls;

namespace NorvoTix.MapKit.Wpf
{
    public class PlacementGroup : KeyedCollection<Placement>, IKey, IStorable
    {
        private Canvas _container;
        private MapInfo _mapInfo;
        private string _name;

        public PlacementGroup()
        {
            // A random GUID gives each new group a distinct key until LoadFromXml or a caller sets
            // Name.
            this.Name = Guid.NewGuid().ToString();
            this._container = new Canvas();
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        protected MapInfo MapInfo
        {
            get
            {
                return this._mapInfo;
            }
        }

        public Canvas Container
        {
            get { return this._container; }
        }

        string IKey.GetKey()
        {
            return this.Name;
        }

        public void Draw(MapInfo mapInfo)
        {
            if (mapInfo == null)
            {
                return;
            }

            this._mapInfo = mapInfo;

            foreach (Placement placement in this)
            {
                placement.Draw(mapInfo);
            }
        }

        public void Refresh()
        {
            Draw(_mapInfo);
        }

        public void LoadFromXml(XElement state)
        {
            this.Name = state.ReadText("Name");
            state.ReadCollection<Placement>("Items", this, StorageHelper.LoadStorable<Placement>);
        }

        public XElement SaveAsXml()
        {
            XElement parent = StorageHelper.CreateObjectRoot(this, "PlacementGroup");
            parent.AppendText("Name", Name);
            parent.AppendEnumerable<Placement>("Items", this, StorageHelper.SaveStorable);
            return parent;
        }

        protected override void InsertItem(int index, Placement item)
        {
            // The canvas child is inserted at the same index so the canvas keeps the collection's
            // order; null items and items already on the canvas are not added, and with no cached
            // context yet the item's Draw does nothing.
            base.InsertItem(index, item);
            if (!_container.Children.Contains(item) && item != null)
            {
                _container.Children.Insert(index, item);
                item.Draw(_mapInfo);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _container.Children.Clear();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // The bounds check keeps RemoveAt from throwing when the canvas holds fewer children
            // than the collection.
            if (_container.Children.Count > index)
            {
                _container.Children.RemoveAt(index);
            }
        }

        protected override void SetItem(int index, Placement item)
        {
            base.SetItem(index, item);
            if (_container.Children.Count > index && item != null)
            {
                _container.Children[index] = item;
                item.Draw(_mapInfo);
            }
        }
    }
}
