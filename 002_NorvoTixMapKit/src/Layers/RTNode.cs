using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /*!
    RTNode Class implementation from which RTLeaf and RTChild inherits.
     */
    internal class RTNode
    {
        /*! Node's data page. */
        protected RTDataPage m_Page;

        /*! Record's position. */
        protected int m_i_EnumerationPos = 0;

        /*! An internal *RTNode* class constructor. */
        internal RTNode(RTDataPage p)
        {
            m_Page = p;
        }

        /*! A static method that creates a RTNode object. It is important to notice that it returns a RTLeaf or a RTChild at appropriate depending of whether the node is a leaf or child node.
         * \param p RTDataPage object - node's data.
         * */
        internal static RTNode CreateNode(RTDataPage p)
        {
            RTNode node;

            // Get node level
            ushort usLevel = p.GetNodeLevel();

            // Determine whether this node is a Leaf or a Child node.
            if (usLevel == 1)
            {
                // The same page number is reopened as a leaf or child page, chosen by the stored
                // level.
                RTLeafPage lp = new RTLeafPage(p.GetFile(), p.PageNo, p.GetIndexDataType());
                node = new RTLeaf(lp);
            }
            else
            {
                RTChildPage cp = new RTChildPage(p.GetFile(), p.PageNo, p.GetIndexDataType());
                node = new RTChild(cp);
            }

            return node;
        }

        /*! An *RtreeIndexDataType* get accessor.
         * \return A value indicating the rtree's stored data type - RTPoint or RTRectangle.
         * */
        internal RtreeIndexDataType GetIndexDataType()
        {
            RtreeIndexDataType t = m_Page.GetIndexDataType();
            return t;
        }

        /*! Checks the node's inner structure consistency.
         * \return *True* if the node is ok, else *false*.
         * */
        internal bool CheckConsistency()
        {
            bool b = true;
            int i_NodeNum = GetChildCount();
            if (i_NodeNum > 0)
            {
                // The loop body is empty on purpose. Walking the records only serves to check that
                // enumeration reaches the end.
                for (RTRecord rc = GetFirstRecord(); rc != null; rc = GetNextRecord())
                {
                }

                if (!IsEndOfRecords())
                    b = false;
            }

            if (b)
            {
                for (int i = 0; i < i_NodeNum; i++)
                {
                    RTNode node = GetChild(i);
                    if (node == null)
                        continue;

                    b = b && node.CheckConsistency();
                }
            }

            return b;
        }

        /*! Returns a node child at the specified position.
         * \param i Child position.
         * \return A child node at the specified position.
         * */
        public RTNode GetChild(int i)
        {
            int i_NodeNum = GetChildCount();
            if (i < 0 || i > i_NodeNum)
                return null;

            uint uiRecPgnum = m_Page.GetRecord(i).GetRecordPageNo();

            // Page number 0 marks an entry without a child page, and null is returned for it.
            if (uiRecPgnum == 0)
                return null;

            RTFile f = m_Page.GetFile();
            RtreeIndexDataType t = m_Page.GetIndexDataType();
            RTDataPage p = new RTDataPage(f, uiRecPgnum, t);
            RTNode n = CreateNode(p);
            return n;
        }

        /*! Returns the NodeLevel stored in page.
         * \return The value representing the NodeLevel stored in the page.
         * */
        internal ushort GetNodeLevel()
        {
            ushort levelNum = m_Page.GetNodeLevel();
            return levelNum;
        }

        /*! Sets a value for the NodeLevel attribute of the page.
         * \param lev The NodeLevel to set.
         * */
        internal void SetNodeLevel(ushort lev)
        {
            m_Page.SetNodeLevel(lev);
        }

        /*! Returns the page number.
         * \return The value representing the page number.
         * */
        public uint GetPageNo()
        {
            return m_Page.PageNo;
        }

        /*! Sets a value for the page number.
         * \param pgno The value representing the page number to set.
         * */
        internal void SetPageNo(uint pgno)
        {
            m_Page.SetNodePageNo(pgno);
        }

        // -------------------------- ENUMERATION METHODS
        /*! Returns the first record in the page.
         * \return The RTRecord representing the first record in the page.
         * */
        internal RTRecord GetFirstRecord()
        {
            RTRecord rec = m_Page.GetFirstRecord();
            // Resetting the position keeps m_i_EnumerationPos in step with the page's own cursor.
            m_i_EnumerationPos = 0;
            return rec;
        }

        /*! Returns the next record in the page.
         * \return The RTRecord representing the next record in the page.
         * */
        internal RTRecord GetNextRecord()
        {
            RTRecord rec = m_Page.GetNextRecord();
            m_i_EnumerationPos++;
            return rec;
        }

        /*! Determines whether the enumeration has passed the last record in the page.
         * \return True if there are no more records to enumerate, else false.
         * */
        internal bool IsEndOfRecords()
        {
            return m_Page.IsEndOfRecords();
        }

        // --------------- ACCESS METHODS
        /*! Returns the number of children that exist in current node.
         * \return The number of children.
         * */
        public int GetChildCount()
        {
            return m_Page.GetNodeCount();
        }

        /*! Returns the number of records stored in a tree that starts from this node.
         * \return The number of records.
         * */
        internal int GetRecordCount()
        {
            int recnum = 0;
            int i_NodeNum = GetChildCount();
            // A leaf's entries are records themselves, so its count is taken directly rather than
            // recursing.
            if (IsLeaf())
            {
                recnum = GetChildCount();
                return recnum;
            }

            for (int i = 0; i < i_NodeNum; i++)
            {
                RTNode node = GetChild(i);
                if (node == null)
                    continue;

                recnum += node.GetRecordCount();
            }

            return recnum;
        }

        /*! Returns node's mbr.
         * \return The MBR of the node.
         * */
        internal RTRectangle GetMbr()
        {
            return m_Page.GetMbr();
        }

        /*! Performs the the rtDAG_Contains method on node's mbr.
         * \return True if the rtDAG_Contains method succeeded, else false.
         * */
        internal bool MbrContains(RTRectangle r)
        {
            bool b = false;
            b = GetMbr().Contains(r);
            return b;
        }
        /*! Performs the the rtDAG_IntersectsWindow method on node's mbr.
         * \return True if the rtDAG_IntersectsWindow method succeeded, else false.
         * */
        internal bool MbrIntersectsWindow(RTRectangle r)
        {
            bool b = false;
            b = GetMbr().IntersectsWindow(r);
            return b;
        }

        /*! Performs the the rtDAG_Overlaps method on node's mbr.
         * \return True if the rtDAG_Overlaps method succeeded, else false.
         * */
        internal bool MbrOverlaps(RTRectangle r)
        {
            bool b = false;
            b = GetMbr().Overlaps(r);
            return b;
        }

        /*! Adds records from the subtree of this node to the specified list.
         * \param rects ArrayList of records to add.
         * \return The number of records .
         * */
        internal virtual int CollectRecords(ref ArrayList rects)
        {
            int returnNum = 0;
            int i_childnum = GetChildCount();
            for (int i = 0; i < i_childnum; i++)
            {
                RTNode node = GetChild(i);
                // Inner nodes only recurse; leaves supply the records through their own override.
                returnNum += node.CollectRecords(ref rects);
            }

            return returnNum;
        }
        /// <summary>
        /// Returns a new list of the data of the records nearest to the specified point
        /// </summary>
        /// <param name="point">point to search</param>
        /// <param name="node">root node</param>
        /// <param name="order">maximum number of results</param> 
        /// <returns>list of the records' data</returns>
        internal ArrayList Where(RTPoint point, RTNode node, int order)
        {
            double minimumDistance;
            ArrayList nodeList = new ArrayList();
            // The result holds the Data of each record, not the records themselves, ordered by
            // distance to the point.
            ArrayList results = new ArrayList();
            ArrayList records = new ArrayList();
            
            minimumDistance = double.PositiveInfinity;

            SearchNearest(node, point, minimumDistance, order, ref nodeList, ref records, ref results);

            return results;
        }
        /// <summary>
        /// Get a list of matching records' data
        /// </summary>
        /// <param name="node">root node</param>
        /// <param name="point">point to search</param>
        /// <param name="minimumDistance">minimum distance</param>
        /// <param name="order">maximum number of results</param>
        /// <param name="nodes">list of found nodes</param>
        /// <param name="records">list of found records</param>
        /// <param name="results">final list of records' data</param>
        private void SearchNearest(RTNode node, RTPoint point, double minimumDistance, int order, ref ArrayList nodes, ref ArrayList records, ref ArrayList results)
        {
            if (node.IsLeaf()) //leaf
            {
                // Read the node's records.
                AddNodeRecords(node, point, ref records);
                // minimumDistance is the smallest distance of any node still waiting in the queue.
                // A record is only emitted when nothing unvisited can be closer. Example: with the
                // next node at distance 5, a record at 3 is added to the results, while a record
                // at 7 stays queued until nodes nearer than 7 are explored.
                MoveRecordsToResults(ref records, ref results, order, minimumDistance);
            }
            else
            {
                // Read the node's child.
                AddChildNodes(ref nodes, node, point);
                // The search stops once order results exist or no nodes are left. Records still
                // waiting in the queue are then not returned.
                while (nodes.Count > 0 && results.Count < order)
                {
                    RTNodeInfo nodeInfo = (RTNodeInfo)nodes[0];
                    nodes.RemoveAt(0);
                    // With no nodes left, nothing unseen can be closer, so the bound becomes
                    // infinity and every remaining queued record qualifies.
                    if (nodes.Count == 0)
                    {
                        minimumDistance = double.PositiveInfinity;
                    }
                    else
                    {
                        minimumDistance = ((RTNodeInfo)nodes[0]).MinDistance;
                    }

                    SearchNearest(nodeInfo.Node, point, minimumDistance, order, ref nodes, ref records, ref results);
                }
            }
        }
        private static void AddChildNodes(ref ArrayList priorityQueue, RTNode n, RTPoint point)
        {
            for (int i = 0; i < n.GetChildCount(); i++)
            {
                RTNode node = n.GetChild(i);
                priorityQueue.Add(new RTNodeInfo(node.GetMbr().GetMinDistance(point), node));
            }
            // The code treats element 0 as the nearest entry, so the queue is re-sorted after
            // every batch of additions.
            priorityQueue.Sort();  //Keep the list sorted
        }
        private static void MoveRecordsToResults(ref ArrayList priorityQueue, ref ArrayList resultsQueue, int order, double minimumDistance)
        {
            while (priorityQueue.Count > 0 && resultsQueue.Count < order)
            {
                if (((RTRecordInfo)priorityQueue[0]).Distance <= minimumDistance)
                {
                    resultsQueue.Add(((RTRecordInfo)priorityQueue[0]).Record.Data);
                    priorityQueue.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }
        private static void AddNodeRecords(RTNode n, RTPoint point, ref ArrayList records)
        {
            // Read the node's records
            for (int i = 0, l = n.GetChildCount(); i < l; i++)
            {
                RTRecord r = n.GetRecord(i);
                RTRectangle b = r.GetRectangle();
                records.Add(new RTRecordInfo(b.GetMinDistance(point), r));
            }
            // Records from every visited leaf accumulate in one shared queue, so a record from an
            // earlier leaf can still be emitted later.
            records.Sort();  //Keep the list sorted
        }
        /*! Adds contained records to the arrayList.
         * \param r The rectangle to perform the rtDAG_Contains operation on.
         * \param rects The ArrayList to store the records in.
         * \return The number of records in the arrayList.
         * */
        internal virtual int Contains(RTRectangle r, ref ArrayList rects)
        {
            int returnNum = 0;
            int i_recnum = GetChildCount();
            for (int i = 0; i < i_recnum; i++)
            {
                RTRecord rc = GetRecord(i);
                // Recursion descends only into children whose entry rectangle contains r.
                if (rc.GetRectangle().Contains(r))
                {
                    // Get the node from child pointers and run recursion on it.
                    RTNode node = GetChild(i);
                    returnNum += node.Contains(r, ref rects);
                }
            }

            return returnNum;
        }

        /*! Adds records that intersect the specified rectangle to the arrayList.
         * \param r The rectangle to perform the rtDAG_IntersectsWindow operation on.
         * \param rects The ArrayList to store the records in.
         * \return The number of records in the arrayList.
         * */
        internal virtual int IntersectsWindow(RTRectangle r, ref ArrayList rects)
        {
            int returnNum = 0;
            int i_recnum = GetChildCount();
            // When the node's MBR passes IntersectsWindow, the whole subtree is collected without
            // testing single records.
            if (MbrIntersectsWindow(r))
            {
                returnNum = CollectRecords(ref rects);
                return returnNum;
            }

            for (int i = 0; i < i_recnum; i++)
            {
                RTRecord rc = GetRecord(i);
                RTRectangle r1 = rc.GetRectangle();
                // Only children whose rectangle contains or overlaps the window are searched
                // further.
                if (r1.Contains(r) || r1.Overlaps(r))
                {
                    RTNode node = GetChild(i);
                    returnNum += node.IntersectsWindow(r, ref rects);
                }
            }

            return returnNum;
        }

        /*! Adds disjoint records to the arrayList.
         * \param r The rectangle to perform the rtDAG_DisjointWindow operation on.
         * \param rects The ArrayList to store the records in.
         * \return The number of records in the arrayList.
         * */
        internal virtual int DisjointWindow(RTRectangle r, ref ArrayList rects)
        {
            int returnNum = 0;
            int i_recnum = GetChildCount();
            if (MbrIntersectsWindow(r))
            {
                returnNum = CollectRecords(ref rects);
                return returnNum;
            }

            for (int i = 0; i < i_recnum; i++)
            {
                RTRecord rc = GetRecord(i);
                if (!rc.GetRectangle().Contains(r))
                {
                    RTNode node = GetChild(i);
                    returnNum += node.DisjointWindow(r, ref rects);
                }
            }

            return returnNum;
        }

        /*! Adds overlaping records to the ArrayList.
         * \param r The rectangle to perform the rtDAG_Overlaps operation on.
         * \param rects The ArrayList to store the records in.
         * \return The number of records in the arrayList.
         * */
        internal virtual int Overlaps(RTRectangle r, ref ArrayList rects)
        {
            int returnNum = 0;
            // A node whose MBR does not overlap the window contributes nothing and is skipped with
            // its subtree.
            if (!MbrOverlaps(r))
                return returnNum;

            if (MbrIntersectsWindow(r))
            {
                returnNum = CollectRecords(ref rects);
                return returnNum;
            }

            int i_recnum = GetChildCount();
            for (int i = 0; i < i_recnum; i++)
            {
                RTRecord rc = GetRecord(i);
                RTRectangle r1 = rc.GetRectangle();
                if (r1.Contains(r) || r1.Overlaps(r))
                {
                    RTNode node = GetChild(i);
                    returnNum += node.Overlaps(r, ref rects);
                }
            }

            return returnNum;
        }

        /*! Returns a string representation of current page.
         * \return A string containing the node's page dump.
         * */
        internal string Dump()
        {
            return m_Page.Dump();
        }

        /*! Gets a node's record.
         * \param i The index of the record to return.
         * \return The record at the specified position.
         * */
        public RTRecord GetRecord(int i)
        {
            return m_Page.GetRecord(i);
        }

        /*! Determines whether this node is the root node.
         * \return True if this node is stored in the root page, false if not.
         * */
        public bool IsRoot()
        {
            uint usPgnum = GetPageNo();
            bool b = false;
            // Page 1 is the fixed location of the root; CreateRoot always writes the root there.
            if (usPgnum == 1)
                b = true;
            return b;
        }

        /*! Determines whether this node represents a leaf one.
         * \return True if this node is a leaf node, false if not.
         * */
        public bool IsLeaf()
        {
            int usLevel = GetNodeLevel();
            bool b = false;
            // Leaves are level 1; every level above counts one higher.
            if (usLevel == 1)
                b = true;
            return b;
        }

        /*! Determines whether this node represents a child one. That is the opposite value of the leaf().
         * \return True if this node is a child node, false if not.
         * */
        internal bool IsChild()
        {
            return !IsLeaf();  // so return is not a leaf node 
        }

        /*! Splits a set of rectangles into two groups of indexes. The rectangles of the two groups are to be distributed in two new nodes.
         * \param rectangles A list of rectangles which is used to create new nodes.
         * \return Returns an array of two lists, each holding the indexes of the rectangles that belong to one group.
         * */
        internal ArrayList[] AreFeatures(ArrayList rectangles)
        {
            //Get a list of items to cluster.
            ArrayList itemsForClustering = new ArrayList();
            for (int i = 0; i < rectangles.Count; i++)
                itemsForClustering.Add(i);

            int numberOfItems = rectangles.Count;
            // m is the minimum number of entries a group must end up with, and it is never below
            // 2. Example: an order of 10 with a fill factor of 0.4 gives m = 4.
            int m = (int)System.Math.Round(m_Page.GetTreeOrder() * RtreeIndex.MinFillFactor);

            if (m < 2)
                m = 2;

            RTRectangle[] rectArray = new RTRectangle[numberOfItems];
            rectangles.CopyTo(rectArray);
            // The two seeds start the two groups and are taken out of the items still to be
            // clustered.
            int[] rectIndexes = FindSeeds(rectArray);

            ArrayList group1 = new ArrayList();
            ArrayList group2 = new ArrayList();

            group1.Add(rectIndexes[0]);
            group2.Add(rectIndexes[1]);

            itemsForClustering.Remove(rectIndexes[0]);
            itemsForClustering.Remove(rectIndexes[1]);

            RTRectangle mbr1 = rectArray[rectIndexes[0]];
            RTRectangle mbr2 = rectArray[rectIndexes[1]];

            while (itemsForClustering.Count > 0)
            {
                // If the number of records left over after the seed picking is equal to or less than
                //	the minimum number of entries, then assign all that records to the other cluster.
                if (m - group1.Count == itemsForClustering.Count)
                {
                    AddRemaining(ref itemsForClustering, ref group1);
                    continue;
                }
                else if (m - group2.Count == itemsForClustering.Count)
                {
                    AddRemaining(ref itemsForClustering, ref group2);
                    continue;
                }

                GetNextRect(rectArray, ref itemsForClustering, ref group1, ref group2, ref mbr1, ref mbr2);
            }

            ArrayList[] resultsArray = new ArrayList[2];
            resultsArray[0] = group1;
            resultsArray[1] = group2;
            return resultsArray;
        }

        /*! Determines which entries to choose for the assignment to the specified clusters.
         * \param rectArray The array containing all the rectangles to distribute.
         * \param rects The ArrayList containing the indexes of rectangles that are to be destributed.
         * \param cluster1 The first cluster.
         * \param cluster2 The second cluster.
         * \param mbr1 The combined mbr of the first cluster's rectangles.
         * \param mbr2 The combined mbr of the second cluster's rectangles.
         * */
        internal static void GetNextRect(RTRectangle[] rectArray, ref ArrayList rects, ref ArrayList cluster1, ref ArrayList cluster2, ref RTRectangle mbr1, ref RTRectangle mbr2)
        {
            // maxDiff starts at double.MinValue, so the first remaining item always becomes the
            // candidate when at least one is left.
            double maxDiff = double.MinValue;
            double area1 = 0;
            double area2 = 0;
            double maxSubArea1 = 0;
            double maxSubArea2 = 0;
            int maxDiffValue = -1;
            double area11;
            double area22;

            area11 = mbr1.GetArea(); //area of mbr1
            area22 = mbr2.GetArea(); //area of mbr2

            // Pick the next rectangle to assign to one of the two groups.
            // We want to pick the rect that has the most difference between group1 and group2.
            // That's the one assigned to the one with the least increase in area.
            for (int i = 0; i < rects.Count; i++)
            {
                int rectindex = (int)rects[i];
                area1 = mbr1.GetCombinedArea(rectArray[rectindex]) - area11;
                area2 = mbr2.GetCombinedArea(rectArray[rectindex]) - area22;

                // The item chosen is the one whose enlargement cost differs most between the two
                // groups, so its assignment is the most clear-cut.
                if (System.Math.Abs(area1 - area2) > maxDiff)
                {
                    maxDiff = System.Math.Abs(area1 - area2);
                    maxSubArea1 = area1;
                    maxSubArea2 = area2;
                    maxDiffValue = rectindex;
                }
            }

            // Determine which group get this item based on the following metrics (in order):
            // 1. The group with the lesst increase in mbr area.
            // 2. If 1 is equal, then the group with the smallest mbr area.
            // 3. If 1 and 2 are equal, then the group with the fewest entries.
            // 4. If 1,2, and 3 are equal, then just pick a group.

            // Metric 1
            if (maxSubArea1 < maxSubArea2)
            {
                cluster1.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr1 = mbr1.Union(rectArray[maxDiffValue]);
            }
            else if (maxSubArea2 < maxSubArea1)
            {
                cluster2.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr2 = mbr2.Union(rectArray[maxDiffValue]);
            }
            //Metric 2
            else if (area11 < area22)
            {
                cluster1.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr1 = mbr1.Union(rectArray[maxDiffValue]);
            }
            else if (area22 < area11)
            {
                cluster2.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr2 = mbr2.Union(rectArray[maxDiffValue]);
            }
            //Metric 3
            else if (cluster1.Count < cluster2.Count)
            {
                cluster1.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr1 = mbr1.Union(rectArray[maxDiffValue]);
            }
            else if (cluster2.Count < cluster1.Count)
            {
                cluster2.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr2 = mbr2.Union(rectArray[maxDiffValue]);
            }
            //d. Just pick cluster1
            else
            {
                cluster1.Add(maxDiffValue);
                rects.Remove(maxDiffValue);
                mbr1 = mbr1.Union(rectArray[maxDiffValue]);
            }
        }

        /*! Moves remaining rectangle indexes to the specified cluster, removing them from the indexes arrayList.
         * \param rects An Arraylist containing all indexes of the remaining rectangles.
         * \param cluster An Arraylist which cantains indexes of remaning rectangles after the operation.
         * */
        internal static void AddRemaining(ref ArrayList rects, ref ArrayList cluster)
        {
            for (int i = 0; i < rects.Count; i++)
            {
                int rc = (int)rects[i];
                cluster.Add(rc);
                rects.Remove(rc);
            }
        }

        /*! A method that finds and returns seeds. */
        internal static int[] FindSeeds(RTRectangle[] rectArray)
        {
            // With fewer than two rectangles, both seeds stay at index 0.
            int[] index = new int[2];
            index[0] = 0;
            index[1] = 0;

            int counter = rectArray.Length;
            double maxWasted = double.MinValue;

            for (int i = 0; i < counter; i++)
            {
                double area = rectArray[i].GetArea();
                for (int j = i + 1; j < counter; j++)
                {
                    // The waste is the area of the combined rectangle not covered by either one.
                    // Example: 1x1 squares at (0,0) and (9,9) combine to a 10x10 box, so the waste
                    // is 100 - 1 - 1 = 98. The pair with the most waste is the worst pair to share
                    // a node.
                    double wasted = rectArray[i].GetCombinedArea(rectArray[j]) - area - rectArray[j].GetArea();
                    if (wasted > maxWasted)
                    {
                        index[0] = i;
                        index[1] = j;
                        maxWasted = wasted;
                    }
                }
            }
            return index;
        }

        /*! Updates parent node's MBR representation.
         * \param parent The parent node.
         * \param childNo Index of a child in a list of child pointers.
         * \param splitmode Determines if we should check MBRs for containment or not.
         * */
        internal static void UpdateParentMbr(RTNode parent, int childNo, bool splitmode)
        {
            RTNode chNode = parent.GetChild(childNo);
            RTEntry wr = (RTEntry)parent.GetRecord(childNo);
            // splitmode writes the MBR unconditionally. Otherwise it is written only when the
            // stored rectangle no longer contains the child's MBR.
            if (splitmode)
            {
                wr.Rectangle_D = chNode.GetMbr();
                Update(parent, wr, childNo);
            }
            else
            {
                RTRectangle r = wr.GetRectangle();
                RTRectangle rchnode = chNode.GetMbr();
                if (!r.Contains(rchnode))
                {
                    wr.Rectangle_D = chNode.GetMbr();
                    Update(parent, wr, childNo);
                }
            }

        }

        /*! Updates a record and flushes buffer if succeeded.
         * \param node The node to update.
         * \param oldRec The record to update.
         * \param node_num Index of a record in the node.
         * \return True if the method succeeded, else false.
         * */
        internal static bool Update(RTNode node, RTEntry oldRec, int node_num)
        {
            bool b = false;
            b = node.m_Page.UpdateRecord(oldRec, node_num);
            // The flush runs only after a successful update. The returned value reports whichever
            // step failed first.
            b = b ? node.m_Page.Flush() : b;
            return b;
        }

        /*! Determines which subtree is to choose when inserting the specified rectangle.
         * \param rec The rectangle to insert.
         * \return The position of the subtree.
         * */
        internal int ChooseSubtree(RTRectangle rec)
        {
            // The child whose rectangle grows least is chosen. An empty node returns 0.
            double minimum = double.MaxValue;
            int candidate = 0;

            int i_recnum = GetChildCount();
            for (int i = 0; i < i_recnum; i++)
            {
                RTEntry r = (RTEntry)GetRecord(i);
                double recArea = r.Rectangle_D.GetArea();
                double wastedArea = r.Rectangle_D.GetCombinedArea(rec) - recArea;

                // Exact equality of doubles decides the tie. The tie goes to the child whose own
                // rectangle area is smaller.
                if (wastedArea < minimum)
                {
                    minimum = wastedArea;
                    candidate = i;
                }
                else if (wastedArea == minimum)
                {
                    // In case of a tie, choose the one with the smallest area
                    RTEntry r2 = (RTEntry)GetRecord(candidate);
                    RTRectangle rect = r2.GetRectangle();
                    if (recArea < rect.GetArea())
                        candidate = i;
                }
            }
            return candidate;
        }

        /*! Adds the specified record to the tree. 
         * \param rec The record to add to the tree.
         * \param newNode0  It is important to notice that this parameter may be null, however if array of RTNodes is returned, then 0th element stores newly created root node.
         * \return True if the method succeeded, else false.
         * */
        internal virtual bool Add(RTRecord rec, ref RTNode[] newNode0)
        {
            // An empty array means the child did not split; a split child hands back exactly two
            // nodes, which is what the length check below relies on.
            RTNode[] newNode00 = new RTNode[0];
            RTRectangle r = rec.GetRectangle();
            int candidate = ChooseSubtree(r);
            RTNode node = GetChild(candidate);
            bool b = node.Add(rec, ref newNode00); // when recursion is over newnode = null
            bool splitted = false;
            if (newNode00.Length == 2)
            {
                splitted = true;
            }

            // This node must be updated in parent's child record.
            UpdateParentMbr(this, candidate, splitted);


            // True in case node had been splitted
            // New node is added to this node's child list
            if (splitted)
            {
                // The first record of this node is used as a template for the new entry, so its
                // header length and deleted flag carry over. Only the child page number and the
                // rectangle are replaced.
                RTEntry newEntry = (RTEntry)GetFirstRecord();

                RTRecordHeader recHeader = newEntry.RecordHeader;
                // newNode00[1] is the node on the freshly allocated page. newNode00[0] kept the
                // old page number, which the candidate entry already points to.
                recHeader.ChildPageNo = newNode00[1].GetPageNo();
                newEntry.RecordHeader = recHeader;

                newEntry.Rectangle_D = newNode00[1].GetMbr();
                // If this node is full too, Insert splits it and passes the pair up through
                // newNode0. Splits can therefore climb all the way to the root.
                b = Insert(newEntry, ref newNode0);
            }

            return b;
        }

        /*! Inserts the specified record into this node, splitting the node when it is full.
         * \param rec The RTRecord to add to the node.
         * \param newNodes Receives the split nodes when the node has been split.
         * \return True if the method succeeded, else false.
         * */
        internal bool Insert(RTRecord rec, ref RTNode[] newNodes)
        {
            bool b = true;
            int order = m_Page.GetTreeOrder();
            int i_recnum = GetChildCount();
            // A node holds at most GetTreeOrder records; adding beyond that forces a split.
            if (i_recnum < order)
            {
                b = m_Page.AddRecord(rec);
                // The page is only flushed when the record was added.
                b = b ? m_Page.Flush() : b;
            }
            else
            {
                b = Split(rec, out newNodes);
                // The root always lives on page 1. When it splits, a new root is written there
                // with both halves as its children.
                if (IsRoot())
                {
                    b = b ? CreateRoot(newNodes) : b;
                }
            }

            return b;
        }

        /*! Distributes the node's records and the specified record into the two specified nodes.
         * \param rec The RTRecord to add to the tree.
         * \param newNodes The two nodes that receive the records.
         * \param splitNodes Receives the split nodes.
         * \return True if the method succeeded, else false.
         * */
        internal bool SplitNode(RTRecord rec, RTNode[] newNodes, out RTNode[] splitNodes)
        {
            splitNodes = new RTNode[0];

            bool b = true;

            int i_recnum = GetChildCount();
            int k = i_recnum + 1;
            //Stores existing records and to-be-added one 
            RTRecord[] records = new RTRecord[k];

            //Used for record comparison
            ArrayList rects = new ArrayList();

            //Holds the record's rectangles
            RTRectangle[] rectArray = new RTRectangle[k];

            for (int i = 0; i < i_recnum; i++)
            {
                records[i] = GetRecord(i);
                rectArray[i] = records[i].GetRectangle();
                rects.Add(rectArray[i]);
            }

            records[i_recnum] = rec;
            rectArray[i_recnum] = rec.GetRectangle();
            RTRectangle r = rec.GetRectangle();
            rects.Add(r);
            // AreFeatures returns index lists into records and rectArray, so both arrays must keep
            // the same order.
            ArrayList[] clusters = AreFeatures(rects);

            uint usPgno = GetPageNo();
            ushort lev = GetNodeLevel();

            // Prepare new pages.
            newNodes[0].SetPageNo(usPgno);
            newNodes[0].SetNodeLevel(lev);

            for (int i = 0; i < clusters[0].Count; i++)
            {
                int temp = (int)clusters[0][i];
                bool b1 = newNodes[0].m_Page.AddRecord(records[temp]);
                b &= b1;
            }

            b &= newNodes[0].m_Page.Flush();

            // Only the second node gets a fresh page, and the caller adds a parent entry that
            // points to it.
            uint pgnum = GetNewPageNo();
            newNodes[1].SetPageNo(pgnum);
            newNodes[1].SetNodeLevel(lev);

            for (int i = 0; i < clusters[1].Count; i++)
            {
                int temp = (int)clusters[1][i];
                bool b1 = newNodes[1].m_Page.AddRecord(records[temp]);
                b &= b1;
            }

            bool ret = newNodes[1].m_Page.Flush();
            splitNodes = newNodes;
            b &= ret;

            return b;
        }

        /*! Obtains a page number for the new node.
         * \return The page number.
         * */
        private uint GetNewPageNo()
        {
            uint uiPgNum = m_Page.AllocatePageNo();
            return uiPgNum;
        }

        /*! Splits the specified node into two new nodes on the same level in the tree.
         * \param rec The RTRecord to add to the tree.
         * \param newNode0 For children that split, need to return split nodes.
         * \return True if the method succeeded, else false.
         * */
        internal virtual bool Split(RTRecord rec, out RTNode[] newNode0)
        {
            // The base node cannot split itself; RTLeaf and RTChild are expected to override this.
            newNode0 = null;
            return false;
        }

        /*! Creates a root node and adds the specified nodes to it.
         * \param newNodes The RTNode array that contains the nodes to be added to the root.
         * \return True if the method succeedes, else false.
         * */
        internal bool CreateRoot(RTNode[] newNodes)
        {
            bool bRetval = false;
            RTNode n0 = newNodes[0];
            RTNode n1 = newNodes[1];
            // n0 currently holds page 1. It is moved to a newly allocated page and flushed before
            // page 1 is rewritten as the new root, so its records are not lost.
            AssignNewPageNo(n0);
            RTFile f = m_Page.GetFile();
            RtreeIndexDataType t = m_Page.GetIndexDataType();
            RTChildPage p = new RTChildPage(f, t);
            p.SetNodePageNo(1);
            // Levels count upward from the leaves, which are level 1. The new root sits one level
            // above the nodes it splits into, so the tree grows by one level.
            ushort lev = (ushort)(n0.GetNodeLevel() + 1);
            p.SetNodeLevel(lev);
            RTChild root = new RTChild(p);
            RTRecordHeader rh;
            // A single header is filled once. Its child page number is changed between building r0
            // and r11, so the two entries point at different pages while sharing the length and
            // deleted flag.
            if (t == RtreeIndexDataType.Point)
                rh.Length = (ushort)RTPoint.GetRecordLength(f.IsFloat);
            else
                rh.Length = (ushort)RTRectangle.GetRecordLength(f.IsFloat);
            rh.DeletedFlag = 0;
            rh.ChildPageNo = n0.m_Page.PageNo;

            RTRectangle r1 = n0.m_Page.GetMbr();
            RTRectangle r2 = n1.m_Page.GetMbr();
            RTEntry r0 = new RTEntry(rh, r1);
            rh.ChildPageNo = n1.m_Page.PageNo;
            RTEntry r11 = new RTEntry(rh, r2);
            bRetval = root.m_Page.AddRecord(r0);
            // Each step runs only if the previous one succeeded, so a failed AddRecord skips the
            // flush.
            bRetval = bRetval ? root.m_Page.AddRecord(r11) : bRetval;
            bRetval = bRetval ? root.m_Page.Flush() : bRetval;

            return bRetval;
        }

        /*! Sets a page number for the new node.
         * \param n The node.
         * */
        internal void AssignNewPageNo(RTNode n)
        {
            // Each call takes a new page from the file, so calling it twice for one node wastes a
            // page.
            uint pg = m_Page.AllocatePageNo();
            n.SetPageNo(pg);
            n.m_Page.Flush();
        }


        /*! Removes the record from the tree that starts from this node.
         * \param rec The RTRecord to remove.
         * \return True if the method succeeded, else false.
         */
        internal bool Remove(RTRecord rec)
        {
            bool success = false;
            int recIndex = -1;
            RTLeaf leaf = null;

            // The record is deleted only when a leaf and index were found; otherwise false is
            // returned and nothing changes.
            success = TryGetRecordIndexInTree(rec, ref recIndex, out leaf);
            if (success)
            {
                leaf.RemoveRecord(recIndex);
            }

            return success;
        }

        /*! Removes the matching records from the tree that starts from this node.
         * \param rec The RTRecord to remove
         * \param ids Point's identifiers - removes all the records specified by identifier in list
         * \param idsEngine Resolves the identifiers of the records.
         * */
        internal void RemoveByIds(RTRecord rec, IEnumerable<string> ids, RTIdsEngine idsEngine)
        {
            Collection<RTLeafInfo> leaves = new Collection<RTLeafInfo>();

            GetRecordIndexInTree(rec, leaves, idsEngine);

            //Delete the records whose identifiers are in the list
            leaves.Where(item => ids.Contains(item.FeatureId))
                .ForEach(item =>
                {
                    // A position of -1 or a missing leaf means no record was found, so that entry
                    // is skipped.
                    if (item.RecordId != -1 && item.Leaf != null)
                        item.Leaf.RemoveRecord(item.RecordId);
                });
        }

        /*! Gets the index of the record in the tree.
         * \param recordToFind The RTRecord to find.        
         * \param recordId Receives the index of the record in its leaf.
         * \param containingLeaf Receives the leaf that holds the record.
         * \return True if the method succeeded, else false.
         */
        internal virtual bool TryGetRecordIndexInTree(RTRecord recordToFind, ref int recordId, out RTLeaf containingLeaf)
        {
            bool success = false;
            containingLeaf = null;

            int nodeCount = GetChildCount();

            RtreeIndexDataType type = GetIndexDataType();
            for (int i = 0; i < nodeCount; i++)
            {
                RTNode node = GetChild(i);
                if (node == null) continue;


                // Point indexes are searched by whether the node's MBR holds the point; rectangle
                // indexes by whether it contains the record's rectangle.
                if (type == RtreeIndexDataType.Point)
                {
                    success = IntersectsPointAndFindRecord(recordToFind, ref recordId, out containingLeaf, node);
                }
                else
                {
                    success = AreRectanglesSameAndFindRecord(recordToFind, ref recordId, out containingLeaf, node);
                }

                // The search stops at the first subtree that reports the record, so only one match
                // is returned.
                if (success) break;
            }

            return success;
        }

        /*! Collects the leaves and record positions that match the specified record.
         * \param recordToFind The RTRecord to find
         * \param leaves The collection to store the found leaves in
         * \param idsEngine Resolves the identifiers of the records.
         */
        internal virtual void GetRecordIndexInTree(RTRecord recordToFind, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
        {
            int nodeCount = GetChildCount();

            RtreeIndexDataType type = GetIndexDataType();
            for (int i = 0; i < nodeCount; i++)
            {
                RTNode node = GetChild(i);
                if (node == null) continue;


                if (type == RtreeIndexDataType.Point)
                {
                    HandleRemovePoint(recordToFind, node, leaves, idsEngine);
                }
                else
                {
                    HandleRemoveRectangle(recordToFind, node, leaves, idsEngine);
                }
            }
        }

        /*! Adds the leaf holding the specified rectangle record to the collection.
         * \param recordToFind The record being processed.
         * \param node The node to search in.
         * \param leaves The collection to store the found leaves in.
         * \param idsEngine Resolves the identifiers of the records.
         */
        private static void HandleRemoveRectangle(RTRecord recordToFind, RTNode node, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
        {
            RTRectangle recordMBR = recordToFind.GetRectangle();
            if (node.MbrContains(recordMBR))
            {
                RTLeaf leaf = null;
                int recNumber = -1;

                bool success = node.TryGetRecordIndexInTree(recordToFind, ref recNumber, out leaf);
                if (success)
                {
                    // The identifier is resolved from the block stored in the record at that position
                    // within its leaf.
                    string id = idsEngine.GetId((int)leaf.GetRecord(recNumber).Data);
                    leaves.Add(new RTLeafInfo(leaf, recNumber, id));
                }
            }
        }

        /*! Adds the leaf holding the specified point record to the collection.
         * \param recordToFind The record being processed.
         * \param node The node to search in.
         * \param leaves The collection to store the found leaves in.
         * \param idsEngine Resolves the identifiers of the records.
         */
        private static void HandleRemovePoint(RTRecord recordToFind, RTNode node, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
        {
            RTRectangle nodeMBR = node.GetMbr();
            RTPoint p = recordToFind.GetPoint();
            if (nodeMBR.ContainsPoint(p))
            {
                int recPosition = -1;

                RTLeaf leaf = null;
                bool success = node.TryGetRecordIndexInTree(recordToFind, ref recPosition, out leaf);
                if (success)
                {
                    string id = idsEngine.GetId((int)leaf.GetRecord(recPosition).Data);
                    leaves.Add(new RTLeafInfo(leaf, recPosition, id));
                }
            }
        }

        /*! Finds a point record in the specified node if the node's mbr holds the point.
         * \param recordToFind The record being processed.
         * \param node The node to search in.
         * \return True if the method succeeded, else false.
         */
        private static bool IntersectsPointAndFindRecord(RTRecord recordToFind, ref int recordId, out RTLeaf containingLeaf, RTNode node)
        {
            bool result = false;
            containingLeaf = null;

            RTRectangle mbr = node.GetMbr();
            RTPoint p = recordToFind.GetPoint();
            if (mbr.ContainsPoint(p))
            {
                result = node.TryGetRecordIndexInTree(recordToFind, ref recordId, out containingLeaf);
            }

            return result;
        }

        /*! Finds a rectangle record in the specified node if the node's mbr contains the rectangle.
         * \param recordToFind The record being processed.
         * \param node The node to search in.
         * \return True if the method succeeded, else false.
         */
        private static bool AreRectanglesSameAndFindRecord(RTRecord recordToFind, ref int recordId, out RTLeaf containingLeaf, RTNode node)
        {
            bool result = false;
            containingLeaf = null;

            RTRectangle rr_rec = recordToFind.GetRectangle();


            if (node.MbrContains(rr_rec))
            {
                result = node.TryGetRecordIndexInTree(recordToFind, ref recordId, out containingLeaf);
            }
            else
            {
                result = false;
            }

            return result;
        }

        /*! Removes the record from the leaf.
         * \param rn The record to remove.
         */
        internal void RemoveRecord(int rn)
        {
            m_Page.DeleteRecord(rn);
            // The deletion is written to the file straight away.
            m_Page.Flush();
        }
    }
}
