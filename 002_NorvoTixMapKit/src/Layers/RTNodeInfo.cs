/*
 * Pairs an R-tree node with a minimum distance and orders instances by that distance, so a sort
 * puts the smallest distance first.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Represents a node and it's distance from a point
	/// </summary>
    internal class RTNodeInfo : IComparable  
    {
        public RTNodeInfo(double minDistance, RTNode node)
        {
            this.MinDistance = minDistance;
            this.Node = node;
        }

        public RTNode Node { get; set; }

        public double MinDistance { get; set; }

        public int CompareTo(object OtherRTNodeinfo)
        {
            // A non-RTNodeInfo argument makes the cast throw; a null argument fails on the next
            // line.
            RTNodeInfo obj = (RTNodeInfo)OtherRTNodeinfo;
            return this.MinDistance.CompareTo(obj.MinDistance);
        }
    }
}
