using System;
using System.IO;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Wraps one paged index file. Page 0 holds the header, and page 1 is the root created with the
    /// file. The page size is read back from the header on open.
    /// </summary>
    internal class RTFile
    {
        /// <summary>
        /// Stays 0 until Create or Open sets it. Both fall back to 8192 bytes when no size is
        /// given.
        /// </summary>
        int _PageSize;

        private RTHeaderPage _Header;
        private Stream _DataStream; //the data stream for the file

        private bool _IsOpen; //whether the file is open
        private bool _IsReadOnly; //whether the file is read-only

        /// <summary>
        /// Only set from the header on Open. Create passes the flag into the header but leaves this
        /// field untouched.
        /// </summary>
        private bool _IsFloat;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public RTFile ()
        {
        }

        public int PageSize
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return _PageSize;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                _PageSize = value;
            }
        }

        public bool IsFloat
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return _IsFloat;
            }
        }

        //creates a data file
        //you can specify the max number of cached pages and the fixed page byte size
        //does not create the extension file
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Create (
            string indexFilename, //the name of the data file
            RtreeIndexDataType eIndexDataType,
            bool is_float )
        {
            // The null check below only runs if this validation lets a null path through.
            ValidationHelper.ValidateFilePath( indexFilename, "indexFilename" );

            bool _ReturnValue = true;

            if (indexFilename == null)
            {
                throw new ArgumentNullException( "fileName", "File name cannot be null" );
            }

            // File.Create truncates an existing file of the same name, so any earlier index at
            // this path is lost.
            _DataStream = File.Create( indexFilename ); //create the data file

            // The header must be built before PutHeader and before any page is written, because
            // pages get the page size from this file.
            CreateFileStructureAsPerIndexingType( eIndexDataType
                , is_float );
            // Marked open before writing so that PutHeader and the page writes are not refused by
            // their open checks.
            _IsOpen = true; //mark as open

            PutHeader();
            //create an empty leaf node as the root
            RTLeafPage aRootPage = new RTLeafPage( this, 1, eIndexDataType );
            aRootPage.PutRTreeLeafPageHeader();
            aRootPage.Flush();

            if (_ReturnValue)
            {
                // Reopening reads the header back from disk, so PageSize and IsFloat come from
                // what was actually written. The file ends up open read/write.
                Close();
                Open( indexFilename
                    , false );
            }
            return _ReturnValue; //return success status
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void CreateFileStructureAsPerIndexingType (
            RtreeIndexDataType eIndexDataType,
            bool is_float )
        {
            // A page size set through PageSize before Create is kept. Otherwise 8192 bytes is
            // used.
            if (_PageSize == 0)
            {
                _PageSize = 8192;
            }
            _Header = new RTHeaderPage( this, 0, eIndexDataType );
            //set up the file header
            RTFileHeader aFileHeader = new RTFileHeader();
            // The trailing NUL makes the string 15 characters, the fixed width that RTFileHeader
            // reads and writes. Open compares against the same 15 characters.
            aFileHeader.DescriptionString = "Gist data file" + '\0';
            aFileHeader.ExtensionId = (uint) eIndexDataType;
            // 0 means the free list is empty.
            aFileHeader.FreePageId = 0; //empty free list
            aFileHeader.PageSize = (uint) _PageSize;
            aFileHeader.IsFloat = is_float;
            if (eIndexDataType == RtreeIndexDataType.Point)
            {
                // 13 characters with the NUL. RTFileHeader.GetHeader reads 13 characters when
                // ExtensionId is 0 and 12 otherwise, so each name must keep its exact length.
                aFileHeader.ExtensionName = "rt_point_ext" + '\0';
            }
            if (eIndexDataType == RtreeIndexDataType.Rectangle)
            {
                aFileHeader.ExtensionName = "rt_rect_ext" + '\0';
            }
            _Header.FileHeader = aFileHeader;
        }

        //opens the data file for read/write
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Open (
            string fileName, //the name of the data file
            bool readOnly //whether to open the file read-only or R/W
            )
        {
            bool _ReturnValue = false;

            if (fileName == null)
            {
                throw new ArgumentNullException( "fileName", "File name cannot be null" );
            }

            // An already open file is left as it is, even if fileName or readOnly differ from the
            // call that opened it.
            if (_IsOpen)
            {
                return true;
            }
            FileAccess _eAccess = FileAccess.ReadWrite;

            if (readOnly)
            {
                _eAccess = FileAccess.Read;
            }
            // Returns null when the file does not exist. In that case this method returns false
            // and nothing is marked open.
            _DataStream = TryOpenStream( fileName
                , FileMode.Open
                , _eAccess );

            //open the file
            if (_DataStream != null) //did the file open successfully?
            {
                _IsOpen = true; //mark file as open

                //and read the header
                _Header = new RTHeaderPage( this );
                // Must run after _IsOpen is set, because GetHeader refuses to read while the file
                // is closed.
                _ReturnValue = GetHeader(); //get the header

                // The magic string is checked even when GetHeader returned false. A mismatch
                // throws rather than returning false.
                if (_Header.FileHeader.DescriptionString != "Gist data file" + '\0')
                {
                    throw new FileLoadException( "Index file invalid." );
                }
                if (_ReturnValue)
                {
                    // A stored page size of 0 falls back to the same 8192 default that Create
                    // uses.
                    if (_Header.FileHeader.PageSize != 0)
                    {
                        _PageSize = (int) _Header.FileHeader.PageSize;
                    }
                    else
                    {
                        _PageSize = 8192;
                    }
                }
                _IsFloat = _Header.FileHeader.IsFloat;
                _IsReadOnly = readOnly; //save the read-only state
            }
            return _ReturnValue; //return success status
        }

        //closes the file
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Close ()
        {
            bool _ReturnValue = true;

            // Returns false when there is nothing to close, so a second Close is harmless.
            if (_DataStream == null)
            {
                _ReturnValue = false;
                return _ReturnValue;
            }

            if (!_IsOpen)
            {
                _ReturnValue = false;
                return _ReturnValue;
            }

            // Flush happens before disposing so that pending writes reach the file. Flush does
            // nothing for read-only files.
            Flush();

            if (_DataStream != null)
            {
                DisposalHelper.SafeDispose( ref _DataStream );
            }

            _IsOpen = false;
            return _ReturnValue;
        }

        //flushes any pending cache writes
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Flush ()
        {
            bool _ReturnValue = true;

            // A read-only or closed file reports false instead of flushing.
            if ((!_IsOpen) || (IsReadOnly()))
            {
                _ReturnValue = false;
                return _ReturnValue;
            }
            _DataStream.Flush();

            return _ReturnValue;
        }

        //returns read-only state of the file
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool IsReadOnly ()
        {
            return this._IsReadOnly; //get the read-only state
        }

        //reads the file header metadata
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool GetHeader ()
        {
            bool _ReturnValue = true;

            if (!_IsOpen) //if no file is open
            {
                return false; //can't get the header
            }
            _ReturnValue = _Header.GetHeader(); //read the header

            return _ReturnValue; //return success status;
        }

        //writes a header
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool PutHeader ()
        {
            bool _ReturnValue = true;

            if (!_IsOpen) //if no file is open
            {
                return false; //can't put file header
            }
            if (_IsReadOnly) //if the file is read-only
            {
                return false; //can't put file header
            }
            _ReturnValue = _Header.PutHeader(); //write the header

            return _ReturnValue; //return success status;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public Stream GetDataStream ()
        {
            return _DataStream; //return the data stream
        }

        /// <summary>
        /// Copies the whole file into memory, reading from offset 0. The int cast limits this to
        /// files under 2 GB.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal MemoryStream GetMemoryStream ()
        {
            int i32_NoOfRecordsInFile = (int) _DataStream.Length;
            byte[] _bytes = new byte[i32_NoOfRecordsInFile];

            _DataStream.Seek( 0, SeekOrigin.Begin );
            _DataStream.Read( _bytes, 0, i32_NoOfRecordsInFile );
            MemoryStream _MemoryStream = new MemoryStream( _bytes );

            return _MemoryStream; //return the data stream
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public RtreeIndexDataType GetIndexDataType ()
        {
            RtreeIndexDataType _ReturnValue;

            // An ExtensionId of 0 means a point index, and any other value means a rectangle
            // index. This matches the 13/12 character name rule in RTFileHeader.
            if (_Header.FileHeader.ExtensionId == 0)
            {
                _ReturnValue = RtreeIndexDataType.Point;
            }
            else
            {
                _ReturnValue = RtreeIndexDataType.Rectangle;
            }

            return _ReturnValue;
        }

        //gets a new page
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal RTDataPage GetNewPage ()
        {
            if (!_IsOpen)
            {
                return null;
            }

            RTDataPage pPage;
            // Counts whole pages, not records. For example, a 16384-byte file with 8192-byte pages
            // gives 2.
            int i32_NoOfRecordsInFile = LengthOfFile();

            // Two pages means only the header and the root exist, so the new page is a leaf.
            // Otherwise it is a child page.
            if (i32_NoOfRecordsInFile == 2)
            {
                pPage = new RTLeafPage( this, 1, GetIndexDataType() );
            }
            else
            {
                pPage = new RTChildPage( this, 1, GetIndexDataType() );
            }
            return pPage;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        internal int LengthOfFile ()
        {
            // Integer division drops any trailing partial page. PageSize must be non-zero here.
            int i32_NoOfRecordsInFile = ( (int) _DataStream.Length / PageSize );

            return i32_NoOfRecordsInFile;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public Stream TryOpenStream (
            string path,
            FileMode fileMode,
            FileAccess fileAccess )
        {
            Stream _ReturnStream = null;
            // A missing file gives null rather than an exception. FileShare.ReadWrite lets other
            // handles read and write the same file while it is open.
            if (System.IO.File.Exists( path ))
            {
                _ReturnStream = new FileStream( path
                    , fileMode
                    , fileAccess
                    , FileShare.ReadWrite );
            }
            return _ReturnStream;
        }
    } // end of RTFile class
} // end of namespace NorvoTix.MapKit.Layers
