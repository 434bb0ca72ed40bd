using System.Globalization;
using System.IO;
using System.Linq;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Header part for RecordSetHeader used in RootPages
	/// </summary>
	internal struct RTRecordSetHeader
	{
		public uint pageId;

		public ushort level;
		public ushort fill2;

		/// <summary>
		/// Read from BinaryReader
		/// </summary>
		/// <returns></returns>
		public bool Read(BinaryReader reader)
		{
			// Reads 8 bytes in the order root page id, level, fill; Write uses the same order.
			bool bRet = true;

			this.pageId = reader.ReadUInt32();
			this.level = reader.ReadUInt16();
			this.fill2 = reader.ReadUInt16();
			return bRet;
		}

		/// <summary>
		/// Write to BinaryWriter
		/// </summary>
		/// <returns></returns>
		public bool Write(BinaryWriter writer)
		{
			bool bRet = true;

			writer.Write(this.pageId);
			writer.Write(this.level);
			writer.Write(this.fill2);

			return bRet;
		}


        /// <summary>
        /// Returns the written values using the ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string sRet = string.Format(CultureInfo.InvariantCulture,
                "root: {0} level: {1}", this.pageId, this.level);

            return sRet;
        }
    }
}
