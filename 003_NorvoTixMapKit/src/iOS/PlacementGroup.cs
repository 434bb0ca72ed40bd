/*
 * Keeps a named collection of Placement views and mirrors it into one container UIView. The
 * container's subviews are kept in the same order as the items: the insert, set, remove and clear
 * overrides add, swap, remove and dispose subviews at matching indexes. Draw stores a MapInfo and
 * redraws every item with it. Items added later are drawn by the CollectionChanged handler with
 * that stored MapInfo.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using UIKit;
using System.Xml.Linq;

namespace NorvoTix.MapKit.iOS
{
	public class PlacementGroup : KeyedCollection<Placement>, IKey, IStorable
	{
		private UIView container;
		private MapInfo mapInfo;

		public PlacementGroup()
		{
		    // A fresh GUID gives each group a distinct name, which is also its key, until Name is
		    // changed or loaded from XML.
		    Name = Guid.NewGuid().ToString();
			container = new UIView();
			container.ContentMode = UIViewContentMode.ScaleToFill;
			container.AutoresizingMask = UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleBottomMargin;
			CollectionChanged+= PlacementGroup_CollectionChanged;
		}
		private void PlacementGroup_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (var item in e.NewItems)
				{
					var p = item as Placement;
					// Before any Draw, the stored MapInfo is null and Placement.Draw returns
					// without positioning the item.
					p?.Draw(mapInfo);
				}
			}
		}

	    public string Name { get; set; }

	    protected MapInfo MapInfo
		{
			get { return mapInfo; }
		}

		public UIView Container
		{
			get { return container; }
		}

		string IKey.GetKey()
		{
			return Name;
		}

        /// <summary>
        /// Redraw the collection.
        /// </summary>
        public void Draw(MapInfo mapInfo)
		{
			if (mapInfo == null)
				return;
			this.mapInfo = mapInfo;
			foreach (var item in this)
				item.Draw(mapInfo);
        }

		/// <summary>
		/// Redraw the collection using the previous MapInfo.
		/// </summary>
		public void Refresh()
		{
			Draw(mapInfo);
		}

        public void LoadFromXml(XElement state)
        {
            Name = StorageHelper.ReadText(state, "Name");
            StorageHelper.ReadCollection(state, "Items", this, e => StorageHelper.LoadStorable<Placement>(e));
        }

        public XElement SaveAsXml()
        {
            var state = StorageHelper.CreateObjectRoot(this, "PlacementGroup");
            StorageHelper.AppendText(state, "Name", Name);
            StorageHelper.AppendEnumerable(state, "Items", this, StorageHelper.SaveStorable);
            return state;
        }

        protected override void InsertItem(int index, Placement item)
		{
			base.InsertItem(index, item);
			// The subview is inserted at the item's index so that RemoveItem and SetItem can find
			// it by index. A view that is already in the container is not inserted twice.
			if (!container.Subviews.Any(v => v == item))
			{
				container.InsertSubview(item, index);
			}
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// Walking backwards keeps each index valid while subviews are removed. Every subview
			// of the container is disposed, not only the items.
			for (int i = container.Subviews.Length - 1; i >= 0; i--)
			{
				var v = container.Subviews[i];
				v.RemoveFromSuperview();
				v.Dispose();
			}
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			if (container.Subviews.Length > index)
			{
				var v = container.Subviews[index];
				v.RemoveFromSuperview();
				v.Dispose();
			}
		}

		protected override void SetItem(int index, Placement item)
		{
			base.SetItem(index, item);
            if (container.Subviews.Length > index)
			{
				var v = container.Subviews[index];
				if (v == item)
					return;
				v.RemoveFromSuperview();
				container.InsertSubview(item, index);
				v.Dispose();
				v = null;
			}
		}
	}
}
