/*
 * Manages an R-tree index file made of fixed-size pages addressed by number: page 0 holds the file
 * header and page 1 the root node. Create writes the header and an empty root leaf, then closes
 * and reopens the file so page size and float flag are loaded from disk the same way Open loads
 * them. The file must be open before header reads or writes, root access or flushing, and Close
 * flushes and releases the stream. Page objects are built with this instance and take their page
 * size from it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    internal class RTFile
    {
        private RTHeaderPage headerPage;
        private Stream fileStream;
        /// <summary>
        /// Gates header I/O, flushing and root access; Open returns early while it is set.
        /// </summary>
        private bool isOpen;
        private bool isReadOnly;
        private bool isFloat;
        /// <summary>
        /// Zero until set through PageSize or loaded from a header; InitFileHeader and Open fall
        /// back to 8192.
        /// </summary>
        private int pageSize;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTFile()
        {
        }

        public int PageSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return pageSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { pageSize = value; }
        }

        public bool IsFloat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isFloat; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Create(string indexFilename, RtreeIndexDataType extId, bool isFloat)
        {
            ValidationHelper.CheckParamIsNotNull(indexFilename, "indexFilename");
            int value = 1;
            if (indexFilename == null)
            {
                throw new ArgumentNullException("fileName", "File name cannot be null");
            }
            fileStream = File.Create(indexFilename);
            InitFileHeader(extId, isFloat);
            // Set before WriteFileHeader, which refuses to write while the file is closed.
            isOpen = true;
            WriteFileHeader();
            // Page 1 becomes the empty root leaf, so a new file holds exactly two pages and
            // GetRootNodePage returns a leaf page for it.
            RTLeafPage leafPage = new RTLeafPage(this, 1, extId);
            leafPage.InitForEmptyPage();
            leafPage.Flush();
            if (value == 1)
            {
                // Reopening read-write reloads pageSize and isFloat from the header just written;
                // this is the only way the isFloat argument reaches this object's field.
                Close();
                Open(indexFilename, false);
            }
            return value == 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitFileHeader(RtreeIndexDataType extId, bool isFloat)
        {
            // Page size is whatever PageSize was set to before Create, or 8192.
            if (pageSize == 0) pageSize = 8192;
            headerPage = new RTHeaderPage(this, 0, extId);
            RTFileHeader fileHeader = default(RTFileHeader);
            // 14 characters plus a NUL make the 15 that RTFileHeader reads and writes, and Open
            // compares against this exact string.
            fileHeader.DescriptionString = "Gist data file" + '\0';
            fileHeader.ExtensionId = (uint)extId;
            fileHeader.FreePageId = 0;
            fileHeader.PageSize = (uint)pageSize;
            fileHeader.IsFloat = isFloat;
            if (extId == RtreeIndexDataType.Point)
            {
                // The two names differ in length: 13 characters for point and 12 for rectangle,
                // counting the NUL. RTFileHeader.Read reads 13 only when ExtensionId is 0.
                fileHeader.ExtensionName = "rt_point_ext" + '\0';
            }
            if (extId == RtreeIndexDataType.Rectangle)
            {
                fileHeader.ExtensionName = "rt_rect_ext" + '\0';
            }
            headerPage.FileHeader = fileHeader;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Open(string fileName, bool isReadOnly)
        {
            bool retValue = false;
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName", "File name cannot be null");
            }
            // An already open file is left as it is, even if a different name or mode is passed.
            if (isOpen) { return true; }
            FileAccess access = FileAccess.ReadWrite;
            if (isReadOnly) { access = FileAccess.Read; }

            fileStream = OpenStream(fileName, FileMode.Open, access);

            // OpenStream returns null for a missing file, and Open then returns false without
            // throwing.
            if (fileStream != null)
            {
                isOpen = true;
                headerPage = new RTHeaderPage(this);
                retValue = ReadFileHeader();
                if (headerPage.FileHeader.DescriptionString != ("Gist data file" + '\0'))
                {
                    throw new FileLoadException("Index file invalid.");
                }
                if (retValue)
                {
                    // A stored page size of 0 falls back to the 8192 default.
                    if (headerPage.FileHeader.PageSize != 0)
                        pageSize = (int)headerPage.FileHeader.PageSize;
                    else pageSize = 8192;
                }
                isFloat = headerPage.FileHeader.IsFloat;
                this.isReadOnly = isReadOnly;
            }
            return retValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Close()
        {
            bool retValue = true;
            if (fileStream == null)
            {
                retValue = false;
                return retValue;
            }
            if (isOpen == false)
            {
                retValue = false;
                return retValue;
            }
            // Flush returns early for read-only files, so closing one only releases the stream.
            Flush();
            if (fileStream != null)
            {
                fileStream?.Close();
                fileStream?.Dispose();
                fileStream = null;
            }
            isOpen = false;
            return retValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Flush()
        {
            bool value = true;
            if ((isOpen == false) || IsReadOnly())
            {
                value = false;
                return value;
            }
            fileStream.Flush();
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReadFileHeader()
        {
            if (isOpen == false)
                return false;
            return headerPage.Read();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WriteFileHeader()
        {
            if (isOpen == false)
                return false;
            if (isReadOnly)
                return false;
            return headerPage.Write();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetFileStream()
        {
            return fileStream;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MemoryStream GetMemoryStream()
        {
            // Copies the whole file into a new memory stream positioned at 0; the length is cast
            // to int first.
            int fileSize = (int)fileStream.Length;
            byte[] buffer = new byte[fileSize];
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.Read(buffer, 0, fileSize);
            return new MemoryStream(buffer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RtreeIndexDataType GetFileType()
        {
            RtreeIndexDataType retValue;
            // Any extension id other than Point is reported as Rectangle.
            if (headerPage.FileHeader.ExtensionId == (uint)RtreeIndexDataType.Point)
            {
                retValue = RtreeIndexDataType.Point;
            }
            else
            {
                retValue = RtreeIndexDataType.Rectangle;
            }
            return retValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal RTDataPage GetRootNodePage()
        {
            if (isOpen == false)
            {
                return null;
            }
            RTDataPage dataPage;
            // Two pages means only the header and the root leaf exist; once the tree has grown,
            // page 1 is opened as a child page.
            if (GetPageCount() == 2)
            {
                dataPage = new RTLeafPage(this, 1, GetFileType());
            }
            else
            {
                dataPage = new RTChildPage(this, 1, GetFileType());
            }
            return dataPage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int GetPageCount()
        {
            // For example, a 24576-byte file with 8192-byte pages has 3 pages: the header plus two
            // nodes.
            return (int)fileStream.Length / pageSize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream OpenStream(string FileName, System.IO.FileMode FileMode, System.IO.FileAccess FileAccess)
        {
            Stream objStream = null;
            if (File.Exists(FileName))
            {
                // FileShare.ReadWrite lets other handles read and write the file while this one is
                // open.
                objStream = new FileStream(FileName, FileMode, FileAccess, FileShare.ReadWrite);
            }
            return objStream;
        }
    }
}
