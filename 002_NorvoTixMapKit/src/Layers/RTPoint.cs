using System.Globalization;
using System.IO;
using System.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A pair of double value that represents the point in the coordinate system.
    /// He typically uses the double value but you can choose between single value and double values of the data stored in R-Tree.
    /// (This does not affect the memory usage.)
    /// </summary>
    internal struct RTPoint
    {
        #region Public Fields

        public double X;
        public double Y;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public RTPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public bool Equals(RTPoint pt)
        {
            bool blResult = false;

            if (this.X == pt.X
                && this.Y == pt.Y)
            {
                blResult = true;
            }

            return blResult;
        }

        #endregion

        /// <summary>
        /// Returns the size of a point
        /// </summary>
        /// <param name="floatPoint"></param>
        /// <returns></returns>
        public static int sizeOfPoint(bool floatPoint)
        {
            int point_size;

            if (floatPoint)
            {
                // Single precision stores each coordinate in 4 bytes, so values are rounded on
                // write.
                point_size = 8;	// 4*2	
            }
            else
            {
                point_size = 16;			// 8*2
            }

            return point_size;
        }

        /// <summary>
        /// Read RTPoint from buffer
        /// </summary>
        public bool ReadFromBuffer(BinaryReader reader, bool floatPoint)
        {
            bool bResult = true;

            if (floatPoint)
            {
                this.X = reader.ReadSingle();
                this.Y = reader.ReadSingle();
            }
            else
            {
                this.X = reader.ReadDouble();
                this.Y = reader.ReadDouble();
            }

            return bResult;
        }

        /// <summary>
        /// Write RTPoint to buffer
        /// </summary>
        public bool WriteToBuffer(BinaryWriter writer, bool floatPoint)
        {
            bool bResult = true;

            if (floatPoint)
            {
                // Converting a double to float loses precision and can turn large values into
                // infinity; reading back gives the rounded value.
                writer.Write((float)this.X);
                writer.Write((float)this.Y);
            }
            else
            {
                writer.Write(this.X);
                writer.Write(this.Y);
            }

            return bResult;
        }

        /// <summary>
        /// Returns the written values using the ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The text ends with a line break, so a message that embeds it breaks the line there.
            string sRet = string.Format(CultureInfo.InvariantCulture, "Point X: {0} Y: {1}\r\n", this.X, this.Y);
            return sRet;
        }
    }
}
