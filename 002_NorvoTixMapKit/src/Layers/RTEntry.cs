/*
 * A rectangle entry: a record header followed by a rectangle whose stored width depends on the
 * float flag. Its size is the sum of both parts, and Read and Write handle the header first,
 * skipping the rectangle and returning false if the header step fails.
 */
using System.IO;
namespace NorvoTix.MapKit.Layers
{
    internal class RTEntry : RTRectangleRecord
    {
        public RTEntry()
        {
        }

        public override string ToString()
        {
            return string.Format("RECORD_HEADER: {0} RECTANGLE_D: {1}", mRecordHeader, mRect);
        }

        internal override int GetRecordSize(bool isFloat)
        {
            int reval = RTRecordHeader.GetRecordHeaderSize() + RTRectangle.GetRectangleRecordSize(isFloat);
            return reval;
        }

        internal RTEntry(RTRecordHeader recordHeader, RTRectangle rect)
        {
            this.mRecordHeader = recordHeader;
            this.mRect = rect;
        }

        internal override bool Read(BinaryReader br, bool isFloat)
        {
            bool reval = this.mRecordHeader.Read(br);
            reval = reval ? mRect.Read(br, isFloat) : reval;
            return reval;
        }

        internal override bool Write(BinaryWriter bw, bool isFloat)
        {
            bool reval = this.mRecordHeader.Write(bw);
            reval = reval ? mRect.Write(bw, isFloat) : reval;
            return reval;
        }

    }
}
