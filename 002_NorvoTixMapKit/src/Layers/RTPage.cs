using System;
using System.IO;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Page Object. derived class for RootPage
	/// </summary>
    internal abstract partial class RTPage
    {
        /// <summary>
        /// Returns page type name for debugging
        /// </summary>
		public abstract string GetTypeName();

        /// <summary>
        /// Constructor
        /// Called from the RTFile class to make a new RTRoot
        /// </summary>
        /// <param name="r">reference to the RTFile object in which this page has been created.</param>
        /// <param name="indexDataType">key type enum of RtreeIndexDataType.</param>
        public RTPage(RTFile r, RtreeIndexDataType indexDataType)
        {
            // This constructor neither sets a page number nor calls CreateBuffer, so _pageData and
            // the reader and writer stay null until CreateBuffer is called.
            _rtFile = r;
            _sfile = r.GetRtreeBaseStream();
            _dataType = indexDataType;
            _isFloat = r.IsFloat;
        }

        /// <summary>
        /// Constructor
        /// Called from the RTFile class to make a new RTPage instance
        /// for a new page.
        /// </summary>
        /// <param name="r">reference to the RTFile object in which this page has been created.</param>
        /// <param name="pageNo">page number of the page allocated.</param>
        /// <param name="indexDataType">key type enum of RtreeIndexDataType.</param>
        public RTPage(RTFile r, uint pageNo, RtreeIndexDataType indexDataType)
        {
            _rtFile = r;
            _dataType = indexDataType;
            _sfile = r.GetRtreeBaseStream();
            _pageNo = pageNo;
            _isFloat = r.IsFloat;
            // The buffer is filled from the stream at pageNo, so the page must already lie within
            // or at the end of the stream.
            CreateBuffer();
        }

        /// <summary>
        /// Constructor
        /// Called by RTFile.GetPage(unit pageNo) to make an instance
        /// of the RTPage object with reading the page data.
        /// </summary>
        /// <param name="r">reference to the RTFile object.</param>
        /// <param name="pageNo">page number of the required page</param>
        public RTPage(RTFile r, uint pageNo)
        {
            _rtFile = r;
            _sfile = r.GetRtreeBaseStream();
            _pageNo = pageNo;
            _isFloat = r.IsFloat;
            // This constructor leaves _dataType at its default value.
            CreateBuffer();
        }

        /// <summary>
        /// No page number or buffer is set here; PageNo must be assigned and CreateBuffer called
        /// before any read or write.
        /// </summary>
        public RTPage(RTFile r)
        {
            _rtFile = r;
            _sfile = r.GetRtreeBaseStream();
            _isFloat = r.IsFloat;
        }

        /// <summary>
        /// Returns the page number
        /// </summary>
        public uint PageNo
        {
            get
            {
                return _pageNo;
            }
            set
            {
                _pageNo = value;
            }
        }

        /// <summary>
        /// returns if the page is stored in single format
        /// </summary>
        public bool IsFloat
        {
            get
            {
                return _isFloat;
            }
        }

        //--------------------------------------------------
        // Protected methods/function

        /// <summary>
        /// Creates a new buffer for reading the page content
        /// </summary>
        internal void CreateBuffer()
        {
            // The page size is taken from the file each time, so every page of one file uses the
            // same size.
            _pageSize = _rtFile.PageSize;

            _pageData = new byte[_pageSize];

            if (null != _msPageData)
            {
                _msPageData.Dispose();
                _msPageData = null;
            }

            // The memory stream wraps _pageData rather than copying it, so writes through _writer
            // land in the array that Flush writes out.
            _msPageData = new MemoryStream(_pageData, true);

            // The stream position must be computed with the current _pageNo, so PageNo has to be
            // set before this call.
            _sfile.Seek((_pageNo * _pageSize), 0);
            // The return value of Read is not checked; past the end of the stream the rest of the
            // buffer stays zero.
            _sfile.Read(_pageData, 0, _pageSize);

            if (null != _reader)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (null != _writer)
            {
                _writer.Dispose();
                _writer = null;
            }

            // The reader and writer share one stream position, so callers must seek before
            // switching between reading and writing.
            _reader = new BinaryReader(_msPageData);
            _writer = new BinaryWriter(_msPageData);
        }

        /// <summary>
        /// Flush writes the page only after this has been called.
        /// </summary>
        public void MarkDirty()
        {
            _isDirty = true;
        }

        public Stream GetStream()
        {
            return _sfile;
        }

        public RtreeIndexDataType GetRtreeIndexDataType()
        {
            return _dataType;
        }

        public RTFile GetRTFile()
        {
            return _rtFile;
        }
    }
}
