/*
 * Pairs an RTNode with a double MinDistance and makes the pair comparable on that value alone, so
 * sorting a list of them puts the smallest distance first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class RTNodeInfo : IComparable
    {
        private RTNode node;
        private double minDistance;

        public RTNodeInfo(double minDist, RTNode node)
        {
            this.MinDistance = minDist;
            this.Node = node;
        }

        public RTNode Node
        {
            get { return node; }
            set { node = value; }
        }

        public double MinDistance
        {
            get { return minDistance; }
            set { minDistance = value; }
        }

        /// <summary>
        /// Compares this object
        /// </summary>
        public int CompareTo(object rhs)
        {
            // Any other argument type throws InvalidCastException here.
            RTNodeInfo r = (RTNodeInfo)rhs;

            // Double.CompareTo places NaN below every number.
            return MinDistance.CompareTo(r.MinDistance);
        }
    }
}
