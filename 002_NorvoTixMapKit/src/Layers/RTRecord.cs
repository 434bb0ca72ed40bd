using System;
using System.IO;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// The base class for the rectangle record and point record structure.
    /// </summary>
    internal abstract class RTRecord : IComparable
    {
        internal RTRecordHeader RECORD_HEADER;

        /// <summary>
        /// Constructor
        /// </summary>
        protected RTRecord()
        {

        }

        internal RTRecordHeader RecordHeader
        {
            get
            {
                return this.RECORD_HEADER;
            }
            set
            {
                this.RECORD_HEADER = value;
            }
        }

        internal abstract RTRectangle RecordMBR();

        internal abstract bool Read(System.IO.BinaryReader reader, bool floatRectangle);

        internal abstract bool Write(System.IO.BinaryWriter reader, bool floatRectangle);

        internal abstract bool IsContained(RTRectangle r);
        internal abstract bool Contains(RTRectangle r);

        internal abstract bool Intersects(RTRectangle r);

        internal abstract int Size(bool floatRectangle);

        /// <summary>
        /// Public Property for "Data Value"
        /// </summary>
        public uint Data
        {
            get
            {
                return this.CTRLDATA;
            }
            set
            {
                this.CTRLDATA = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private uint CTRLDATA;

        /// <summary>
        /// Returns a Point
        /// </summary>
        internal virtual RTPoint GetPoint()
        {
            RTPoint ptRes = new RTPoint();
            return ptRes;
        }

        /// <summary>
        /// Returns "CTRLDATA" value
        /// </summary>
        internal uint GetData()
        {
            // This returns the header's CTRLDATA, not the Data property; the two fields are stored
            // separately.
            return this.RECORD_HEADER.CTRLDATA;
        }

        /// <summary>
        /// Returns the Area
        /// </summary>
        internal abstract double RecordArea();

        /// <summary>
        /// Compares the data values.
        /// </summary>
        /// <returns>This member function returns:
        /// positive number if the data value of this record is larger than that of the specified record,
        /// 0 if they are same, or a negative number if it is smaller.
        /// </returns>
        public int CompareTo(object obj)
        {
            RTRecord recThis = this;
            RTRecord recCompare = (RTRecord)obj;

            if (recThis.Data > recCompare.Data)
                return +1;
            else if (recThis.Data < recCompare.Data)
                return -1;
            else
                return 0;
        }

        public static RTRecord Create(RtreeIndexDataType indexDataType)
        {
            RTRecord record = null;

            // Every type other than Point produces a rectangle record.
            if (indexDataType == RtreeIndexDataType.Point)
            {
                record = new RTPointRecord();
            }
            else
            {
                record = new RTRectangleRecord();
            }

            return record;
        }
    }
}
