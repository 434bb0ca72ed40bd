using System.IO;

namespace NorvoTix.MapKit.Layers
{
    internal abstract partial class RTPage
    {
        // Page buffer
        protected MemoryStream _msPageData;
        protected byte[] _pageData;
        protected Stream _sfile;
        protected RTFile _rtFile;
        protected uint _pageNo;
        protected RtreeIndexDataType _dataType;
        // IO operator
        protected BinaryReader _reader;
        protected BinaryWriter _writer;
        protected bool _isDirty = false;

        public int _pageSize = 0;

        private bool _isFloat;

        // record orientation 
        internal readonly int _offsetMinX = 16;

        // float orientation
        internal readonly int _offsetMinX_F = 8;

        // record data orientation
        internal readonly int _offsetData = 4;

        // root page orientation
        //  RECORD_HEADER
        //	FILE_ID - 4 bytes
        //	SPACE - 2 bytes
        //	END - 2 bytes
        //	REC_CNT - 2 bytes
        //	VACANT - 2 bytes
        //	FILL1 - 4 bytes
        //	RECORD_SET_HEADER
        //	ROOT_ID - 4 bytes
        //	LEVEL - 2 bytes
        //	FILL2 - 2 bytes

        /// <summary>
        /// Flush the buffer content to the page
        /// </summary>
        public virtual bool Flush()
        {
            // Returns true only when the buffer was actually written to the stream.
            bool bRet = false;
            if (null == _sfile)
            {
                // the page was obsoleted, no need to flush it.
                return bRet;
            }

            if (!_isDirty)
            {
                // the page was not updated, no need to flush it.
                return bRet;
            }

            // Pages sit back to back, so page 3 with a page size of 1024 starts at byte 3072; the
            // whole page is rewritten, not only the changed bytes.
            _sfile.Seek((_pageNo * _pageSize), 0);
            _sfile.Write(_pageData, 0, (_pageSize));
            // The stream is flushed on every page write so the data reaches the underlying stream
            // right away.
            _sfile.Flush();
            bRet = true;
            return bRet;
        }

        internal void Destroy()
        {
            // The base stream is disposed here as well, so the same stream handed to other pages
            // of this file cannot be used after this call.
            _sfile?.Dispose();
            _msPageData?.Dispose();
            _reader?.Dispose();
            _writer?.Dispose();
        }
    }
}
