/*
 * Answers spatial queries and record lookups at the bottom level of an R-tree, where a node holds
 * records instead of child nodes. Each search walks the node's records with the
 * GetFirstRecord/GetNextRecord cursor and tests each record against the query rectangle. It
 * appends hits to the caller's list and returns how many it added, so results from several leaves
 * build up in one list. A split builds two new leaf pages in the same file and hands them to the
 * shared split routine. Lookups report matches as RTLeafInfo values, each pairing a leaf and a
 * slot position with a feature id.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers;

internal class RTLeaf : RTNode
{
    public RTLeaf(RTLeafPage page)
        : base(page)
    {
    }

    #region Spatial Search

    /// <summary>
    /// Adds every record without filtering; the returned count comes from GetChildCount before the
    /// loop, not from counting the records added.
    /// </summary>
    internal override int CollectRecords(ref ArrayList results)
    {
        RTRecord record;
        int count = GetChildCount();
        for (record = GetFirstRecord(); record != null; record = GetNextRecord())
        {
            results.Add(record);
        }

        return count;
    }

    /// <summary>
    /// Keeps records whose own Contains test accepts aRectangle; the count covers records added by
    /// this call only, not the list's total.
    /// </summary>
    internal override int Contains(RTRectangle aRectangle, ref ArrayList results)
    {
        int count = 0;
        RTRecord record;
        for (record = GetFirstRecord(); record != null; record = GetNextRecord())
        {
            if (record.Contains(aRectangle))
            {
                count++;
                results.Add(record);
            }
        }

        return count;
    }

    /// <summary>
    /// Selects the records for which IsContained(aRectangle) is true.
    /// </summary>
    internal override int IntersectsWindow(RTRectangle aRectangle, ref ArrayList results)
    {
        var count = 0;
        RTRecord record;

        for (record = GetFirstRecord(); record != null; record = GetNextRecord())
        {
            if (record.IsContained(aRectangle))
            {
                count++;
                results.Add(record);
            }
        }

        return count;
    }

    /// <summary>
    /// Uses the negation of the IsContained test that IntersectsWindow uses, so within one leaf a
    /// record goes to exactly one of the two result lists.
    /// </summary>
    internal override int DisjointWindow(RTRectangle aRectangle, ref ArrayList results)
    {
        int count = 0;
        RTRecord record;
        for (record = GetFirstRecord(); record != null; record = GetNextRecord())
        {
            if (!record.IsContained(aRectangle))
            {
                count++;
                results.Add(record);
            }
        }

        return count;
    }

    /// <summary>
    /// Uses the record's Intersects test instead of either containment test.
    /// </summary>
    internal override int Overlaps(RTRectangle aRectangle, ref ArrayList results)
    {
        int count = 0;
        RTRecord record;
        for (record = GetFirstRecord(); record != null; record = GetNextRecord())
        {
            if (record.Intersects(aRectangle))
            {
                count++;
                results.Add(record);
            }
        }

        return count;
    }

    #endregion Spatial Search

    #region Insert

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal override bool Add(RTRecord record, ref RTNode[] nodes) {
        // Passes the same nodes array to the inherited Insert and returns its result unchanged.
        bool returnData = Insert(record, ref nodes);

        return returnData;
    }

    internal override bool Split(RTRecord newRecord, out RTNode[] splitedNodes) {
        // Assigns the out parameter before SplitNode replaces it.
        splitedNodes = new RTNode[0];

        var file = m_Page.GetRTFile();
        var indexDataType = m_Page.GetRtreeIndexDataType();

        // Both new leaves take this page's file and index data type, so records moved into them
        // are written the same way; the two-argument page constructor initializes each new page.
        RTLeafPage page = new RTLeafPage(file, indexDataType);
        RTLeaf leaf1 = new RTLeaf(page);

        RTLeafPage leafPage1 = new RTLeafPage(file, indexDataType);
        RTLeaf leafPage2 = new RTLeaf(leafPage1);

        var leaves = new[] { leaf1, leafPage2 };

        var done = SplitNode(newRecord, leaves, out splitedNodes);

        return done;
    }

    #endregion Insert

    /// <summary>
    /// Linear scan that stops at the first match. Point indexes compare the stored points with
    /// Equals; all other index types compare the record MBRs with IsEqual. On a miss it returns
    /// false with leaf null and position as the caller passed it.
    /// </summary>
    internal override bool TryGetRecordIndexInTree(RTRecord aRecord, ref int position, out RTLeaf leaf) {
        bool returnData = false;
        leaf = null;

        var count = GetChildCount();
        for (int i = 0; i < count; i++) {
            var record = GetRecord(i);
            var indexType = GetIndexDataType();
            if (indexType == RtreeIndexDataType.Point) {
                var point = record.GetPoint();
                var otherpoint = aRecord.GetPoint();
                if (point.Equals(otherpoint)) {
                    position = i;
                    returnData = true;
                    leaf = this;
                    return returnData;
                }
            } else {
                RTRectangle r = record.RecordMBR();
                RTRectangle otherrec = aRecord.RecordMBR();
                if (r.IsEqual(otherrec)) {
                    position = i;
                    leaf = this;

                    returnData = true;
                    return returnData;
                }
            }
        }
        return returnData;
    }

    /// <summary>
    /// Unlike the single lookup, this collects every matching record and pairs each position with
    /// the id the ids engine holds for the block stored in its Data.
    /// </summary>
    internal override void GetRecordIndexInTree(RTRecord aRecord, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine) {
        bool returnData = false;

        var count = GetChildCount();
        for (int i = 0; i < count; i++) {
            // Reset on each pass so a match on one record does not carry over to the next; every
            // matching slot adds its own RTLeafInfo, so equal keys give several entries.
            returnData = false;
            var pos = i;
            RTLeaf leaf = null;
            var record = GetRecord(i);

            var indexType = GetIndexDataType();
            if (indexType == RtreeIndexDataType.Point) {
                var point = record.GetPoint();
                var otherpoint = aRecord.GetPoint();
                if (point.Equals(otherpoint)) {
                    returnData = true;
                    leaf = this;
                }
            } else {
                RTRectangle r = record.RecordMBR();
                RTRectangle otherrec = aRecord.RecordMBR();
                if (r.IsEqual(otherrec)) {
                    leaf = this;
                    returnData = true;
                }
            }

            if (returnData) {
                // The record's Data is cast to int and used as the key for the ids engine's
                // feature id string.
                var fid = idsEngine.GetString((int)record.Data);
                leaves.Add(new RTLeafInfo(leaf, pos, fid));
            }
        }
    }
}

/// <summary>
/// Holds one lookup hit: the leaf that has the record, the record's slot position in that leaf
/// (RecordId), and the feature id resolved from the record's Data.
/// </summary>
internal class RTLeafInfo {
    private RTLeaf leaf;

    private int recordId;

    private string featureId;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RTLeafInfo(RTLeaf aLeaf, int aRecord, string fid) {
        Leaf = aLeaf;
        RecordId = aRecord;
        FeatureId = fid;
    }

    public RTLeaf Leaf {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => leaf;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => leaf = value;
    }

    public int RecordId {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => recordId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => recordId = value;
    }

    public string FeatureId {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => featureId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => featureId = value;
    }
}
