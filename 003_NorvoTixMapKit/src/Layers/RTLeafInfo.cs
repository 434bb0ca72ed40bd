/*
 * Holds one deletion candidate that RTLeaf.FindLeaves produces: the leaf, the record's position
 * within that leaf, and the id string read from the ids file for that record.
 */
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{   
    class RTLeafInfo
    {
        RTLeaf leaf;
        /// <summary>
        /// 0-based position in the leaf's record order, the index GetRecord takes, not the block
        /// number in the ids file.
        /// </summary>
        int recordId;
        string featureId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTLeafInfo(RTLeaf leaf, int recordId, string featureId)
        {
            this.Leaf = leaf;
            this.RecordId = recordId;
            this.FeatureId = featureId;
        }
        public RTLeaf Leaf
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return leaf;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                leaf = value;
            }
        }
        public int RecordId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return recordId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                recordId = value;
            }
        }
        public string FeatureId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return featureId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                featureId = value;
            }
        }
    }
}
