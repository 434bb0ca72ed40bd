/*
 * A value type holding the index file header and its binary layout, in this order: 15 description
 * bytes, extension id, free page id, extension name, page size and a float-flag byte, read and
 * written in the same order. Read needs the extension id before it knows how long the name is.
 * Because it is a struct, it is copied whenever it is passed or fetched through
 * RTHeaderPage.FileHeader, so any change must be assigned back.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTFileHeader
    {
        private bool isFloat;
        private uint pageSize;
        private uint freePageId;
        private uint extensionId;
        private string extensionName;
        private string descriptionString;

        public bool IsFloat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isFloat; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { isFloat = value; }
        }
        public uint PageSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return pageSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { pageSize = value; }
        }
        public uint FreePageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return freePageId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { freePageId = value; }
        }
        public uint ExtensionId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return extensionId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { extensionId = value; }
        }
        public string ExtensionName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return extensionName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { extensionName = value; }
        }
        public string DescriptionString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return descriptionString; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { descriptionString = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Read(BinaryReader r)
        {
            // Every field is reset first so no value from an earlier header survives; the method
            // itself always returns true.
            PageSize = 0;
            FreePageId = 0;
            ExtensionId = 0;
            ExtensionName = "";
            DescriptionString = "";
            byte[] bytes = r.ReadBytes(15);
            for (int i = 0; i < 15; i++)
            {
                // Each byte becomes one char, so the 15 bytes give a 15-character string that
                // includes the trailing NUL written by RTFile.
                DescriptionString = DescriptionString + ((char)bytes[i]).ToString();
            }
            ExtensionId = r.ReadUInt32();
            FreePageId = r.ReadUInt32();
            // The name length is fixed by the id: 13 when it is 0 and 12 otherwise, matching the
            // two names RTFile writes.
            int len = (ExtensionId == 0) ? 13 : 12;
            ExtensionName = new string(r.ReadChars(len));
            PageSize = r.ReadUInt32();
            IsFloat = r.ReadByte() != 0;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Write(BinaryWriter w)
        {
            char[] chars = DescriptionString.ToCharArray();
            // Exactly 15 chars are written, so DescriptionString must be at least that long.
            w.Write(chars, 0, 15);
            w.Write(ExtensionId);
            w.Write(FreePageId);
            chars = ExtensionName.ToCharArray();
            // Chars go one by one through the writer's encoding; at one byte per char, a header
            // with a 13-character name comes to 15+4+4+13+4+1 = 41 bytes.
            for (int i = 0; i < ExtensionName.Length; i++)
            {
                w.Write(chars[i]);
            }
            w.Write(PageSize);
            byte b = (byte)(IsFloat ? 1 : 0);
            w.Write(b);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("magicStr: {0} extId: {1} freeList: {2} extName: {3} pageSize: {4}", DescriptionString, ExtensionId, FreePageId, ExtensionName, PageSize);
        }
    }
}
