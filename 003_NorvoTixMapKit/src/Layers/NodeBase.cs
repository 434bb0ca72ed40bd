using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A quadtree node: the items filed at this node and up to four subnodes, numbered 0 south-west,
    /// 1 south-east, 2 north-west and 3 north-east of the node's centre.
    /// </summary>
    internal abstract class NodeBase
    {
        protected Node[] subnode;
        private readonly List<object> items;

        protected NodeBase()
        {
            subnode = new Node[4];
            items = new List<object>();
        }

        /// <summary>
        /// The quarter around the centre that holds the whole bound, or -1 when the bound crosses
        /// one of the axes through the centre.
        /// </summary>
        public static int GetSubnodeIndex(GeoBound bound, GeoPoint centre)
        {
            int index = -1;
            if (bound.MinX >= centre.X)
            {
                if (bound.MinY >= centre.Y) index = 3;
                if (bound.MaxY <= centre.Y) index = 1;
            }

            if (bound.MaxX <= centre.X)
            {
                if (bound.MinY >= centre.Y) index = 2;
                if (bound.MaxY <= centre.Y) index = 0;
            }

            return index;
        }

        public void Add(object item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Removes the item from the first node under this one that holds it, and drops subnodes
        /// left with nothing in them.
        /// </summary>
        public bool Remove(GeoBound itemBound, object item)
        {
            if (!IsSearchMatch(itemBound)) return false;

            for (int i = 0; i < 4; i++)
            {
                if (subnode[i] != null && subnode[i].Remove(itemBound, item))
                {
                    if (subnode[i].IsPrunable) subnode[i] = null;
                    return true;
                }
            }

            return items.Remove(item);
        }

        public void AddAllItems(List<object> result)
        {
            result.AddRange(items);
            foreach (Node node in subnode)
            {
                node?.AddAllItems(result);
            }
        }

        /// <summary>
        /// Adds the items of every node whose bound meets the search bound; they are candidates,
        /// not exact matches.
        /// </summary>
        public void AddItemsOverlapping(GeoBound searchBound, List<object> result)
        {
            if (!IsSearchMatch(searchBound)) return;

            result.AddRange(items);
            foreach (Node node in subnode)
            {
                node?.AddItemsOverlapping(searchBound, result);
            }
        }

        /// <summary>
        /// Adds the items of every node that does not lie inside the search bound.
        /// </summary>
        public void AddItemsNotWithin(GeoBound searchBound, List<object> result)
        {
            if (!IsNotWithin(searchBound)) return;

            result.AddRange(items);
            foreach (Node node in subnode)
            {
                node?.AddItemsNotWithin(searchBound, result);
            }
        }

        private bool IsPrunable
        {
            get { return items.Count == 0 && subnode[0] == null && subnode[1] == null && subnode[2] == null && subnode[3] == null; }
        }

        protected abstract bool IsSearchMatch(GeoBound searchBound);

        protected abstract bool IsNotWithin(GeoBound searchBound);
    }
}
