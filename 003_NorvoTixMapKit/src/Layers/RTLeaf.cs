/*
 * Implements the leaf level of the R-tree. Each query walks this leaf's records with
 * GetFirstRecord and then GetNextRecord until null, adds each record that passes a spatial test to
 * the caller's list, and returns how many it added. Insertion goes straight into this node's page.
 * Splitting builds two new empty leaf pages in the same R-tree file and data type before handing
 * off to SplitNodeByType. For deletion, FindLeaf returns the first record that matches the
 * target's point or rectangle, while FindLeaves reports every match together with its id string
 * looked up in RTIdsEngine.
 */
using System;
using NorvoTix.MapKit.Layers;
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;


namespace NorvoTix.MapKit.Layers
{
    internal class  RTLeaf: RTNode
    {
        #region CTOR

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTLeaf(RTLeafPage page) : base(page)
        {
        }

        #endregion

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int GetAllRecordsIDSetInThisNode(ref ArrayList al)
        {
            // The count comes from the page rather than the loop; it equals the number of records
            // appended here.
            Int32 count = GetRecordCount();
            for (RTRecord rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
                al.Add(rec);

            return count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int Contains(RTRectangle rt, ref ArrayList al)
        {
            // Counts only matches, so the return value is the number of entries this call added to
            // al, which may already hold results from other nodes.
            Int32 count = 0; 

            for (RTRecord rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
                if(rec.IsContains(rt))
                {
                    count++;
                    al.Add(rec);
                }
            return count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int Contained(RTRectangle rt, ref ArrayList al)
        {       
            Int32 count = 0;

            for (RTRecord rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
                if (rec.IsContained(rt))
                {
                    count++;
                    al.Add(rec);
                }
            return count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int NotContained(RTRectangle rt, ref ArrayList al)
        {
            Int32 count = 0;

            // Complement of Contained: collects each record whose IsContained test with rt fails.
            for (RTRecord rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
                if (!rec.IsContained(rt))
                {
                    count++;
                    al.Add(rec);
                }
            return count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int Overlaps(RTRectangle rt, ref ArrayList al)
        {
            Int32 count = 0;

            for (RTRecord rec = GetFirstRecord(); rec != null; rec = GetNextRecord())
                if (rec.IsOverlaps(rt))
                {
                    count++;
                    al.Add(rec);
                }

            return count;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool InsertRecord(RTRecord rec, ref RTNode[] nodeList)
        {
            // Leaves take the record directly into their own page; nodeList is passed along for
            // the split result.
            return InsertRecordInThisNode(rec, ref nodeList);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool SplitNode(RTRecord insertRec, out RTNode[] nodeList)
        {
            // Starts empty so the out parameter is assigned before SplitNodeByType runs.
            nodeList = new RTNode[0];
            RTFile data = dataPage.GetRtreeFile();
            RtreeIndexDataType type = dataPage.GetFileType();
            // Both halves are fresh pages in the same file and of the same index data type; the
            // new-page constructor sets them up as empty.
            RTLeaf left = new RTLeaf(new RTLeafPage(data,type));
            RTLeaf right = new RTLeaf(new RTLeafPage(data, type));
            RTLeaf[] lList = new RTLeaf[2];
            lList[0] = left;
            lList[1] = right;

            return SplitNodeByType(insertRec, lList, out nodeList);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool FindLeaf(RTRecord delRec, ref Int32 idx, out RTLeaf leafToDel)
        {
            bool bFind = false;
            leafToDel = null;
            int len = GetRecordCount();

            for (int i = 0; i < len; i++)
            {
                RTRecord rec = GetRecord(i);

                // Point files compare by point and all others by rectangle, and only exact
                // equality counts, so the caller must pass the same geometry that was inserted.
                if (GetFileType() == RtreeIndexDataType.Point)
                {
                    RTPoint pt = rec.GetPoint();
                    RTPoint delPt = delRec.GetPoint();

                    if (pt.IsEquals(delPt))
                    {
                        // idx is written only on a match; on failure the caller's value is left as
                        // it was and leafToDel stays null.
                        idx = i;
                        bFind = true;
                        leafToDel = this;
                        return bFind;
                    }
                }
                else
                {
                    var rect = rec.GetRectangle();
                    var delRect = delRec.GetRectangle();
                    if (rect.IsEquals(delRect))
                    {
                        idx = i;
                        leafToDel = this;
                        bFind = true;
                        return bFind;

                    }
                }
            }
            return bFind;

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void FindLeaves(RTRecord delRec, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
        {
            int len = GetRecordCount();

            for (int i = 0; i < len; i++)
            {
                bool bFind = false;
                // Unlike FindLeaf, every matching record is reported, so two records with
                // identical rectangles yield two entries.
                int idx = i;
                RTLeaf leafToDel = null;
                RTRecord rec = GetRecord(i);

                if (GetFileType() == RtreeIndexDataType.Point)
                {
                    RTPoint pt = rec.GetPoint();
                    RTPoint delPt = delRec.GetPoint();

                    if (pt.IsEquals(delPt))
                    {
                        bFind = true;
                        leafToDel = this;
                    }
                }
                else
                {
                    var rect = rec.GetRectangle();
                    var delRect = delRec.GetRectangle();

                    if (rect.IsEquals(delRect))
                    {                       
                        leafToDel = this;
                        bFind = true;
                    }
                }

                if (bFind)
                {
                    // The id is read from the block stored in the record's Data, while idx keeps
                    // the record's position within this leaf for the removal.
                    string id = idsEngine.GetId((int)rec.Data);
                    leaves.Add(new RTLeafInfo(leafToDel, idx, id));
                }
            }
        }
        #endregion
    }
}
