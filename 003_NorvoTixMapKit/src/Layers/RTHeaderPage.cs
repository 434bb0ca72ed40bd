/*
 * Page 0 of the index file, holding one RTFileHeader; it reads the header straight from the file
 * stream rather than from a page buffer.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    internal class RTHeaderPage : RTPage
    {
        private RTFileHeader fileHeader;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTHeaderPage(RTFile rtFile)
            : base(rtFile)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTHeaderPage(RTFile rtFile, uint pageNo, RtreeIndexDataType extId)
            : base(rtFile, pageNo, extId)
        {
        }

        /// <summary>
        /// Returns a copy of the struct, so callers such as RTFile.InitFileHeader build a whole
        /// header and assign it in one step.
        /// </summary>
        public RTFileHeader FileHeader
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fileHeader; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fileHeader = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Read()
        {
            fileStream.Seek(0, SeekOrigin.Begin);
            // The reader is rebuilt only when it is missing or bound to another stream, so
            // repeated reads reuse it.
            if (m_Reader == null || m_Reader.BaseStream != fileStream)
            {
                m_Reader?.Close();
                m_Reader = new BinaryReader(fileStream);
            }
            return fileHeader.Read(m_Reader);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Write()
        {
            // Rewinds the file stream, writes through m_Writer, then flushes straight away so the
            // header does not wait for a later flush.
            fileStream.Seek(0, SeekOrigin.Begin);
            bool value = fileHeader.Write(m_Writer);
            isDirty = true;
            Flush();
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string Dump()
        {
            return fileHeader.ToString();
        }
    }
}
