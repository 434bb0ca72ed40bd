/*
 * Top node of the quadtree, centred on the origin: items for which GetRelativeQuad returns -1 stay
 * at the root, others go into one of four quadrant nodes, created or rebuilt to cover the bound.
 */
using NorvoTix.MapKit.Geometries;
namespace NorvoTix.MapKit.Layers
{
    internal class Root : NodeBase
    {
        static readonly GeoPoint center = new GeoPoint(0, 0);
        public void Insert(GeoBound bound, object item)
        {
            int index = NodeBase.GetRelativeQuad(bound, center);
            if (index == -1)
            {
                FinalInsert(item);
            }
            else
            {
                Node node = nodes[index];
                // A missing quadrant node, or one that cannot hold the bound, is rebuilt from the
                // old node and the bound.
                if (node == null || !node.Bound.Contains(bound))
                {
                    Node newNode = Node.CreateNode(node, bound) as Node;
                    nodes[index] = newNode;
                }
                this.InsertIntoNode(nodes[index], bound, item);
            }
        }
        private void InsertIntoNode(Node node, GeoBound bound, object item)
        {
            // If the node still does not contain the bound, the item is not stored.
            if (!node.Bound.Contains(bound))
                return;
            bool isx = IntervalSize.LessThan(bound.MinX, bound.MaxX);
            bool isy = IntervalSize.LessThan(bound.MinY, bound.MaxY);
            NodeBase child;
            // Bounds with width or height go through GetNWNode; point-like bounds use
            // GetSingleNode.
            if (isx || isy)
            {
                child = node.GetNWNode(bound);
            }
            else
            {
                child = node.GetSingleNode(bound);
            }
            child.FinalInsert(item);
        }

        /// <summary>
        /// The root matches every search and containment test, so it never filters out a query.
        /// </summary>
        protected override bool IsSearchMatch(GeoBound b)
        {
            return true;
        }
        protected override bool IsContains(GeoBound b)
        {
            return true;
        }
    }
}
