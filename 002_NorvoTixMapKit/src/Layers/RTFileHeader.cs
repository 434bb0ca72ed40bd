/*
 * Describes the fixed metadata record at the start of an R-tree index file, and its byte layout.
 * GetHeader and PutHeader handle the same fields in the same order: a 15-character description,
 * the extension id, the free-page id, the extension name, the page size and a one-byte float flag.
 * The extension name has no length prefix, so on read its length is chosen from the extension id.
 * Any change to the names or ids must keep both methods in step. RTHeaderPage drives both methods
 * over its page buffer.
 */
using System.IO;
using NorvoTix.MapKit.Shared;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// As a struct it is copied whenever it is assigned or returned from a property, so RTFile
    /// fills a whole instance and hands it to the header page in one assignment.
    /// </summary>
    internal struct RTFileHeader
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private bool isFloat;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private uint pageSize; //size of a page in bytes
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private uint freePageId; //id of the first page in the free list
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private uint extensionId;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string extensionName;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private string descriptionString; //the string "Gist data file"


        public bool IsFloat
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => isFloat;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => isFloat = value;
        }

        public uint PageSize
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => pageSize;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => pageSize = value;
        }

        public uint FreePageId
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => freePageId;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => freePageId = value;
        }

        public uint ExtensionId
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => extensionId;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => extensionId = value;
        }

        public string ExtensionName
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => extensionName;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => extensionName = value;
        }

        public string DescriptionString
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get => descriptionString;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set => descriptionString = value;
        }

        //gets the header from the stream
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool GetHeader (
            BinaryReader aBinaryReader )
        {
            // Clears the fields before reading; each one, IsFloat included, is then overwritten
            // below in the order PutHeader writes them.
            this.PageSize = 0;
            this.FreePageId = 0;
            this.ExtensionId = 0;
            this.ExtensionName = "";
            this.DescriptionString = "";

            // Reads 15 raw bytes and widens each to a char, so the description keeps its trailing
            // '\0' and RTFile.Open can compare it with "Gist data file" plus '\0'; the loop
            // expects all 15 bytes to be present.
            byte[] _temp1 = aBinaryReader.ReadBytes( 15 );

            for (int i = 0; i < 15; i++)
                this.DescriptionString += (char) _temp1[i];

            this.ExtensionId = aBinaryReader.ReadUInt32();
            this.FreePageId = aBinaryReader.ReadUInt32();

            // The name is stored without a length, so its size comes from the extension id: 0
            // reads 13 chars and any other id reads 12. These match "rt_point_ext" and
            // "rt_rect_ext", each with the trailing '\0' RTFile adds. 0 is also the id that
            // RTFile.GetIndexDataType treats as Point.
            int _length = ( this.ExtensionId == 0 ) ? 13 : 12;
            this.ExtensionName = new string( aBinaryReader.ReadChars( _length ) );
            this.PageSize = aBinaryReader.ReadUInt32();

            this.IsFloat = ( aBinaryReader.ReadByte() != 0 );
            return true;
        }

        //writes the header to the stream
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool PutHeader (
            BinaryWriter aBinaryWriter )
        {
            char[] _chars = this.DescriptionString.ToCharArray();
            // Always writes exactly 15 chars, so DescriptionString must hold at least 15; the
            // Write call throws when it is shorter.
            aBinaryWriter.Write( _chars, 0, 15 ); //"Gist data file\0"

            aBinaryWriter.Write( this.ExtensionId );

            aBinaryWriter.Write( this.FreePageId );
            _chars = this.ExtensionName.ToCharArray();
            // Writes the name char by char with no length prefix; GetHeader relies on the
            // extension id to know how many chars to read back.
            for (int i = 0; i < this.ExtensionName.Length; i++)
            {
                aBinaryWriter.Write( _chars[i] );
            }

            aBinaryWriter.Write( this.PageSize );

            // The flag takes one byte, 1 or 0; GetHeader treats any nonzero byte as true.
            byte _byte = (byte) ( this.IsFloat ? 1 : 0 );
            aBinaryWriter.Write( _byte );

            return true;
        }

        /// <summary>
        /// Lists every field except IsFloat; RTHeaderPage.GetDebugString returns this text.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public override string ToString () => string.Format( "magicStr: {0} extId: {1} freeList: {2} extName: {3} pageSize: {4}",
                                                   this.DescriptionString, this.ExtensionId, this.FreePageId, this.ExtensionName, this.PageSize
        );
    }
}
