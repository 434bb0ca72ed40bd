/*
 * Abstract base for index records: each carries an RTRecordHeader and a 4-byte Data value, while
 * subclasses supply geometry tests, area, size and serialization. CreateByType chooses the
 * subclass from the file's data type, and CompareTo orders records by Data.
 */
using System;
using System.IO;

namespace NorvoTix.MapKit.Layers
{
   internal abstract class RTRecord : IComparable
    {
        internal RTRecordHeader recordHeader;
        /// <summary>
        /// Byte widths of the trailing alignment word and of Data in a serialized record.
        /// </summary>
        internal const int ALIGNED = 4;
        internal const int DATA_LENGTH = 4;
        private uint data;

        internal abstract RTRectangle GetRectangle();
        internal abstract bool Read(BinaryReader r, bool isFloat);
        internal abstract bool Write(BinaryWriter w, bool isFloat);
        internal abstract bool IsContained(RTRectangle rect);
        internal abstract bool IsContains(RTRectangle rect);
        internal abstract bool IsOverlaps(RTRectangle rect);
        internal abstract int GetSize(bool isFloat);
        internal abstract double GetArea();

        /// <summary>
        /// public factory method
        /// </summary>
        public static RTRecord CreateByType(RtreeIndexDataType extId)
        {
            RTRecord rec = null;

            // Only the value 0 yields a point record; every other value, including ones no enum
            // member names, yields a rectangle record.
            if ((int)extId == 0)
            {
                //extIDPoint
                rec = new RTPointRecord();
            }
            else
            {
                //extIDRectangle
                rec = new RTRectangleRecord();
            }

            return rec;
        }

        internal RTRecordHeader RecordHeader
        {
            get { return recordHeader; }
            set { recordHeader = value; }
        }

        public uint Data
        {
            get { return data; }
            set { data = value; }
        }

        internal uint GetChild()
        {
            return recordHeader.childNodeId;
        }

        internal virtual RTPoint GetPoint()
        {
            // Default is the point (0, 0); RTPointRecord overrides it.
            return new RTPoint();
        }

        public int CompareTo(object obj)
        {
            RTRecord self = (RTRecord)this;
            RTRecord r = (RTRecord)obj;
            // Compared directly instead of by subtraction, so large uint values cannot wrap the
            // result.
            if (self.Data > r.Data)
            {
                return 1;
            }
            else if (self.Data < r.Data)
            {
                return -1;
            }
            return 0;
        }
    }
}
