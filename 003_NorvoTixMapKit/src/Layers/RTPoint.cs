/*
 * Two-coordinate point serialized either as two 4-byte floats or two 8-byte doubles. GetSize, Read
 * and Write must all be given the same isFloat flag as the page holding the point, or later fields
 * are read at the wrong offset.
 */
using System.IO;
using System.Globalization;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTPoint
    {
        public double X;
        public double Y;

        public RTPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public bool IsEquals(RTPoint pt)
        {
            bool ret = false;

            // Exact comparison with no tolerance, so a coordinate of NaN never matches.
            if (this.X == pt.X && this.Y == pt.Y)
            {
                ret = true;
            }

            return ret;
        }

        public static int GetSize(bool isFloat)
        {
            if (isFloat)
            {
                return 8;
            }
            else
            {
                return 16;
            }
        }

        public bool Read(BinaryReader r, bool isFloat)
        {
            bool ret = true;

            if (isFloat == true)
            {
                X = r.ReadSingle();
                Y = r.ReadSingle();
            }
            else
            {
                X = r.ReadDouble();
                Y = r.ReadDouble();
            }

            return ret;
        }

        public bool Write(BinaryWriter w, bool isFloat)
        {
            bool ret = true;

            if (isFloat)
            {
                // Narrowing to float drops precision, and values outside float range are written
                // as infinity.
                w.Write((float)X);
                w.Write((float)Y);
            }
            else
            {
                w.Write(X);
                w.Write(Y);
            }

            return ret;
        }

        public override string ToString()
        {
            // Ends with CRLF, so in RTPointRecord.ToString the Data text starts a new line.
            string sValue = string.Format(CultureInfo.InvariantCulture, "Point X: {0} Y: {1}\r\n", X, Y);

            return sValue;
        }

    }
}
