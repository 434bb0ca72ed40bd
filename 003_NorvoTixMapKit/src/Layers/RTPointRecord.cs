/*
 * Record that holds a single point plus a 4-byte Data value, laid out as RTRecordHeader, RTPoint,
 * Data and a 4-byte filler. Geometry tests treat the point as a zero-size rectangle, so it can be
 * contained or overlap but never contain, and its area is zero.
 */
using System;
using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    internal class RTPointRecord : RTRecord
    {
        private RTPoint point;

        public RTPointRecord()
        {
        }

        internal RTPointRecord(RTRecordHeader rh, RTPoint pt, int idx)
        {
            this.recordHeader = rh;
            this.point = pt;
            // A negative idx wraps to a large unsigned value.
            Data = (uint)idx;
        }

        public override string ToString()
        {
            string sValue = string.Format(CultureInfo.InvariantCulture, "RECORD_HEADER: {0}", this.recordHeader) + "\r\n";
            sValue += string.Format(CultureInfo.InvariantCulture, "Point: {0}", this.point);
            sValue += string.Format(CultureInfo.InvariantCulture, "Data: {0}", this.Data);

            return sValue;
        }

        internal RTPoint Point
        {
            get { return point; }
            set { point = value; }
        }

        internal override RTPoint GetPoint()
        {
            return point;
        }

        internal override bool Read(BinaryReader r, bool isFloat)
        {
            bool ret = true;

            // Consumes GetSize minus four bytes: the trailing alignment word written by Write is
            // not read.
            recordHeader.Read(r);
            point.Read(r, isFloat);
            Data = r.ReadUInt32();

            return ret;
        }

        internal override bool Write(BinaryWriter w, bool isFloat)
        {
            bool ret = true;

            recordHeader.Write(w);
            point.Write(w, isFloat);
            w.Write(Data);

            //write align byte
            uint write = 252645135;//0x0F0F0F0F IndexIntializerValue
            w.Write(write);

            return ret;
        }

        internal override bool IsContained(RTRectangle rect)
        {
            rect.Normalize();
            // The point becomes a rectangle with equal corners, and containment is decided by
            // RTRectangle.IsContained on that rectangle.
            RTRectangle rect_self = GetRectangle();

            return rect_self.IsContained(rect);
        }

        internal override bool IsContains(RTRectangle rect)
        {
            return false;
        }

        /// <summary>
        /// Overlap is tested as containment, since a zero-size rectangle overlaps another only by
        /// lying inside it.
        /// </summary>
        internal override bool IsOverlaps(RTRectangle rect)
        {
            return this.IsContained(rect);
        }

        internal override int GetSize(bool isFloat)
        {
            // Header 8 + point 8 or 16 + Data 4 + filler 4, giving 24 bytes with floats and 32
            // with doubles.
            return RTRecordHeader.GetSize() + //sizeof(RTRecordHeader) +
                RTPoint.GetSize(isFloat) + //sizeof(RTPoint) +
                RTRecord.DATA_LENGTH + //sizeof(int32) +
                RTRecord.ALIGNED; //sizeof(IndexIntializerValue);//add align space
        }

        internal override RTRectangle GetRectangle()
        {
            RTRectangle rect = new RTRectangle(point.X, point.Y, point.X, point.Y);
            return rect;
        }

        internal override double GetArea()
        {
            return 0;
        }
    }
}
