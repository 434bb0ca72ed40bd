using System.Globalization;
using System.IO;
using System.Linq;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// A record unit that has a header containing actual R-Tree node information 
	/// or application specified data for IDataRecord.
	/// </summary>
	internal struct RTRecordHeader
	{
		public uint CTRLDATA;
		public ushort _keyBufSize;
		public ushort _dataBufSize;

		/// <summary>
		/// Size of the RecordHeader 
		/// </summary>
		public static int Size()
		{
			return 8; // size=4+2+2
		}

		/// <summary>
		/// Reads from the BinaryReader
		/// </summary>
		/// <returns></returns>
		public bool Read(BinaryReader reader)
		{
			bool bRet = true;

			// The fields go to disk in the order key size, data size, then CTRLDATA, unlike the
			// order they are declared in.
			this._keyBufSize = reader.ReadUInt16();
			this._dataBufSize = reader.ReadUInt16();
			this.CTRLDATA = reader.ReadUInt32();

			return bRet;
		}

		/// <summary>
		/// Writes to the BinaryWriter.
		/// </summary>
		/// <returns></returns>
		public bool Write(BinaryWriter writer)
		{
			bool bRet = true;

			writer.Write(this._keyBufSize);
			writer.Write(this._dataBufSize);
			writer.Write(this.CTRLDATA);

			return bRet;
		}

        /// <summary>
        /// Returns the written values using the ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string sRet = string.Format(CultureInfo.InvariantCulture, 
                "klen: {0} elen: {1} child: {2}", 
                this._keyBufSize, this._dataBufSize, this.CTRLDATA);

            return sRet;
        }
    }
}
