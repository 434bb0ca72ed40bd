using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A quadtree node below the root: a grid-aligned square cell whose side is 2 to the power of
    /// its level; each subnode is one quarter of it, one level down.
    /// </summary>
    internal class Node : NodeBase
    {
        private readonly GeoBound bound;
        private readonly GeoPoint centre;
        private readonly int level;

        public Node(GeoBound bound, int level)
        {
            this.bound = bound;
            this.level = level;
            centre = new GeoPoint((bound.MinX + bound.MaxX) / 2, (bound.MinY + bound.MaxY) / 2);
        }

        public GeoBound Bound
        {
            get { return bound; }
        }

        /// <summary>
        /// The smallest cell that holds both the given node and the added bound, with that node
        /// filed beneath it.
        /// </summary>
        public static Node CreateExpanded(Node node, GeoBound addBound)
        {
            GeoBound expandBound = new GeoBound(addBound.MinX, addBound.MinY, addBound.MaxX, addBound.MaxY);
            if (node != null) expandBound.Expand(node.bound);

            Key key = new Key(expandBound);
            Node largerNode = new Node(key.Bound, key.Level);
            if (node != null) largerNode.InsertNode(node);
            return largerNode;
        }

        /// <summary>
        /// The deepest node, created as needed, whose cell holds the whole bound.
        /// </summary>
        public Node GetNode(GeoBound searchBound)
        {
            int index = GetSubnodeIndex(searchBound, centre);
            return index == -1 ? this : GetSubnode(index).GetNode(searchBound);
        }

        /// <summary>
        /// The deepest existing node whose cell holds the whole bound.
        /// </summary>
        public NodeBase Find(GeoBound searchBound)
        {
            int index = GetSubnodeIndex(searchBound, centre);
            if (index == -1 || subnode[index] == null) return this;
            return subnode[index].Find(searchBound);
        }

        protected override bool IsSearchMatch(GeoBound searchBound)
        {
            return !bound.Disjoints(searchBound);
        }

        protected override bool IsNotWithin(GeoBound searchBound)
        {
            return !searchBound.Contains(bound);
        }

        private void InsertNode(Node node)
        {
            int index = GetSubnodeIndex(node.bound, centre);
            if (node.level == level - 1)
            {
                subnode[index] = node;
            }
            else
            {
                Node childNode = CreateSubnode(index);
                childNode.InsertNode(node);
                subnode[index] = childNode;
            }
        }

        private Node GetSubnode(int index)
        {
            if (subnode[index] == null) subnode[index] = CreateSubnode(index);
            return subnode[index];
        }

        private Node CreateSubnode(int index)
        {
            double minX = index % 2 == 0 ? bound.MinX : centre.X;
            double maxX = index % 2 == 0 ? centre.X : bound.MaxX;
            double minY = index < 2 ? bound.MinY : centre.Y;
            double maxY = index < 2 ? centre.Y : bound.MaxY;
            return new Node(new GeoBound(minX, minY, maxX, maxY), level - 1);
        }
    }
}
