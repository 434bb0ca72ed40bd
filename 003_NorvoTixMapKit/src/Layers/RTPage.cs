/*
 * Base for one fixed-size page of the R-tree file, kept as a byte array wrapped in a MemoryStream
 * with a BinaryReader and BinaryWriter so subclasses parse and edit it in memory. Load reads page
 * PageNo from the file stream at offset PageNo times the file's page size. A subclass marks its
 * edits with SetModified, and Flush writes the whole buffer back to the same offset. Constructors
 * that take a page number load at once; the others leave the buffer empty until PageNo is set and
 * Load is called.
 */
using System;
using System.IO;

namespace NorvoTix.MapKit.Layers
{
    internal abstract class RTPage
    {
        protected MemoryStream memoryStream;
        protected byte[] arrayBuffer;
        protected Stream fileStream;
        protected RTFile rTreeFile;
        protected uint pageNumber;
        protected RtreeIndexDataType extensionId;
        protected BinaryReader m_Reader;
        protected BinaryWriter m_Writer;
        protected bool isDirty;
        /// <summary>
        /// Taken from the file in Load, so it is zero until the first Load.
        /// </summary>
        public int pageSize;
        private bool isFloat;

        internal const int alignedSlotCount = 2;
        internal const string ourOfRangeErrorMessage = "Index out of range";
        /// <summary>
        /// Byte sizes of the 16-byte RTPageHeader and 8-byte RTRecordSetHeader layouts; every
        /// constructor sets the same three values.
        /// </summary>
        internal readonly int pageHeaderSize;
        internal readonly int recordSetHeaderSize;
        internal readonly int slotSize;

        public abstract string Dump();

        /// <summary> Flush page content (if modified) to the disk</summary>
        public virtual bool Flush()
        {
            bool result = false;
            if (fileStream == null)
            {
                return result;
            }

            if (isDirty == true)
            {
                // pageNumber is uint and pageSize int, so the product is computed as long and does
                // not wrap; page 3 of 4096-byte pages starts at byte 12288.
                fileStream.Seek((long)(pageNumber * pageSize), SeekOrigin.Begin);
                fileStream.Write(arrayBuffer, 0, pageSize);
                fileStream.Flush();
                result = true;
            }

            return result;
        }

        internal void Close()
        {
            if (fileStream != null)
            {
                // Closes the stream returned by RTFile.GetFileStream as well as the page's own
                // buffer stream and its reader and writer.
                fileStream.Close();
            }
            if (memoryStream != null)
            {
                memoryStream.Close();
            }
            if (m_Reader != null)
            {
                m_Reader.Close();
            }
            if (m_Writer != null)
            {
                m_Writer.Close();
            }
        }

        public RTPage(RTFile rtFile, RtreeIndexDataType extId)
        {
            pageHeaderSize = 16;
            recordSetHeaderSize = 8;
            slotSize = 4;

            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            extensionId = extId;

            isFloat = rtFile.IsFloat;
        }

        public RTPage(RTFile rtFile, uint pageNo, RtreeIndexDataType extId)
        {
            pageHeaderSize = 16;
            recordSetHeaderSize = 8;
            slotSize = 4;

            rTreeFile = rtFile;
            extensionId = extId;
            fileStream = rtFile.GetFileStream();
            pageNumber = pageNo;
            isFloat = rtFile.IsFloat;

            // Reads the page immediately, so the RTFile's PageSize and stream must already be
            // usable.
            Load();
        }

        public RTPage(RTFile rtFile, uint pageNo)
        {
            pageHeaderSize = 16;
            recordSetHeaderSize = 8;
            slotSize = 4;

            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            pageNumber = pageNo;
            isFloat = rtFile.IsFloat;

            Load();
        }

        public RTPage(RTFile rtFile)
        {
            pageHeaderSize = 16;
            recordSetHeaderSize = 8;
            slotSize = 4;

            rTreeFile = rtFile;
            fileStream = rtFile.GetFileStream();
            isFloat = rtFile.IsFloat;
        }

        public uint PageNo
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        public bool IsFloat
        {
            get { return isFloat; }
        }

        internal void Load()
        {
            pageSize = rTreeFile.PageSize;
            // A fresh zeroed buffer each time; the count from Read is not checked, so bytes past
            // the end of the file stay zero.
            arrayBuffer = new byte[pageSize];
            // Reloading replaces the old stream, reader and writer, closing each first.
            if (memoryStream != null)
            {
                memoryStream.Close();
            }
            memoryStream = new MemoryStream(arrayBuffer, true);
            fileStream.Seek((long)(pageNumber * pageSize), SeekOrigin.Begin);
            fileStream.Read(arrayBuffer, 0, pageSize);
            if (m_Reader != null)
            {
                m_Reader.Close();
            }
            if (m_Writer != null)
            {
                m_Writer.Close();
            }
            m_Reader = new BinaryReader(memoryStream);
            m_Writer = new BinaryWriter(memoryStream);

        }

        public void SetModified()
        {
            isDirty = true;
        }

        public Stream GetFileStream()
        {
            return fileStream;
        }

        public RtreeIndexDataType GetFileType()
        {
            return extensionId;
        }

        public RTFile GetRtreeFile()
        {
            return rTreeFile;
        }
    }
}
