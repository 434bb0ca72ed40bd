/*
 * Holds the buffer state for one compression or decompression stream and forwards each operation
 * to a Deflate or Inflate engine, which it creates on the matching init call. Callers set
 * next_in/avail_in and next_out/avail_out, call inflate or deflate, then read the advanced
 * indexes, remaining counts and running totals. flush_pending drains the deflate engine's pending
 * bytes into the output buffer, and read_buf copies input into a given buffer while updating the
 * checksum. Each public inflate or deflate method other than the init ones returns -2 while its
 * engine is null, that is, before init or after End.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Runtime.CompilerServices;

    internal sealed class ZStream
    {
        /// <summary>
        /// The unread input starts at next_in_index in next_in, with avail_in bytes left. total_in
        /// counts every byte consumed so far.
        /// </summary>
        public byte[] next_in;
        public int next_in_index;
        public int avail_in;
        public long total_in;
        public byte[] next_out;
        public int next_out_index;
        public int avail_out;
        public long total_out;
        public string msg;
        internal Deflate dstate;
        internal Inflate istate;
        internal int data_type;
        /// <summary>
        /// Running checksum value returned by _adler.adler32 for input read through read_buf while
        /// the deflate engine has noheader at 0.
        /// </summary>
        public long adler;
        internal Adler32 _adler;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateInit()
        {
            // Passes 15 as the window-bits argument.
            return this.inflateInit(15);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflate(int f)
        {
            if (this.istate == null)
            {
                return -2;
            }
            return this.istate.inflate(this, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateInit(int w)
        {
            // A new engine replaces any existing one without calling inflateEnd on it.
            this.istate = new Inflate();
            return this.istate.inflateInit(this, w);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateReset()
        {
            if (this.istate == null)
            {
                return -2;
            }
            return this.istate.inflateReset(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateEnd()
        {
            if (this.istate == null)
            {
                return -2;
            }
            int num = this.istate.inflateEnd(this);
            // Clearing the engine makes later inflate calls return -2 until inflateInit runs
            // again.
            this.istate = null;
            return num;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateSync()
        {
            if (this.istate == null)
            {
                return -2;
            }
            return this.istate.inflateSync(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int inflateSetDictionary(byte[] dictionary, int dictLength)
        {
            if (this.istate == null)
            {
                return -2;
            }
            return this.istate.inflateSetDictionary(this, dictionary, dictLength);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflateInit(int level)
        {
            return this.deflateInit(level, 15);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflateInit(int level, int bits)
        {
            this.dstate = new Deflate();
            return this.dstate.deflateInit(this, level, bits);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflate(int flush)
        {
            if (this.dstate == null)
            {
                return -2;
            }
            return this.dstate.deflate(this, flush);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflateEnd()
        {
            if (this.dstate == null)
            {
                return -2;
            }
            int num = this.dstate.deflateEnd();
            this.dstate = null;
            return num;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflateParams(int level, int strategy)
        {
            if (this.dstate == null)
            {
                return -2;
            }
            return this.dstate.deflateParams(this, level, strategy);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int deflateSetDictionary(byte[] dictionary, int dictLength)
        {
            if (this.dstate == null)
            {
                return -2;
            }
            return this.dstate.deflateSetDictionary(this, dictionary, dictLength);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void flush_pending()
        {
            // Copies as many pending bytes as the output has room for. With 100 pending and
            // avail_out 40, 40 bytes move, leaving 60 pending, pending_out at 40 and avail_out at
            // 0.
            int len = this.dstate.pending;
            if (len > this.avail_out)
            {
                len = this.avail_out;
            }
            if (len != 0)
            {
                Array.Copy(this.dstate.pending_buf, this.dstate.pending_out, this.next_out, this.next_out_index, len);
                this.next_out_index += len;
                this.dstate.pending_out += len;
                this.total_out += len;
                this.avail_out -= len;
                this.dstate.pending -= len;
                if (this.dstate.pending == 0)
                {
                    // Once every pending byte has been copied out, pending_out is reset to the
                    // start of the buffer.
                    this.dstate.pending_out = 0;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int read_buf(byte[] buf, int start, int size)
        {
            // Takes the smaller of avail_in and size: with avail_in 500 and size 200, it copies
            // 200 and leaves 300.
            int len = this.avail_in;
            if (len > size)
            {
                len = size;
            }
            if (len == 0)
            {
                return 0;
            }
            this.avail_in -= len;
            if (this.dstate.noheader == 0)
            {
                // The checksum is taken over the bytes at next_in_index before the index moves, so
                // it covers exactly the bytes being copied.
                this.adler = this._adler.adler32(this.adler, this.next_in, this.next_in_index, len);
            }
            Array.Copy(this.next_in, this.next_in_index, buf, start, len);
            this.next_in_index += len;
            this.total_in += len;
            return len;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void free()
        {
            // Drops the references to the caller's buffers and to the checksum helper. Only the
            // constructor creates _adler, so nothing here recreates it after this.
            this.next_in = null;
            this.next_out = null;
            this.msg = null;
            this._adler = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZStream()
        {
            this._adler = new Adler32();
        }
    }
}
