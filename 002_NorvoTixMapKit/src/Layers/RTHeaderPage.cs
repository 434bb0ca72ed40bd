/*
 * Holds the index file's metadata record and moves it between the inherited page buffer and an
 * RTFileHeader struct. RTFile builds it with page id 0 when creating a file, and with the
 * single-argument constructor when opening one. GetHeader parses the struct from the start of the
 * buffer. PutHeader writes the struct there, sets isDirty_a4 and then calls Flush.
 */
using System.IO;
using NorvoTix.MapKit.Shared;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTHeaderPage : RTPage
    {
        private RTFileHeader _FileHeader; //the metadata in this file

        /// <summary>
        /// Used by RTFile.Open, which calls GetHeader right after construction to fill FileHeader.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public RTHeaderPage ( RTFile file )
          : base( file )
        {
        }
		
        //special constructor for creation
        [MethodImpl( MethodImplOptions.NoInlining )]
        public RTHeaderPage (
            RTFile file,
            uint pageId,
            RtreeIndexDataType indexDataType )
          : base( file, pageId, indexDataType )
        {
        }
		
        /// <summary>
        /// Returns a copy of the struct, so changing one field means reading FileHeader, editing
        /// the copy and assigning it back.
        /// </summary>
        public RTFileHeader FileHeader
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return _FileHeader;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                _FileHeader = value;
            }
        }

        //gets the file header
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool GetHeader ()
        {
            pMemoryStream.Seek( 0, SeekOrigin.Begin );

            if (pBinaryReader != null)
            {
                DisposalHelper.SafeDispose( ref pBinaryReader );
            }
            // The previous reader is disposed and a fresh one is wrapped around the rewound
            // buffer, so parsing always starts at offset 0.
            pBinaryReader = new BinaryReader( pMemoryStream );
            bool _ReturnValue = _FileHeader.GetHeader( pBinaryReader );

            return _ReturnValue;
        }

        //puts the file header
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool PutHeader ()
        {
            pMemoryStream.Seek( 0, SeekOrigin.Begin );

            bool _ReturnValue = _FileHeader.PutHeader( pBinaryWriter );
            isDirty_a4 = true;
            Flush();

            return _ReturnValue;
        }

        //returns the file header as a debug string
        [MethodImpl( MethodImplOptions.NoInlining )]
        public override string GetDebugString ()
        {
            return _FileHeader.ToString();
        }
    } //end of class RTHeaderPage
} //end of namespace NorvoTix.MapKit.Layers
