/*
 * Stores variable-length id strings in a flat file of 16-byte blocks behind a 32-byte header, and
 * returns the starting block number of each string so callers can keep an int instead of the text.
 * Create makes a file holding only the header, and Open attaches one FileStream that serves for
 * both reading and writing. WriteId appends a length-prefixed, zero-padded record at the header's
 * next free block and advances that counter. GetId reads a record back through a 512-byte window
 * kept in cache, startIndex and endIndex, and Flush refreshes that window after writes.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using NorvoTix.MapKit.Shared;
using System.Runtime.CompilerServices;


namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// 用来往存储一个记录id串，某几何对象的所有id串存储在一个连续区块上
    /// </summary>
    class RTIdsEngine
    {

        #region Members
        /// <summary>
        /// Size in bytes of one allocation block; record positions and the header's block counter
        /// are counted in these units.
        /// </summary>
        int recordLength;//16    
        /// <summary>
        /// Bytes reserved for IdsHeader at the start of the file; block 0 begins right after it, at
        /// offset 32.
        /// </summary>
        int headerLength;//32
        /// <summary>
        /// bin file stream
        /// </summary>
        private Stream binaryReaderStream;
        /// <summary>
        /// Set only when Open is given ReadWrite, and then it is the same FileStream as
        /// binaryReaderStream, so a seek on one moves the other.
        /// </summary>
        private Stream binaryWriterStream;
        private IdsRecord idsRecord;
        private IdsHeader idsHeader;
        /// <summary>
        /// Holds the file bytes from startIndex up to endIndex (exclusive); endIndex stays 0 until
        /// the first GetId, which forces the first load.
        /// </summary>
        byte[] cache;
        int startIndex;
        int endIndex;
        #endregion

        #region CTOR
        public RTIdsEngine()
        {
            recordLength = 16;
            headerLength = 32;
            idsRecord = new IdsRecord();
            idsHeader = new IdsHeader();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Open bin file 
        /// </summary>
        /// <param name="fileName">file full path</param>
        /// <param name="fileAccess">only read or read and write</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Open(string fileName, FileAccess fileAccess)
        {
            FileAccess sysFileAccess = FileAccess.Read;
            // Any access other than ReadWrite is opened read-only.
            if (fileAccess == FileAccess.ReadWrite)
                sysFileAccess = FileAccess.ReadWrite;
            bool bIsOpenOk = false;
            // FileMode.Open never creates the file; a missing file leaves the streams unset and
            // returns false, so Create must run first for a new file.
            if (File.Exists(fileName))
            {
                //file open, shared read and write, only open an existing file
                this.binaryReaderStream = new FileStream(fileName, FileMode.Open, sysFileAccess, FileShare.ReadWrite);

                bIsOpenOk = true;
            }
            //when write access,initialization writer 
            if (fileAccess == FileAccess.ReadWrite)
                this.binaryWriterStream = this.binaryReaderStream;

            return bIsOpenOk;

        }

        /// <summary>
        /// Close bin file
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {

            if (this.binaryReaderStream != null)
            {
                this.binaryReaderStream.Close();
                this.binaryReaderStream = null;
            }

            // With read-write access this field refers to the same stream closed just above.
            if (this.binaryWriterStream != null)
            {
                this.binaryWriterStream.Close();
                this.binaryWriterStream = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            if (this.binaryWriterStream != null)
                this.binaryWriterStream.Flush();


            // Once GetId has loaded a window, endIndex is at least 544, so after the flush this
            // re-reads the first 512 bytes of the window and ids written since the load become
            // visible to GetId.
            if (endIndex >= 512)
            {
                this.binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                this.binaryReaderStream.Read(cache, 0, 512);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetId(int block)
        {
            // Byte offset of the record; for example, block 3 gives 32 + 16 * 3 = 80.
            int v = headerLength + recordLength * block;
            //cache
            if (v + 4 >= endIndex || v < startIndex)
            {
                // The window is reloaded when the 4-byte length prefix is not wholly inside it or
                // the offset lies before it; the new window starts at the record itself, 80 to 592
                // for block 3.
                startIndex = v;
                endIndex = startIndex + 512;
                cache = new byte[512];
                this.binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                this.binaryReaderStream.Read(cache, 0, 512);
            }

            int index = v - startIndex;
            // Assembles the byte count least-significant byte first, the same order
            // IdsHeader.ReadIntFromBytes uses.
            int byteCount = cache[index] | (cache[index + 1] << 8) | (cache[index + 2] << 16) | (cache[index + 3] << 24);

            //if id length >512
            if (v + 4 + byteCount >= endIndex)
            {
                // An id whose bytes run past the window is re-read from the record start into a
                // buffer large enough for all 4 + byteCount bytes; a 600-byte id gets a 604-byte
                // buffer.
                startIndex = v;
                endIndex = startIndex + 512;
                cache = new byte[Math.Max(512, 4 + byteCount)];
                this.binaryReaderStream.Seek(startIndex, SeekOrigin.Begin);
                this.binaryReaderStream.Read(cache, 0, cache.Length);
            }

            // Skips the length prefix; when the window starts at the record, index is 4.
            index = v + 4 - startIndex;
            return PlatformSharedHelper.DefaultEncoding.GetString(cache, index, byteCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int WriteId(string id)
        {
            // The counter is re-read from the header on every call, so the on-disk header decides
            // the next free block.
            this.binaryReaderStream.Seek(0, SeekOrigin.Begin);
            idsHeader.Read(this.binaryReaderStream);
            int availableBlock = idsHeader.NextValidBlock;
            idsRecord.Id = id;
            idsRecord.Length = PlatformSharedHelper.DefaultEncoding.GetByteCount(id);
            // Needs ReadWrite access from Open; the record is written at offset 32 + 16 *
            // availableBlock.
            this.binaryWriterStream.Seek(availableBlock * recordLength + headerLength, SeekOrigin.Begin);
            idsRecord.Write(this.binaryWriterStream);
            // Advances by ceil((Length + 4) / 16) blocks, matching the padding in IdsRecord.Write:
            // a 10-byte id takes 13 / 16 + 1 = 1 block, and a 13-byte id takes 16 / 16 + 1 = 2.
            idsHeader.NextValidBlock += (idsRecord.Length + 3) / recordLength + 1;
            this.binaryWriterStream.Seek(0, SeekOrigin.Begin);
            idsHeader.Write(this.binaryWriterStream);
            // GetId takes this block number back; RTLeaf.FindLeaves passes a record's Data to it.
            return availableBlock;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Create(string fileName)
        {
            // FileMode.Create truncates an existing file, discarding any ids stored in it.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                IdsHeader idsHeader = new IdsHeader();
                idsHeader.NextValidBlock = 0;
                // Leaves a 32-byte file with the counter at 0, so the first WriteId writes at
                // offset 32.
                idsHeader.Write(stream);//init to start
                stream.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static byte[] GetByteArrayFromInt(int intValue, byte byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(intValue);
            // Byte order 0 reverses BitConverter's output; callers here pass 1, so the bytes keep
            // BitConverter's native order.
            if (byteOrder == 0) //big endian
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }
        #endregion

        #region Clasess
        /// <summary>
        /// 32-byte file header: a 4-byte next-free-block counter followed by 28 zero bytes.
        /// </summary>
        public class IdsHeader
        {
            private int xh;

            public int NextValidBlock
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return xh;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    xh = value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Read(Stream stream)
            {
                byte[] bytes = new byte[sizeof(int)];
                stream.Read(bytes, 0, sizeof(int));
                this.NextValidBlock = ReadIntFromBytes(bytes, 0);
                // Skips the 28 padding bytes so the stream ends up just past the whole header.
                stream.Seek(28, SeekOrigin.Current);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Write(Stream stream)
            {
                byte[] bytes = RTIdsEngine.GetByteArrayFromInt(NextValidBlock, 1);
                stream.Write(bytes, 0, bytes.Length);
                // Pads the header out to headerLength so that block 0 begins at offset 32.
                byte[] buffer = new byte[28];
                stream.Write(buffer, 0, 28);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static int ReadIntFromBytes(byte[] bytes, int iStart)
            {
                //小尾端
                return (int)(bytes[iStart] + bytes[iStart + 1] * 256 + bytes[iStart + 2] * 256 * 256 + bytes[iStart + 3] * 256 * 256 * 256);
            }
        }

        /// <summary>
        /// One stored id: a 4-byte byte count, the encoded text, then zero padding up to a 16-byte
        /// boundary.
        /// </summary>
        public class IdsRecord
        {
            int length;//id字节数
            string id;

            public int Length
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return length;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    length = value;
                }
            }
            public string Id
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return id;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    id = value;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Write(Stream stream)
            {
                byte[] bytes = RTIdsEngine.GetByteArrayFromInt(Length, 1);
                stream.Write(bytes, 0, bytes.Length);
                System.Text.Encoding encodingDefault = PlatformSharedHelper.DefaultEncoding;
                // Computes the remainder past a 16-byte multiple: Length 10 gives 14, so 2 zero
                // bytes follow; Length 12 gives 0, so no padding follows.
                int num = ((this.Length) + 4) % 16;
                // Length must equal the encoded byte count of Id, as WriteId sets it, or the
                // prefix and padding will not match the text written.
                stream.Write(encodingDefault.GetBytes(Id), 0, encodingDefault.GetBytes(Id).Length);
                if (num != 0)
                {
                    stream.Write(new byte[(16 - num)], 0, (16 - num));
                }
            }
        }
        #endregion
    }
}
