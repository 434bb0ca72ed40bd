using System;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Represents a node and its distance from a point
	/// </summary>
    internal class RTRecordInfo : IComparable
    {
        /// <summary>
        /// A constructor that takes the MinDistance and its node.
        /// </summary>
        public RTRecordInfo(double minDistance, RTRecord rtRecord)
        {
            this.minDistance = minDistance;
            this.RTRecord = rtRecord;
        }

        public int CompareTo(object nodeSearchResult2)
        {
            RTRecordInfo nodeInfo = (RTRecordInfo)nodeSearchResult2;
            return this.minDistance.CompareTo(nodeInfo.minDistance);
        }

        public double minDistance;
        public RTRecord RTRecord;
    }
}
