/*
 * Stores one rectangle together with a 32-bit data value as a record. Records are serialized as
 * header, rectangle, data and a trailing check marker, and the spatial queries declared by
 * RTRecord are answered by delegating to the embedded RTRectangle. Because the rectangle is a
 * struct held in a field, the Normalize calls inside Write, Contains and Intersects reorder the
 * stored corners in place.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTRectangleRecord : RTRecord
    {
        #region Fields
        /// <summary>
        /// Held by value; the Rectangle_D getter returns a copy, so changes to that copy take
        /// effect only when assigned back through the setter.
        /// </summary>
        protected RTRectangle rectangleD;
        #endregion

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTRectangleRecord()
        {
        }

        /// <summary>
        /// The int data is cast to uint, so in an unchecked context a negative value such as -1 is
        /// stored as 4294967295.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTRectangleRecord(RTRecordHeader header, RTRectangle rectangle, int data)
        {
            RTRecordHeader recordHeader;
            RTRectangle recordRectangle;
            UInt32 recordData;

            recordHeader = header;
            recordRectangle = rectangle;
            recordData = (uint) data;

            RECORD_HEADER = recordHeader;
            rectangleD = recordRectangle;
            Data = recordData;
        }
        #endregion

        #region Properties
        public RTRectangle Rectangle_D
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return rectangleD;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                rectangleD = value;
            }
        }
        #endregion

        /// <summary>
        /// Must mirror Write field for field. The trailing marker must equal 0x0F0F0F0F, the value
        /// Write emits as 252645135, and any other value throws InvalidOperationException, which
        /// catches a stream that is out of step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Read(BinaryReader reader, bool floatRectangle)
        {
            bool result;
            result = true;
            result = RECORD_HEADER.Read(reader);
            result = result ? rectangleD.Read(reader, floatRectangle) : result;
            Data = reader.ReadUInt32();
            UInt32 marker;
            marker = reader.ReadUInt32();
            if (marker != 0x0F0F0F0F)
            {
                throw new InvalidOperationException("Read and write not equal!");
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Write(BinaryWriter writer, bool floatRectangle)
        {
            bool result;
            result = true;
            result = RECORD_HEADER.Write(writer);
            result = result ? rectangleD.Write(writer, floatRectangle) : result;
            writer.Write(Data);
            UInt32 marker;
            marker = 252645135;
            writer.Write(marker);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool IsContained(RTRectangle r)
        {
            return rectangleD.IsWithin(r);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Contains(RTRectangle r)
        {
            return rectangleD.Contains(r);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Intersects(RTRectangle r)
        {
            return rectangleD.Intersects(r);
        }

        /// <summary>
        /// Header size plus 16 or 32 bytes of rectangle, plus 4 for Data and 4 for the marker; with
        /// floatRectangle set that is RTRecordHeader.Size() + 24.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int Size(bool floatRectangle)
        {
            int size;
            size = RTRecordHeader.Size() + RTRectangle.GetSize(floatRectangle) + 4 + 4;
            return size;
        }

        /// <summary>
        /// A rectangle record's bounding box is the rectangle itself, returned as a copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override RTRectangle RecordMBR()
        {
            return rectangleD;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override double RecordArea()
        {
            return rectangleD.GetArea();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string text;
            text = string.Format(CultureInfo.InvariantCulture,
                "RECORD_HEADER: {0}", RECORD_HEADER);
            text += "\r\n";
            text += string.Format(CultureInfo.InvariantCulture,
                "RECTANGLE_D: {0}", rectangleD);
            text += "\r\n";
            text += string.Format(CultureInfo.InvariantCulture,
                "Data: {0}", Data);
            return text;
        }
    }
}
