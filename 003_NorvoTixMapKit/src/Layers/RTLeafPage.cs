/*
 * Stores a leaf's records inside one fixed-size page of the R-tree file. Record bytes grow forward
 * after the page and record-set headers, while a slot array of offset and length pairs grows
 * backward from the page end, with record k's slot sitting k + 3 slots before the end. Reads go
 * through m_Reader and writes through m_Writer, both seeking within the page, and pageHeader
 * tracks the record count, the end of the data area and the free space. Removing a record only
 * closes the gap in the slot array; its data bytes are recovered when InsertRecord runs short of
 * free space and Compress repacks the remaining records.
 */
using System;
using NorvoTix.MapKit.Shared;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTLeafPage:RTDataPage
    {

        #region CTOR
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTLeafPage(RTFile rtFile, uint pageNo, RtreeIndexDataType extId) : base(rtFile, pageNo, extId)
        {
        }

        /// <summary>
        /// Used for new pages such as split halves; InitForEmptyPage sets up the headers for a page
        /// with no records.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTLeafPage(RTFile rtFile, RtreeIndexDataType extId)
            : base(rtFile, extId)
        {
            //更新分页头，记录集头等信息
            InitForEmptyPage();
        }
        #endregion





        /// Gets the record object according to the Extension object id.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal virtual RTRecord CreateRecordObj()
        {
            // The record class depends on the page's data type, so point pages and rectangle pages
            // get matching record objects.
            return RTRecord.CreateByType(extensionId);
        }

        //获取分页中给出项目所指定的记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RTRecord GetRecord(Int32 idx)
        {
            Int32 count = GetRecordCount();
            RTRecord rec = CreateRecordObj();

          
            // Out-of-range indices, whether negative or at least the record count, return null
            // rather than throwing.
            if (idx < 0 )
                return null;
            if (idx >= count)
                return null;
         
            //因为前面有一个超级节点，所以idx直接加1
            idx++;

            //读取记录的槽数组
            RTSlot recSlot=new RTSlot();

            //计算记录在槽中的位置
            int nSeek = (idx + 2) * slotSize;

            //把记录的槽数组移入到缓冲区中
            m_Reader.BaseStream.Seek(-nSeek, SeekOrigin.End);

            //从分页中读取记录槽
            recSlot.Read(m_Reader);

            // Slot offsets are stored relative to the end of the page header, so that size is
            // added back. For example, record 0 becomes idx 1, its slot is read 3 * slotSize
            // before the page end, and its bytes start at pageHeaderSize + offset.
            int iSeek = recSlot.offset + pageHeaderSize;

            m_Reader.BaseStream.Seek(iSeek, SeekOrigin.Begin);

            //从缓冲区中读取出来，生成CRecord对象
            rec.Read(m_Reader, IsFloat);

            return rec;
        }
        //获取第一个记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RTRecord GetFirstRecord()
        {
            //使游标指向第一个记录
            cursor = 0;

            //获取第一个记录
            RTRecord rec = GetRecord(cursor);

            //游标加1，使指向下一个记录
            cursor++;

            // The cursor is left at 1, so the next GetNextRecord returns record 1; on an empty
            // page the result here is null.
            return rec;
        }
        //获取下一个记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RTRecord GetNextRecord()
        {
            // Stays null once IsEof reports the end, which is what stops the RTLeaf query loops.
            RTRecord rec=null;

            //确定游标是否指向尾
            if(IsEof()==false)
            {
                //按照游标获取记录
                rec = GetRecord(cursor);

                //游标加1
                cursor++;
            }
            return rec;
        }

        //插入记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool InsertRecord(RTRecord rec)
        {
            Boolean rlt=false;
            //确定空闲的空间能否插入新的记录
            int neededSpace =rec.GetSize(IsFloat) + slotSize;//插入所需的空间
      
            // Each insert needs the record's bytes plus one new slot; free space exactly equal to
            // that need still goes through Compress first.
            if (pageHeader.pageFreeSpace > neededSpace)
                //空闲空间够插入的记录，直接插入记录
                rlt = SimpleInsertRecord(rec);
            else
            {

                //整理记录，消除碎片化
                rlt = Compress();

                // A false from Compress means re-inserting one of the existing records failed, and
                // the new record is not attempted.
                if (rlt == false)
                    return rlt;
                // Even after repacking the record may not fit; false reports that the page is
                // full.
                if (pageHeader.pageFreeSpace < neededSpace)
                    return false;
                //插入记录
                rlt = SimpleInsertRecord(rec);
            }

            return rlt;
        }
        //整理记录，消除碎片化。另外就是删除产生的空闲空间
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Compress()
        {
            bool bRlt = true;
            // Records are read into memory first because re-inserting them overwrites the data
            // area they came from.
            Int32 rcdCount = GetRecordCount();

            //先把里面的所有记录都读取出来
            RTRecord[] recArray = new RTRecord[rcdCount];
            for (int i = 0; i < rcdCount; i++)
                recArray[i] = GetRecord(i);

            //重置页头信息
            pageHeader.recordCount = 1;
            // The count restarts at 1 for the reserved leading slot, and data restarts right after
            // the record-set header, which drops the bytes of removed records.
            pageHeader.endDataOffset = (UInt16)this.recordSetHeaderSize;

            //整理后的页的空闲空间
            this.pageHeader.pageFreeSpace = (UInt16)(pageSize  //几何文件页尺寸
                - pageHeaderSize	//页头尺寸
                - pageHeader.endDataOffset //记录集头尺寸
                - slotSize * 2           //两个槽结构的大小

                );
            //更新几何文件中的页头文件
            WritePageHeader();

            //把所有的记录都插入到页中
            for (int i = 0; i < recArray.Length; i++)
            {
                //简单的向页插入记录
                bRlt = SimpleInsertRecord(recArray[i]);

                if (bRlt == false)
                    return bRlt;
            }
            return bRlt;
        }


        //在页中插入新的记录，确保有足够的空闲空间
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool SimpleInsertRecord(RTRecord rec)
        {
            //获取记录编写开始位置
            int iSeek = pageHeaderSize + pageHeader.endDataOffset;

            //移动文件指针 
            m_Writer.BaseStream.Seek(iSeek, SeekOrigin.Begin);

            //记录的槽数组
            RTSlot recSlot;

            //获取记录尺寸
            int recSize = rec.GetSize(IsFloat);

            recSlot.length = (ushort)recSize;

            // The record goes at the current end of data; its offset is kept relative to the end
            // of the page header.
            recSlot.offset = pageHeader.endDataOffset;

            // The count is raised before the slot position is computed: with recordCount at n + 1
            // for n records (1 after Compress empties the page), the new slot lands n + 3 slots
            // from the end, the spot GetRecord reads for index n.
            pageHeader.recordCount++;

            pageHeader.endDataOffset += (ushort)recSize;

            // Free space drops by the record plus its slot; for example, a 40-byte record with
            // 4-byte slots costs 44 bytes.
            pageHeader.pageFreeSpace -= (ushort)(recSize + slotSize);

            //写分页头文件
            m_Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            pageHeader.Write(m_Writer);


            //计算记录在槽中的位置
            Int32 nSeek = slotSize * (pageHeader.recordCount + 1);//一个记录只有一个槽
            //把记录的槽数组移入到缓冲区中
            m_Writer.BaseStream.Seek(-nSeek, SeekOrigin.End);
            //写槽数组
            bool bRlt= recSlot.Write(m_Writer);

            //把记录数组移入到缓冲区中
            nSeek = recSlot.offset + pageHeaderSize;
            m_Writer.BaseStream.Seek(nSeek, SeekOrigin.Begin);

            //写记录
            rec.Write(m_Writer, IsFloat);

            // Marks the page as changed; the header, slot and record writes above have already
            // gone to the page stream.
            this.isDirty = true;
            return bRlt;
        }

        //删除记录
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void RemoveRecord(int idx)
        {
            Int32 count = GetRecordCount();

            if (idx < 0 || idx > count)
                throw new ArgumentOutOfRangeException("idx", ourOfRangeErrorMessage);

            // Skips past the reserved leading slot, as GetRecord does.
            idx++;

            {
                //读取略过的记录的槽数组
                RTSlot skipSlot = new RTSlot();

                //读取从略过的记录开始的记录的槽数组
                RTSlot nextSlot = new RTSlot();

                //计算记录在槽中的位置
                int pos = (idx + 2 )* slotSize;

                // Each later slot is copied one position toward the page end, over the removed
                // record's slot; removing record 0 of 3 moves the slots of records 1 and 2 into
                // positions 0 and 1, so every index after the removed one drops by one.
                for (int i = idx; i < count; i++)
                {
                    //下一条记录的槽的偏移
                    Int32 nextPos = pos + slotSize;

                    //把记录的槽数组移入到缓冲区中
                    m_Reader.BaseStream.Seek(-nextPos, SeekOrigin.End);

                    //读取将要替换的记录的槽数组
                    skipSlot.Read(m_Reader);


                    nextSlot.length = skipSlot.length;
                    nextSlot.offset = skipSlot.offset ;


                    //把下一个记录槽数组写到前面记录的  内存中
                    m_Writer.BaseStream.Seek(-pos, SeekOrigin.End);
                    nextSlot.Write(m_Writer);

                    pos = nextPos;
                }
                pageHeader.recordCount--;
                // Only the slot's bytes return to free space; the record's data stays in place
                // until Compress.
                pageHeader.pageFreeSpace += (UInt16)slotSize;


                //更新分页头文件
                WritePageHeader();

                this.isDirty = true;
            }
        }


        /// Returns the number of record that can be stored on page.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override Int32 GetMaxRecordCount()
        {
            RTRecord rec = CreateRecordObj();

            // Treats every record as the fixed size of a fresh record object; for example, 4000
            // usable bytes with 36-byte records and 4-byte slots give 4000 / 40 = 100.
            return ( pageSize - pageHeaderSize - recordSetHeaderSize - slotSize * 2) / (rec.GetSize(IsFloat) + slotSize);
        }

        /// Gets the minimum-bounding box of the page.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RTRectangle GetMBB()
        {
            RTRectangle result=new RTRectangle();

            Int32 count = GetRecordCount();
            
            RTRecord rec = CreateRecordObj();
            // An empty page returns a default-constructed rectangle; otherwise the first record's
            // rectangle is widened by union with each following record's rectangle.
            if(count >0)
            {
                //读取第一个记录
                rec = GetRecord(0);

                result = rec.GetRectangle();

                for (int i = 1; i < count; ++i)
                {
                    //读取记录
                    rec = GetRecord(i);

                    result = result.GetUnionMbb(rec.GetRectangle());

                }
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string Dump()
        {
            string s = "";

            // Re-reads both headers from the page before printing them alongside every record.
            ReadPageHeader();
            ReadRecordSetHeader();

            Int32 count = GetRecordCount();
            //创建记录
            RTRecord rec = CreateRecordObj();

            s += pageHeader.ToString();
            s += "\r\n";
            s += recordSetHeader.ToString();
            s += "\r\n";
            for (int i = 0; i < count; i++)
            {
                s += "[" + i + "]";
                rec = GetRecord(i);
                s += rec.ToString();
                s += "\r\n";
            }

            return s;
        }
    }
}
