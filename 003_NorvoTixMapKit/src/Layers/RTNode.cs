/*
 * Provides the node logic of a disk-backed R-tree in which each node wraps one data page, and
 * every read or change goes through that page. A node's level decides its kind: level 1 is a leaf,
 * and any higher level is an internal node whose records point to child pages. Children are opened
 * on demand from page numbers, so queries and checks walk the tree recursively, rebuilding nodes
 * as they go. Inserts descend by least enlargement and split full nodes quadratically, and the
 * results are pushed upward through the returned node pair; a root split moves the old root off
 * page 1 so the new root can take that page. Deletes locate matching leaf records by containment
 * and remove them.
 */
using System;
using NorvoTix.MapKit.Utilities;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
	internal class RTNode
	{
		/// <summary>
		/// The page this node reads and writes; every accessor, query and update below delegates to
		/// it, and changes persist only after its Flush.
		/// </summary>
		protected RTDataPage dataPage;
		/// <summary>
		/// Counts GetNextRecord calls since the last GetFirstRecord, which resets it to 0.
		/// </summary>
		protected int cursor;
		#region constructor
		#region internal methods
		// start for read-only
		
		[MethodImpl(MethodImplOptions.NoInlining)]
internal RTNode(RTDataPage page)
		{			
			// Only stores the page; no record is read here, so the node is as current as the page
			// object it was given.
			dataPage = page;	
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal static RTNode CreateBytype(RTDataPage dtPage)
		{
			RTNode newNode;
			// Level 1 marks a leaf; every other level becomes an internal node, and the typed page
			// is rebuilt from the same file, page number and file type.
			if(dtPage.GetLevel()==1)
			{
				newNode = new RTLeaf(new RTLeafPage(dtPage.GetRtreeFile(),dtPage.PageNo,dtPage.GetFileType()));
			}
			else
			{
				newNode = new RTChild(new RTChildPage(dtPage.GetRtreeFile(),dtPage.PageNo,dtPage.GetFileType()));
			}
			return newNode;
		}	

		[MethodImpl(MethodImplOptions.NoInlining)]
internal RtreeIndexDataType GetFileType()
		{
			return dataPage.GetFileType();
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool Check()
		{
			// The node is valid when a full cursor pass over its records ends at EOF and,
			// recursively, every reachable child is valid too.
			bool bValid = true;
			int count = GetRecordCount();
			if(count>0)
			{
				//只要能跑通即可，没有实际意义
				for(RTRecord rec = GetFirstRecord();rec!=null;rec=GetNextRecord());

				// After the iteration returns null, a page that is not at EOF has reported fewer
				// records than its count, so the node is marked invalid.
				if(!IsEof())
				{
					bValid = false;
				}				
			}
			if(bValid)
			{
				for(int i=0;i<count;i++)
				{
					RTNode subNode = GetSubNode(i);
					if(subNode!=null)
					{
						// Each child is checked, and any invalid child makes the whole result
						// invalid.
						bValid = subNode.Check() && bValid;
					}
				}
			}			
			return bValid;			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
public RTNode GetSubNode(int index)
		{
			int count = GetRecordCount();
			// Returns null for a negative index or one above the record count instead of reading
			// the page.
			if( index<0||index>count)
			{
				return null;
			}
			uint childID = dataPage.GetRecord(index).GetChild();
			// A child ID of 0 means the record points to no page, so no subnode exists.
			if(childID == 0)
			{
				return null;
			}

			RTFile rtreeFile = dataPage.GetRtreeFile();
			RtreeIndexDataType fileType = dataPage.GetFileType();			
			// A generic page is opened first only so CreateBytype can read its level and build the
			// matching leaf or internal node for the same page number.
			var dtPage = new RTDataPage(rtreeFile,childID,fileType);	
			return CreateBytype(dtPage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal ushort GetLevel()
		{
			return dataPage.GetLevel();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal void SetLevel(ushort level)
		{
			dataPage.SetLevel(level);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
public uint GetPageNo()
		{
			return dataPage.PageNo;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal void SetPageNo(uint pageNo)
		{
			dataPage.SetPageNo(pageNo);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal RTRecord GetFirstRecord()
		{
			RTRecord rec = dataPage.GetFirstRecord();
			// Restarting the cursor here keeps it in step with the page's own iteration position.
			cursor = 0;
			return rec;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal RTRecord GetNextRecord()
		{
			RTRecord rec = dataPage.GetNextRecord();
			cursor++;
			return rec;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool IsEof()
		{
			return dataPage.IsEof();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
public int GetRecordCount()
		{
			return dataPage.GetRecordCount();
		}
		//
		// start for query
		//

		[MethodImpl(MethodImplOptions.NoInlining)]
internal int GetTotalRecordCount()
		{
			int nCount = 0;
			int childCount = GetRecordCount();
			// A leaf's total is simply its own record count; an internal node sums the totals of
			// its non-null children, so internal entries themselves are never counted.
			if(IsLeaf())
			{				
				nCount = GetRecordCount();
				return nCount;
			}
			for(int i=0;i<childCount;i++)
			{
				RTNode childNode = GetSubNode(i);
				if(childNode!=null)
				{
					nCount = nCount + childNode.GetTotalRecordCount();
				}
			}
			return nCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal RTRectangle GetMBB()
		{
			return dataPage.GetMBB();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool IsContains(RTRectangle rt)
		{
			return GetMBB().IsContains(rt);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool IsContained(RTRectangle rt)
		{
			return GetMBB().IsContained(rt);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool IsOverlaps(RTRectangle rt)
		{
			return GetMBB().IsOverlaps(rt);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal virtual int GetAllRecordsIDSetInThisNode(ref ArrayList al)
		{
			// Recurses into the subnode of every record and returns the sum of the counts those
			// subnodes report, passing the same list down so all hits gather in one place.
			int nCount = 0;
			int recordsCount = GetRecordCount();
			for(int i=0;i<recordsCount;i++)
			{
				RTNode node = GetSubNode(i);
				nCount = nCount + node.GetAllRecordsIDSetInThisNode(ref al);
			}
			return nCount;
		} 

		[MethodImpl(MethodImplOptions.NoInlining)]
internal ArrayList GetNearest(RTPoint p, RTNode nRoot, int nMax)
		{
			ArrayList nodeStack = new ArrayList();
			ArrayList resuLbStack = new ArrayList();
			ArrayList candidateStack = new ArrayList();
			// The starting bound is infinite, so any candidate found at the first leaf may be
			// accepted when the root itself is a leaf.
			double dNearest = double.PositiveInfinity;		
			GetNearest(nRoot, p, dNearest, nMax, ref nodeStack, ref candidateStack, ref resuLbStack);			
			return resuLbStack;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
void GetNearest(RTNode node, RTPoint p, double nearest, int nMax, ref ArrayList nodeStack, ref ArrayList candidateStack, ref ArrayList resuLbStack)
		{
			// At a leaf, its records become candidates, and only those no farther than the current
			// bound move to the results.
			if(node.IsLeaf())
			{
				AddToCandiateStack(node, p, ref candidateStack);
				AddCandiatesToResuLbStack(ref candidateStack, ref resuLbStack, nMax, nearest);	
			}
			else
			{
				AddNodeToNodeStack(ref nodeStack, node, p);
				// The node queue is shared across recursion levels, so it mixes nodes from several
				// depths; the loop stops as soon as nMax results are collected or no node remains.
				while((nodeStack.Count>0) && (resuLbStack.Count<nMax))
				{
					var rtNodeInfo = (RTNodeInfo)nodeStack[0];
					nodeStack.RemoveAt(0);
					if(nodeStack.Count == 0)
					{
						nearest = double.PositiveInfinity;
					}
					else
					{
						// The bound becomes the minimum distance of the next queued node, because
						// no unvisited subtree can hold a record closer than that. Example: queued
						// nodes at 2 and 6 with 2 removed give a bound of 6 for its leaf.
						nearest = ((RTNodeInfo)nodeStack[0]).MinDistance;
					}
					GetNearest(rtNodeInfo.Node, p, nearest, nMax, ref nodeStack, ref candidateStack, ref resuLbStack);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static void AddNodeToNodeStack(ref ArrayList nodeStack, RTNode node, RTPoint p)
		{
			int branchCount = node.GetRecordCount();
			for(int i=0;i<branchCount;i++)
			{
				RTNode childNode = node.GetSubNode(i);				
				// Each child is queued with the minimum distance from p to its bounding box, and
				// the whole queue is re-sorted so index 0 is the next node to visit.
				nodeStack.Add(new RTNodeInfo(childNode.GetMBB().GetMinDist(p), childNode));				
			}
			nodeStack.Sort();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static void AddCandiatesToResuLbStack(ref ArrayList candidateStack, ref ArrayList resuLbStack, int nMax, double nearest)
		{
			// Takes candidates from the front while they are within the bound. Example: candidate
			// distances 1, 3, 5 with bound 4 and nMax 2 add the records at 1 and 3 and stop.
			while((candidateStack.Count>0)&&(resuLbStack.Count<nMax))
			{
				if(((RTRecordInfo)candidateStack[0]).minDistance <= nearest)
				{
					resuLbStack.Add(((RTRecordInfo)candidateStack[0]).record);
					candidateStack.RemoveAt(0);					
				}
				else
				{
					break;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static void AddToCandiateStack(RTNode node, RTPoint p, ref ArrayList candidateStack)
		{		
			int dataCount = node.GetRecordCount();
			for(int i=0;i<dataCount;i++)
			{
				RTRecord rec = node.GetRecord(i);
				RTRectangle rc = rec.GetRectangle();
				// The candidate queue is shared too, so records not yet accepted stay queued for
				// later leaves and are compared against a looser bound.
				candidateStack.Add(new RTRecordInfo(rc.GetMinDist(p), rec));
			}
			candidateStack.Sort();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal virtual int Contains(RTRectangle rt, ref ArrayList al)
		{
			// Descends only into entries whose rectangle contains rt, summing the counts the
			// subnodes report.
			int ncnt = 0;
			for(int i=0;i<GetRecordCount();i++)
			{
				if(GetRecord(i).GetRectangle().IsContains(rt))
				{
					RTNode subNode = GetSubNode(i);
					ncnt = ncnt + subNode.Contains(rt, ref al);
				}
			}
			return ncnt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal virtual int Contained(RTRectangle rt, ref ArrayList al)
		{
			int ncnt = 0;
			int recordCount = GetRecordCount();
			// When this node's whole bounding box lies inside rt, every record below it qualifies,
			// so it collects them all without testing each entry.
			if(IsContained(rt))
			{
				ncnt = GetAllRecordsIDSetInThisNode(ref al);
				return ncnt;
			}
			for(int i=0;i<recordCount;i++)
			{
				RTRectangle rc = GetRecord(i).GetRectangle();
				// Otherwise only entries that contain or overlap rt can hold records inside it, so
				// only those subtrees are searched.
				if(rc.IsContains(rt)||rc.IsOverlaps(rt))
				{
					RTNode subNode = GetSubNode(i);
					ncnt = ncnt + subNode.Contained(rt, ref al);
				}
			}
			return ncnt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal virtual int NotContained(RTRectangle rt, ref ArrayList al)
		{
			int ncnt = 0;
			int recordCount = GetRecordCount();
			// A node lying wholly inside rt can hold nothing outside it, so it contributes
			// nothing.
			if(IsContained(rt))
			{
				return ncnt;
			}
			for(int i=0;i<recordCount;i++)
			{				
				// Entries lying wholly inside rt are skipped for the same reason; all others are
				// searched.
				if(!GetRecord(i).GetRectangle().IsContained(rt))
				{
					RTNode subNode = GetSubNode(i);
					ncnt = ncnt + subNode.NotContained(rt, ref al);
				}
			}
			return ncnt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal virtual int Overlaps(RTRectangle rt, ref ArrayList al)
		{
			int ncnt = 0;
			// A node whose bounding box misses rt is pruned; one lying wholly inside rt
			// contributes all its records at once.
			if(!IsOverlaps(rt))
			{
				return ncnt;
			}
			if(IsContained(rt))
			{
				ncnt = GetAllRecordsIDSetInThisNode(ref al);
				return ncnt;
			}
			int recordCount = GetRecordCount();
			for(int i=0;i<recordCount;i++)
			{
				RTRectangle rc = GetRecord(i).GetRectangle();
				if(rc.IsContains(rt)||rc.IsOverlaps(rt))
				{
					RTNode subNode = GetSubNode(i);
					ncnt = ncnt + subNode.Overlaps(rt, ref al);
				}
			}
			return ncnt;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
internal string Dump()
		{
			return dataPage.Dump();
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
public RTRecord GetRecord(int idx)
		{			
			return dataPage.GetRecord(idx);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
public bool IsRoot()
		{
			bool isRoot = false;
			uint nodeID = GetPageNo();
			// Page 1 is reserved for the root; SplitRoot keeps the root there.
			if(nodeID==1)
			{
				isRoot = true;
			}
			return isRoot;			
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
public bool IsLeaf()
		{
			bool isLeaf = false;
			ushort nodeLevel = GetLevel();
			if(nodeLevel==1)
			{
				isLeaf = true;
			}
			return isLeaf;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool IsChild()
		{
			return !IsLeaf();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal ArrayList[] QuadraticSplit(ArrayList rectList)
		{
			ArrayList spRectList = new ArrayList();
			for(int i=0;i<rectList.Count;i++)
			{
				spRectList.Add(i);
			}
			int t = rectList.Count;
			// m is the minimum size of each group: the page capacity times the fill factor,
			// rounded and at least 2. Example: capacity 10 and factor 0.4 give m = 4.
			int m = (int)Math.Round(dataPage.GetMaxRecordCount() * RtreeIndex.m_FillFactor);
			if(m<2)
			{
				m = 2;
			}
			// The split works on positions into rectList, so the two lists returned hold indices,
			// not rectangles.
			RTRectangle[] rectArr = new RTRectangle[t];
			rectList.CopyTo(rectArr);
			var seedArr = PickSeeds(rectArr);
			ArrayList leftRectList = new ArrayList();
			ArrayList rightRectList = new ArrayList();			
			leftRectList.Add(seedArr[0]);
			rightRectList.Add(seedArr[1]);
			spRectList.Remove(seedArr[0]);
			spRectList.Remove(seedArr[1]);
			RTRectangle mbr1 = rectArr[seedArr[0]];
			RTRectangle mbr2 = rectArr[seedArr[1]];
			while(spRectList.Count>0)
			{
				// If a group needs every remaining entry to reach m, it takes them all. Example: m
				// = 4, left holds 2 and 2 remain, so both go to the left group.
				if(m-leftRectList.Count == spRectList.Count)
				{
					AddRest(ref spRectList, ref leftRectList);
				}
				else if(m-rightRectList.Count == spRectList.Count)
				{
					AddRest(ref spRectList, ref rightRectList);
				}
				else
				{
					PickNext(rectArr, ref spRectList, ref leftRectList, ref rightRectList, ref mbr1, ref mbr2);
				}
			}
			return new ArrayList[] {leftRectList, rightRectList};
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
internal static void PickNext(RTRectangle[] rectArr, ref ArrayList spRectList, ref ArrayList leftRectList, ref ArrayList rightRectList, 
			ref RTRectangle mbr1, ref RTRectangle mbr2)
		{
			// The enlargements are measured against the group boxes as they stand on entry, and
			// the entry with the largest difference between its two enlargements is picked first.
			double dMaxD = double.MinValue;
			double dMbrArea1 = 0.0;
			double dMbrArea2 = 0.0;
			double d1 = 0.0;
			double d2 = 0.0;
			int rectid=-1;
			var dCurrArea1 = mbr1.GetArea();
			var dCurrArea2 = mbr2.GetArea();
			for(int i=0;i<spRectList.Count;i++)
			{
				int idx = (int)spRectList[i];
				dMbrArea1 = mbr1.GetUnionMbbArea(rectArr[idx]) - dCurrArea1;
				dMbrArea2 = mbr2.GetUnionMbbArea(rectArr[idx]) - dCurrArea2;
				if(Math.Abs(dMbrArea1-dMbrArea2) > dMaxD)
				{
					dMaxD = Math.Abs(dMbrArea1-dMbrArea2);
					d1 = dMbrArea1;
					d2 = dMbrArea2;
					rectid = idx;
				}
			}
			// The picked entry joins the group it enlarges less; ties fall back to the group with
			// the smaller current area, then the one with fewer entries, then the left group.
			if(d1 < d2)
			{				
				leftRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr1 = mbr1.GetUnionMbb(rectArr[rectid]);
			}
			else if(d2 < d1)
			{
				rightRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr2 = mbr2.GetUnionMbb(rectArr[rectid]);
			}
			else if(dCurrArea1 < dCurrArea2)
			{				
				leftRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr1 = mbr1.GetUnionMbb(rectArr[rectid]);
			}
			else if(dCurrArea2 < dCurrArea1)
			{
				rightRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr2 = mbr2.GetUnionMbb(rectArr[rectid]);
			}
			else if(leftRectList.Count < rightRectList.Count)
			{
				leftRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr1 = mbr1.GetUnionMbb(rectArr[rectid]);
			}
			else if(rightRectList.Count < leftRectList.Count)
			{
				rightRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr2 = mbr2.GetUnionMbb(rectArr[rectid]);
			}
			else
			{
				leftRectList.Add(rectid);
				spRectList.Remove(rectid);
				mbr1 = mbr1.GetUnionMbb(rectArr[rectid]);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal static void AddRest(ref ArrayList spRectList, ref ArrayList rectList)
		{
			while(spRectList.Count>0)
			{
				int idx = (int)spRectList[0];
				rectList.Add(idx);
				spRectList.RemoveAt(0);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal static int[] PickSeeds(RTRectangle[] rtArr)
		{
			int[] retArr = new int[2];
			retArr[0] = 0;
			retArr[1] = 0;
			int t = rtArr.Length;
			// Starting from the lowest double means the first pair always becomes the initial seed
			// for two or more rectangles.
			double dMaxD = double.MinValue;
			double dCurrArea1 = 0.0;
			for(int i=0;i<t;i++)
			{
				dCurrArea1 = rtArr[i].GetArea();
				for(int j=i+1;j<t;j++)
				{					
					// The waste of a pair is its union area minus both areas; the pair with the
					// most waste becomes the two seeds, as they fit worst together. Example: unit
					// squares at opposite corners of a 3 by 3 box waste 9 - 1 - 1 = 7.
					double d = rtArr[i].GetUnionMbbArea(rtArr[j]) - dCurrArea1 - rtArr[j].GetArea(); 
					if(d > dMaxD)
					{
						retArr[0] = i;
						retArr[1] = j;
						dMaxD = d;						
					}
				}
			}
			return retArr;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal static void AdjustTree(RTNode n, int index, bool bSplitted)
		{
			RTNode subNode = n.GetSubNode(index);
			RTEntry rec = (RTEntry)n.GetRecord(index);
			// After a split, the parent entry always takes the child's new bounding box, since the
			// child may have shrunk.
			if(bSplitted)
			{
				rec.Rectangle_D = subNode.GetMBB();
				UpdateEntry(n, rec, index);
				return;
			}
			RTRectangle rt = rec.GetRectangle();
			RTRectangle rt2 = subNode.GetMBB();
			// Without a split, the entry is rewritten only when its stored rectangle no longer
			// contains the child's bounding box.
			if(!rt.IsContains(rt2))
			{
				rec.Rectangle_D = subNode.GetMBB();
				UpdateEntry(n, rec, index);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal static bool UpdateEntry(RTNode n, RTEntry ent, int index)
		{
			bool bRet = false;			
			bRet = n.dataPage.UpdateEntry(ent, index);
			// The page is flushed only when the entry update succeeded; the flush result then
			// becomes the return value.
			bRet = bRet ? n.dataPage.Flush() : bRet;
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal int FindLeastEnlargement(RTRectangle rt)
		{
			double dLeast = double.MaxValue;
			// An empty node returns index 0.
			int retIdx = 0;
			int recordCount = GetRecordCount();
			for(int i=0;i<recordCount;i++)
			{
				var rec = (RTEntry)GetRecord(i);
				double da = rec.Rectangle_D.GetArea();
				// The cost of an entry is how much its rectangle grows to cover rt. Example: a 2
				// by 2 box grown to 3 by 2 costs 2.
				double dLeast2 = rec.Rectangle_D.GetUnionMbbArea(rt) - da;
				if(dLeast2 < dLeast)
				{
					dLeast = dLeast2;
					retIdx = i;
				}
				else if(dLeast2 == dLeast)
				{
					RTRectangle t = ((RTEntry)GetRecord(retIdx)).GetRectangle();
					var currArea = t.GetArea();
					if(da < currArea)
						retIdx = i;
				}
			}
			return retIdx;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
virtual internal bool InsertRecord(RTRecord rec, ref RTNode[] nodelist)
		{
			var splitNodeList = new RTNode[0];
			RTRectangle mbr = rec.GetRectangle();
			// Descends into the child needing the least enlargement; a split below is reported by
			// splitNodeList coming back with two nodes.
			int idxOption = FindLeastEnlargement(mbr);
			var subNode = GetSubNode(idxOption);
			bool bRet = subNode.InsertRecord(rec, ref splitNodeList);
			bool bSplited = false;
			if(splitNodeList.Length == 2)
			{
				bSplited = true;
			}
			else
			{
				bSplited = false;
			}
			// The first half of a split keeps the child's page number, so the existing entry at
			// idxOption is refreshed to describe it.
			AdjustTree(this, idxOption, bSplited);
			if(bSplited)
			{
				// The entry for the second half is built from this node's first record, with its
				// child ID and rectangle replaced, then inserted here; GetFirstRecord also resets
				// the cursor.
				var newRec = (RTEntry)GetFirstRecord();
				var hed = newRec.RecordHeader;
				hed.childNodeId = splitNodeList[1].GetPageNo();
				newRec.RecordHeader = hed;
				newRec.Rectangle_D = splitNodeList[1].GetMBB();
				// This insert may split this node in turn, and nodelist then carries the new pair
				// up to the caller.
				bRet = InsertRecordInThisNode(newRec, ref nodelist);
			}
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool InsertRecordInThisNode(RTRecord rec, ref RTNode[] nodeList)
		{
			bool bSucc = true;
			int maxRecordCount = dataPage.GetMaxRecordCount();
			// A record is added in place only while the page is below capacity; otherwise the node
			// splits.
			if (GetRecordCount() < maxRecordCount)
			{
				bSucc = dataPage.InsertRecord(rec);
				bSucc = bSucc ? dataPage.Flush() : bSucc;
			}
			else
			{
				// SplitNode is virtual; the base version returns false with a null list, so only
				// subclasses that override it perform the split.
				bSucc = SplitNode(rec, out nodeList);
				if(IsRoot())
				{
					// A root split additionally builds a new root above the two halves.
					bSucc = bSucc ? SplitRoot(nodeList) : bSucc;
				}
			}
			return bSucc;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool SplitNodeByType(RTRecord insertRec, RTNode[] nodeListIn, out RTNode[] nodeListOut)
		{
			nodeListOut = new RTNode[0];
			bool bRet = true;
			int recordCount = GetRecordCount();
			// The split considers this node's records plus the incoming one, so t exceeds the
			// record count by one and the new record sits last.
			int t = recordCount + 1;
			RTRecord[] recArr = new RTRecord[t];			
			var rectList = new ArrayList();			
			RTRectangle[] rectArr = new RTRectangle[t];
			for(int i=0;i<recordCount;i++)
			{
				recArr[i] = GetRecord(i);
				rectArr[i] = recArr[i].GetRectangle();
				rectList.Add(rectArr[i]);
			}
			recArr[recordCount] = insertRec;
			rectArr[recordCount] = insertRec.GetRectangle();
			RTRectangle spMbr = insertRec.GetRectangle();
			rectList.Add(spMbr);
			var nodeArr = QuadraticSplit(rectList);
			uint nodeId = GetPageNo();
			ushort level = GetLevel();
			// The caller supplies both target nodes; the first reuses this node's page number and
			// level, so the parent entry pointing here stays valid.
			nodeListIn[0].SetPageNo(nodeId);
			nodeListIn[0].SetLevel(level);
			for(int i=0;i<nodeArr[0].Count;i++)
			{
				var nodeIdx = (int)nodeArr[0][i];
				bool bInsert = nodeListIn[0].dataPage.InsertRecord(recArr[nodeIdx]);
				bRet = bRet && bInsert;
			}
			bool bFlush = nodeListIn[0].dataPage.Flush();
			bRet = bRet && bFlush;
			// The second half goes to a free page at the same level, and its page number is what
			// the parent must learn about.
			uint newNodeId = GetFreePageNo();
			nodeListIn[1].SetPageNo(newNodeId);
			nodeListIn[1].SetLevel(level);
			for(int i=0;i<nodeArr[1].Count;i++)
			{
				var nodeIdx = (int)nodeArr[1][i];
				bool bInsert = nodeListIn[1].dataPage.InsertRecord(recArr[nodeIdx]);
				bRet = bRet && bInsert;
			}
			bool bFlush2 = nodeListIn[1].dataPage.Flush();
			// The returned array is the same one passed in; the result is false if any insert or
			// flush failed.
			nodeListOut = nodeListIn;
			bRet = bRet && bFlush2;
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
uint GetFreePageNo()
		{
			return dataPage.GetFreePageNo();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
virtual internal bool SplitNode(RTRecord rec, out RTNode[] nodeList)
		{
			nodeList = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool SplitRoot(RTNode[] a)
		{
			bool bRet = false;
			// a[0] holds page 1 after the split, so it is moved to a free page before a new root
			// is written there.
			var newNode = a[0];
			var newNode2 = a[1];
			MoveNodeToLast(newNode);
			RTFile rtreeFile = dataPage.GetRtreeFile();
			RtreeIndexDataType fileType = dataPage.GetFileType();			
			var dtPage = new RTChildPage(rtreeFile, fileType);
			dtPage.SetPageNo(1);
			// The new root sits one level above the halves, so the tree grows by one level.
			ushort level = (ushort)(newNode.GetLevel()+1);
			dtPage.SetLevel(level);
			var rootNode = new RTChild(dtPage);
			RTRecordHeader recHead;
			// The key length recorded in the entry headers depends on whether the file indexes
			// points or rectangles and on the file's float setting.
			if(fileType == RtreeIndexDataType.Point)
			{
				recHead.keyLength = (ushort)(RTPoint.GetSize(rtreeFile.IsFloat));
			}
			else
			{
				recHead.keyLength = (ushort)(RTRectangle.GetSize(rtreeFile.IsFloat));
			}
			recHead.elementLength = 0;
			recHead.childNodeId = newNode.dataPage.PageNo;
			RTRectangle mbr = newNode.dataPage.GetMBB();
			RTRectangle mbr2 = newNode2.dataPage.GetMBB();
			RTEntry newEntry = new RTEntry(recHead, mbr);		
			// recHead is a value type passed by value, so changing childNodeId after building the
			// first entry leaves that entry unchanged.
			recHead.childNodeId = newNode2.dataPage.PageNo;
			RTEntry newEntry2 = new RTEntry(recHead, mbr2);
			// Each later step runs only if the one before it succeeded, and the new root reaches
			// disk with the final flush.
			bRet = rootNode.dataPage.InsertRecord(newEntry);
			bRet = bRet ? rootNode.dataPage.InsertRecord(newEntry2) : bRet;
			bRet = bRet ? rootNode.dataPage.Flush() : bRet;
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal void MoveNodeToLast(RTNode node)
		{
			// The node takes a free page number and is flushed there, so its contents are written
			// under the new number.
			uint pageId = dataPage.GetFreePageNo();
			node.SetPageNo(pageId);
			node.dataPage.Flush();
		}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
internal bool Remove(RTRecord delRec)
		{			
			int idx = -1;
			RTLeaf leafToDel = null;			
			// FindLeaf supplies the leaf and the record's index, and ReadRecord then removes that
			// record and flushes the leaf.
			bool bRet = FindLeaf(delRec, ref idx, out leafToDel);            
			if (bRet)
			{
				leafToDel.ReadRecord(idx);
			}
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal void Remove(RTRecord delRec, IEnumerable<string> ids, RTIdsEngine idsEngine)
		{
			var leafCollection = new Collection<RTLeafInfo>();
			// Every leaf match is collected with its feature ID, and only matches whose ID appears
			// in ids are removed.
			FindLeaves(delRec, leafCollection, idsEngine);
			var leaves = leafCollection
			.Where(item => ids.Contains(item.FeatureId));

            leaves.ForEach(item => 
            {
                // Entries without a leaf or with index -1 are skipped.
                if(item.RecordId != -1 && item.Leaf != null)
                    item.Leaf.ReadRecord(item.RecordId);
            });
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
virtual internal bool FindLeaf(RTRecord rec, ref int idx, out RTLeaf leafToDel)
		{
			bool bRet = false;
			leafToDel = null;			
			int cnt = GetRecordCount();
			var indexType = GetFileType();
			// Searches the subnodes in order and stops at the first one that reports a match; a
			// point index tests whether the subnode's box contains the point, and other indexes
			// test containment of the rectangle.
			for(int i=0;i<cnt;i++)
			{
				var subNode = GetSubNode(i);
				if(subNode != null)
				{
					if(indexType == RtreeIndexDataType.Point)
					{
						bRet = FindPointRecordLeaf(rec, ref idx, out leafToDel, subNode);
					}
					else
					{
						bRet = FindRectRecordLeaf(rec, ref idx, out leafToDel, subNode);
					}
					if(bRet)
					{
						break;
					}
				}				
			}
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
virtual internal void FindLeaves(RTRecord rec, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
		{
			// Unlike FindLeaf, this does not stop at the first match and records each hit from
			// every subnode.
			int cnt = GetRecordCount();
			var indexType = GetFileType();
			for(int i = 0; i < cnt; i++)
			{
				var subNode = GetSubNode(i);
				if(subNode != null)
				{
					if(indexType == RtreeIndexDataType.Point)
					{
						FindPointRecordLeaves(rec, subNode, leaves, idsEngine);
					}
					else
					{
						FindRectRecordLeaves(rec, subNode, leaves, idsEngine);
					}
				}				
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
static void FindRectRecordLeaves(RTRecord rec, RTNode subNode, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
		{
			var mbr = rec.GetRectangle();
			// Each subnode whose box contains the rectangle gives at most one match, because the
			// single-result FindLeaf is used beneath it.
			bool containes = subNode.IsContains(mbr);
			if(containes)
			{
				RTLeaf leaf = null;
				int recIndex = -1;
				// The location match yields a leaf and the record's position in it; the ID engine
				// maps the block stored in that record to a feature ID.
				var isDeleted = subNode.FindLeaf(rec, ref recIndex, out leaf);
				if(isDeleted)
				{
					var featureId = idsEngine.GetId((int)leaf.GetRecord(recIndex).Data);
					leaves.Add(new RTLeafInfo(leaf, recIndex, featureId));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static void FindPointRecordLeaves(RTRecord rec, RTNode subNode, Collection<RTLeafInfo> leaves, RTIdsEngine idsEngine)
		{
			var mbr = subNode.GetMBB();
			var pt = rec.GetPoint();
			bool contains = mbr.IsContains(pt);
			if(contains)
			{
				int recIndex = -1;
				RTLeaf leaf = null;
				var isDeleted = subNode.FindLeaf(rec, ref recIndex, out leaf);
				if(isDeleted)
				{
					// The record's data is cast to int and passed to the ID engine to find the
					// feature ID stored with the match.
					var featureId = idsEngine.GetId((int)leaf.GetRecord(recIndex).Data);
					leaves.Add(new RTLeafInfo(leaf, recIndex, featureId));
				}

			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static bool FindPointRecordLeaf(RTRecord rec, ref int idx, out RTLeaf leafToDel, RTNode subNode)
		{
			bool bRet = false;
			leafToDel = null;
			var mbr = subNode.GetMBB();
			var pt = rec.GetPoint();
			// Only a subnode whose box contains the point can hold the record, so other subnodes
			// are skipped.
			if(mbr.IsContains(pt))
			{
				bRet = subNode.FindLeaf(rec, ref idx, out leafToDel);
			}
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
static bool FindRectRecordLeaf(RTRecord rec, ref int idx, out RTLeaf leafToDel, RTNode subNode)
		{
			bool bRet = false;
			leafToDel = null;
			var mbr = rec.GetRectangle();
			// Only a subnode whose box contains the whole rectangle is searched.
			if(subNode.IsContains(mbr))
			{
				bRet = subNode.FindLeaf(rec, ref idx, out leafToDel);
			}
			return bRet;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
internal void ReadRecord(int idx)
		{
			// Removes the record at idx from the page and flushes the change to disk.
			dataPage.RemoveRecord(idx);
			dataPage.Flush();
		}
		#endregion
	}
}
