/*
 * Provides rectangle helpers and a string table file laid out in 16-byte blocks after a 32-byte
 * header that holds the next free block number. Create writes that header. Open attaches the
 * stream, and Put appends a length-prefixed, padded string at the next free block, advances the
 * header and returns the block number. GetString reads a string back by that number through a
 * 512-byte read cache, which Updat flushes and refreshes. Close releases both stream references.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    //static class for all help functions
    internal static class RTHelpFunc
    {
        /// <summary>
        /// Puts each axis in min-to-max order by swapping, and returns true if either axis was
        /// swapped; for MinX 5 and MaxX 2 the values become 2 and 5, and the result is true.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static bool NormalizeRect ( ref double MinX, ref double MinY, ref double MaxX, ref double MaxY )
        {
            bool _ReturnValue = false;

            if (MinX > MaxX)
            {
                Swap( ref MinX, ref MaxX ); _ReturnValue = true;
            }

            if (MinY > MaxY)
            {
                Swap( ref MinY, ref MaxY ); _ReturnValue = true;
            }
            return _ReturnValue;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static void Swap ( ref double val1, ref double val2 )
        {
            double temp = val1;
            val1 = val2;
            val2 = temp;

        }

        /// <summary>
        /// Extension method that passes the bottom-left and top-right corners to GeoBound as X, Y,
        /// X, Y in that order.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static GeoBound ToGeoBound ( this RTRectangle rectangle )
            => new GeoBound( rectangle.Bottomleft.X, rectangle.Bottomleft.Y, rectangle.Topright.X, rectangle.Topright.Y );
    }//helper func class

    //file for str file or key values file
    internal class RTIdsEngine
    {
        //private record sizes in the ids (string table) file
        int i32_IdsRecordSize;
        /// <summary>
        /// Bytes reserved for the header before the first record, so block n begins at 16 * n + 32.
        /// </summary>
        int i32_IdsBlockSize;

        //variables for accessing the ids (string table) file
        Stream aIdsStream;


        /// <summary>
        /// Set only when Open is given ReadWrite, and then it is the same object as aIdsStream; Put
        /// writes through it.
        /// </summary>
        Stream aIdsStreamWrite;

        IdsRecord aIdsRecord;
        IdsHeader aIdsHeader;
        /// <summary>
        /// Read cache for GetString: _Buffer holds file bytes from offset _BufferStart. _BufferEnd
        /// is _BufferStart + 512 even when the buffer was grown for a long string. Both offsets
        /// start at 0, so the first GetString always loads from the file.
        /// </summary>
        byte[] _Buffer;
        int _BufferStart;
        int _BufferEnd;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public RTIdsEngine ()
        {
            //initialize variables
            i32_IdsRecordSize = 16;
            i32_IdsBlockSize = 32;
            aIdsRecord = new IdsRecord();
            aIdsHeader = new IdsHeader();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Open ( String filename, FileAccess access )
        {
            FileAccess _eFileAccess = FileAccess.Read;
            if (access == FileAccess.ReadWrite)
            {
                _eFileAccess = FileAccess.ReadWrite;
            }
            bool _ReturnValue = false;
            if (File.Exists( filename ))
            {
                aIdsStream = new FileStream( filename
                    , FileMode.Open
                    , _eFileAccess
                    , FileShare.ReadWrite );
                _ReturnValue = true;
            }

            // With ReadWrite the write handle aliases the read stream, so Put's writes and
            // GetString's reads share one file position.
            if (access == FileAccess.ReadWrite)
            {
                aIdsStreamWrite = aIdsStream;
            }
            return _ReturnValue;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Close ()
        {
            if (aIdsStream != null)
            {
                DisposalHelper.SafeDispose( ref aIdsStream );
                aIdsStream = null;
            }

            if (aIdsStreamWrite != null)
            {
                DisposalHelper.SafeDispose( ref aIdsStreamWrite );
                aIdsStreamWrite = null;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Updat ()
        {
            if (aIdsStreamWrite != null)
            {
                aIdsStreamWrite.Flush();
            }

            // Every load in GetString sets _BufferEnd to at least 512, so once anything is cached
            // this rereads the first 512 cached bytes and picks up records written since.
            if (( _BufferEnd >= 512 ))
            {
                aIdsStream.Seek( _BufferStart, SeekOrigin.Begin );
                aIdsStream.Read( _Buffer, 0, 512 );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public string GetString (
            int index )
        {
            // The index is a block number as returned by Put, not a count of strings; block 3
            // starts at 16 * 3 + 32 = 80.
            int _Address = i32_IdsRecordSize * ( index ) + i32_IdsBlockSize;

            // Reloads 512 bytes from the record start when the record's 4-byte little-endian
            // length prefix is not inside the cached range.
            if ((_Address + 4 >= _BufferEnd) || ( _Address < _BufferStart ))
            {
                _BufferStart = _Address;
                _BufferEnd = _BufferStart + 512;

                _Buffer = new byte[512];
                aIdsStream.Seek( _BufferStart, SeekOrigin.Begin );
                aIdsStream.Read( _Buffer, 0, 512 );
            }

            int i32_Offset = _Address - _BufferStart;
            int len = _Buffer[i32_Offset] + _Buffer[i32_Offset + 1] * 256 + _Buffer[i32_Offset + 2] * 256 * 256 + _Buffer[i32_Offset + 3] * 256 * 256 * 256;

            // If the text runs past the cached range, reloads from the record start into a buffer
            // big enough for the prefix and the text, and never smaller than 512 bytes.
            if (_Address + 4 + len >= _BufferEnd)
            {
                _BufferStart = _Address;
                _BufferEnd = _BufferStart + 512;

                _Buffer = new byte[Math.Max( 512, 4 + len )];
                aIdsStream.Seek( _BufferStart, SeekOrigin.Begin );
                aIdsStream.Read( _Buffer, 0, _Buffer.Length );
            }

            i32_Offset = _Address + 4 - _BufferStart;
            return PlatformSharedHelper.DefaultEncoding.GetString( _Buffer, i32_Offset, len );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public int Put ( String Id )
        {
            // Reads the header first, so the next free block comes from the file rather than from
            // memory.
            aIdsStream.Seek( 0, SeekOrigin.Begin );
            aIdsHeader.GetHeader( aIdsStream );

            int _StreamPosition = aIdsHeader.NextValidBlock;
            aIdsRecord.Id = Id;
            aIdsRecord.Length = PlatformSharedHelper.DefaultEncoding.GetByteCount( Id );
            int i32_FinalValid = i32_IdsRecordSize * _StreamPosition + i32_IdsBlockSize; ;
            long l64_canWrite = aIdsStreamWrite.Seek( i32_FinalValid, SeekOrigin.Begin );
            aIdsRecord.Put( aIdsStreamWrite );
            // Advances by the blocks the record fills, ceil((Length + 4) / 16): Length 12 takes 16
            // bytes, which is one block; Length 13 takes 17 bytes padded to 32, which is two
            // blocks.
            aIdsHeader.NextValidBlock += ( aIdsRecord.Length + 3 ) / i32_IdsRecordSize + 1;

            aIdsStreamWrite.Seek( 0, SeekOrigin.Begin );

            aIdsHeader.Put( aIdsStreamWrite );

            // Returns the block where the record starts, which GetString takes as its index.
            return _StreamPosition;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void Create ( string filename )
        {
            // FileMode.Create truncates an existing file, leaving only a 32-byte header with next
            // block 0.
            using (FileStream _IdsStream = new FileStream( filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite ))
            {
                IdsHeader aHeader = new IdsHeader();
                aHeader.NextValidBlock = 0;
                aHeader.Put( _IdsStream );

                //Close before returning to flush the buffer and close the stream.
                _IdsStream.Close();

            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        static byte[] GetBytes ( int value, byte endianness )
        {
            // Callers pass 1, so the bytes stay in machine order; GetInt and GetString read them
            // back as little-endian.
            var retVal = BitConverter.GetBytes( value );

            // BitConverter uses machine byte order, so reverse if we don't need it
            if (endianness == 0)
                Array.Reverse( retVal );

            return retVal;
        }

        public class IdsHeader
        {
            [DebuggerBrowsable( DebuggerBrowsableState.Never )]
            int nextValidBlock;

            public int NextValidBlock
            {
                [MethodImpl( MethodImplOptions.NoInlining )]
                get => nextValidBlock;
                [MethodImpl( MethodImplOptions.NoInlining )]
                set => nextValidBlock = value;
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            public void GetHeader ( Stream pStream )
            {
                byte[] _BufferedIndexRecord = new byte[4];
                pStream.Read( _BufferedIndexRecord, 0, 4 );
                NextValidBlock = GetInt( _BufferedIndexRecord, 0 );
                // Skips the 28 padding bytes so the stream ends at offset 32, the start of block
                // 0.
                pStream.Seek( 28, SeekOrigin.Current );
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            public void Put ( Stream pStream )
            {
                byte[] _BufferedIndexRecord = GetBytes( NextValidBlock, 1 );
                pStream.Write( _BufferedIndexRecord, 0, 4 );
                // Pads the header to 32 bytes so that block 0 begins right after it.
                pStream.Write( new byte[28], 0, 32 - 4 );
            }

            [MethodImpl( MethodImplOptions.NoInlining )]
            static int GetInt ( byte[] array, int offset ) //used by new idsfile
            {
                int i32_ReturnValue = array[offset]
                    + array[offset + 1] * 256
                    + array[offset + 2] * 256 * 256
                    + array[offset + 3] * 256 * 256 * 256;

                return i32_ReturnValue;
            }
        }//end of class IdsHeader

        public class IdsRecord
        {
            [DebuggerBrowsable( DebuggerBrowsableState.Never )]
            int iLength;
            [DebuggerBrowsable( DebuggerBrowsableState.Never )]
            string  sID;

            public int Length { [MethodImpl( MethodImplOptions.NoInlining )] get => iLength; [MethodImpl( MethodImplOptions.NoInlining )] set => iLength = value; }
            public string Id { [MethodImpl( MethodImplOptions.NoInlining )] get => sID; [MethodImpl( MethodImplOptions.NoInlining )] set => sID = value; }

            [MethodImpl( MethodImplOptions.NoInlining )]
            public void Put ( Stream pStream )
            {
                // Length must equal the encoded byte count of Id, as RTIdsEngine.Put sets it,
                // because it is written as the prefix that GetString reads back.
                byte[] _BufferedIndexRecord = GetBytes( Length, 1 );
                pStream.Write( _BufferedIndexRecord, 0, _BufferedIndexRecord.Length );
                pStream.Write( PlatformSharedHelper.DefaultEncoding.GetBytes( Id ), 0, PlatformSharedHelper.DefaultEncoding.GetBytes( Id ).Length );
                // Pads prefix and text to a multiple of 16: 13 bytes of text give 17, so 15 zero
                // bytes follow and the record fills 32.
                int _PartialBytes = ( Length + 4 ) % 16; //16 bytes of fixed size
                if (_PartialBytes != 0)
                {
                    pStream.Write( new byte[16 - _PartialBytes], 0, 16 - _PartialBytes );
                }
            }
        }
    }//Stridfile class
}
