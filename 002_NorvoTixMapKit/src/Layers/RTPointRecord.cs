using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a record to store the point data.
    /// </summary>
    internal class RTPointRecord : RTRecord
    {
        #region private Fields

        private RTPoint _point;

        #endregion
        #region Public Fields

        public RTPointRecord()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="header"></param>
        /// <param name="p"></param>
        /// <param name="data"></param>
        internal RTPointRecord(RTRecordHeader header, RTPoint p, int data)
        {
            // The int data is cast to uint, so a negative value wraps, for example -1 becomes
            // 4294967295.
            this.RecordHeader = header;
            this._point = p;
            this.Data = (uint)data;
        }

        #endregion

        /// <summary>
        /// Returns the written values using the ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string sRet = string.Format(CultureInfo.InvariantCulture, "RECORD_HEADER: {0}", this.RecordHeader);
            sRet += "\r\n";
            sRet += string.Format(CultureInfo.InvariantCulture, "Point: {0}", this._point);
            sRet += string.Format(CultureInfo.InvariantCulture, "Data: {0}", this.Data);
            return sRet;
        }

        /// <summary>
        /// Public Property for "Point"
        /// </summary>
        internal RTPoint Point
        {
            get
            {
                return this._point;
            }
            set
            {
                this._point = value;
            }
        }

        /// <summary>
        /// Returns a Point
        /// </summary>
        internal override RTPoint GetPoint()
        {
            return this._point;
        }

        /// <summary>
        /// Read value from the Buffer
        /// </summary>
        internal override bool Read(BinaryReader reader, bool floatRectangle)
        {
            bool bResult = true;
            this.RECORD_HEADER.Read(reader);
            this._point.ReadFromBuffer(reader, floatRectangle);
            this.Data = reader.ReadUInt32();
            return bResult;
        }

        /// <summary>
        /// Read value to the Buffer
        /// </summary>
        internal override bool Write(BinaryWriter writer, bool floatRectangle)
        {
            bool bResult = true;
            this.RECORD_HEADER.Write(writer);
            this._point.WriteToBuffer(writer, floatRectangle);
            writer.Write(this.Data);

            // This marker keeps the record at the length given by Size; for double precision that
            // is 8 + 16 + 4 + 4 = 32 bytes, and 24 bytes for single precision.
            uint fill = 0xF0F0F0F;
            writer.Write(fill);

            return bResult;
        }

        /// <summary>
        /// Checks if the parameter rectangle contains this point.
        /// </summary>
        internal override bool IsContained(RTRectangle r)
        {
            // The rectangle is adjusted before the test, so a zero-area query rectangle can still
            // match a point.
            r.EnsureAreaNotEmpty();

            // A point's MBR is degenerate, with min equal to max, so the containment test compares
            // one rectangle against a single coordinate pair.
            RTRectangle mbr = RecordMBR();

            bool blResult = r.Contains(mbr);

            return blResult;
        }

        /// <summary>
        /// Checks if this record contains the parameter rectangle; never true for a point.
        /// </summary>
        internal override bool Contains(RTRectangle r)
        {
            bool blResult = false;

            return blResult;
        }

        /// <summary>
        /// Same as Contained(Rectangle)
        /// </summary>
        internal override bool Intersects(RTRectangle bb)
        {
            // For a point, intersecting a rectangle and lying inside it are the same test.
            bool blResult = this.IsContained(bb);

            return blResult;
        }

        /// <summary>
        /// Calculates the size of this record and returns the value
        /// </summary>
        /// <returns></returns>
        internal override int Size(bool floatRectangle)
        {
            // Must agree byte for byte with Write, since records are placed by this size.
            int nSize =
                 RTRecordHeader.Size() +
                 RTPoint.sizeOfPoint(floatRectangle) +
                 4 +   // sizeof uint(the data)
                 4;    // sizeof uint(the fill)
            return nSize;
        }

        /// <summary>
        /// Calculate the MBR for this record.
        /// This is only called once during an Insert.It is
        /// not called for each record during a search.
        /// </summary>
        internal override RTRectangle RecordMBR()
        {
            return new RTRectangle(this.Point.X, this.Point.Y, this.Point.X, this.Point.Y);
        }

        /// <summary>
        /// Calculate the MBR of the record, and return it as a Square of the radius of
        /// its diagonal.
        /// </summary>
        /// <returns></returns>
        internal override double RecordArea()
        {
            // Points have no area, so area-based choices treat every point record alike.
            return 0;       // area of the point data is NOT applicable
        }
    }
}
