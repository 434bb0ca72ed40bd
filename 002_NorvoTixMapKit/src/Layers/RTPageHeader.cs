/*
 * Holds the common page header that RTPage code reads through a BinaryReader and writes through a
 * BinaryWriter. It takes 16 bytes in this order: pageId (4), space (2), end (2), recCount (2),
 * vacant (2), fill (4). Read and Write must keep the same order.
 */
namespace NorvoTix.MapKit.Layers
{
    using System.Globalization;
    using System.IO;

	/// <summary>
	/// Header parts shared with all pages
	/// </summary>
	internal struct RTPageHeader
	{
		public uint pageId;
		public uint fill;
		public ushort space;
		public ushort end;
		public ushort recCount;
		public ushort vacant;

		public void Clear()
		{
			pageId = 0;
			space = 0;
			end = 0;
			recCount = 0;
			vacant = 0;
			// Clear sets fill to a fixed non-zero pattern, while every other field is set to zero.
			fill = 0xF0F0F0F;
		}

		public bool Read(BinaryReader reader)
		{
			Clear();
			bool bRet = true;

			this.pageId = reader.ReadUInt32();
			this.space = reader.ReadUInt16();
			this.end = reader.ReadUInt16();
			this.recCount = reader.ReadUInt16();
			this.vacant = reader.ReadUInt16();
			this.fill = reader.ReadUInt32();

			return bRet;
		}

		public bool Write(BinaryWriter writer)
		{
			bool bRet = true;

			writer.Write(this.pageId);
			writer.Write(this.space);
			writer.Write(this.end);
			writer.Write(this.recCount);
			writer.Write(this.vacant);
			writer.Write(this.fill);

			return bRet;
		}

        public override string ToString()
        {
            // Shows recCount minus one, computed as an int, so a recCount of 0 prints -1 and 5
            // prints 4.
            string sRet = string.Format(CultureInfo.InvariantCulture,
                "pId: {0} space: {1} end {2} RecordCount: {3} vacant: {4} fill1: {5}",
                this.pageId, this.space, this.end, (this.recCount - 1), this.vacant, this.fill);

            return sRet;
        }
    }
}
