/*
 * Pairs an RTRecord with a distance and sorts ascending by minDistance, like RTNodeInfo but with
 * public fields; a non-RTRecordInfo argument throws InvalidCastException.
 */
using System;

namespace NorvoTix.MapKit.Layers
{
    internal class RTRecordInfo : IComparable
    {
        public double minDistance;
        public RTRecord record;

        public RTRecordInfo(double minDist, RTRecord record)
        {
            this.minDistance = minDist;
            this.record = record;
        }

        public int CompareTo(object rhs)
        {
            RTRecordInfo r = (RTRecordInfo)rhs;

            return minDistance.CompareTo(r.minDistance);
        }
    }
}
