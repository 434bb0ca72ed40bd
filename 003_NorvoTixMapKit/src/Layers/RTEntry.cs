/*
 * An index entry made of a record header followed by a rectangle. Its size and byte layout depend
 * on whether coordinates are stored as float. RTChildPage uses it for record objects, capacity and
 * in-place updates.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTEntry : RTRectangleRecord
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTEntry()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return String.Format("RECORD_HEADER: {0} RECTANGLE_D: {1}", recordHeader, rectangle_D);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override int GetSize(bool isFloat)
        {
            // The header size is fixed, but the rectangle size depends on isFloat, so page
            // capacity must use the same flag that writes the entries.
            return RTRecordHeader.GetSize() + RTRectangle.GetSize(isFloat);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal RTEntry(RTRecordHeader rh, RTRectangle rt)
        {
            recordHeader = rh;
            rectangle_D = rt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Read(BinaryReader r, bool isFloat)
        {
            bool value = recordHeader.Read(r);
            // The rectangle is read only if the header read succeeded; a failed header returns
            // false and leaves the rectangle untouched.
            value = value ? rectangle_D.Read(r, isFloat) : value;
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Write(BinaryWriter w, bool isFloat)
        {
            bool value = recordHeader.Write(w);
            // Same short-circuit as Read: no rectangle bytes are written after a failed header
            // write.
            value = value ? rectangle_D.Write(w, isFloat) : value;
            return value;
        }
    }
}
