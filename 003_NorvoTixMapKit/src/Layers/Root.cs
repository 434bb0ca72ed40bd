/*
 * Top node of a spatial tree centred on the origin (0,0). Each item goes into the subnode chosen
 * from its bounds relative to the origin, or stays on the root when no subnode index applies.
 * Subnodes are created or enlarged on demand so they contain the item, and the root answers true
 * to both search checks.
 */
using NorvoTix.MapKit.Geometries;
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class Root : NodeBase
    {
        private static readonly GeoPoint origin;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Root()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(GeoBound itemEnv, object item)
        {
            int index = NodeBase.GetSubnodeIndex(itemEnv, origin);
            // An index of -1 means no subnode is chosen, so the item is kept on the root itself.
            if (index == -1)
            {
                Add(item);
                return;
            }
            // if the node is missing or does not fully contain the item then we need to expand the node
            Node node = subnode[index];
            if (node == null || !node.Bound.Contains(itemEnv))
            {
                Node big = Node.CreateExpanded(node, itemEnv);
                subnode[index] = big;
            }
            InsertContained(subnode[index], itemEnv, item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InsertContained(Node tree, GeoBound itemEnv, object item)
        {
            // Items outside the subnode's bound are dropped without error; Insert expands the
            // subnode beforehand so the bound holds.
            if (!tree.Bound.Contains(itemEnv)) return;
            bool isZeroX = IntervalSize.IsZeroWidth(itemEnv.MinX, itemEnv.MaxX);
            bool isZeroY = IntervalSize.IsZeroWidth(itemEnv.MinY, itemEnv.MaxY);
            // A bound of zero width on either axis uses Find instead of GetNode to pick the target
            // node.
            NodeBase node = isZeroX | isZeroY ? tree.Find(itemEnv) : tree.GetNode(itemEnv);
            node.Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool IsSearchMatch(GeoBound searchEnv)
        {
            // Both search checks return true unconditionally for the root.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool IsNotWithin(GeoBound searchEnv)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Root()
        {
            // The fixed origin used for every subnode index calculation.
            origin = new GeoPoint(0.0, 0.0);
        }
    }
}
