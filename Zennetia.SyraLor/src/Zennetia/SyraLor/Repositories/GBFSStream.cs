using System;
using System.IO;
using System.Runtime.InteropServices;
using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A read-only stream over a file inside a repository's file system (GBFS), opened as
    /// "container!file" through the engine.
    /// </summary>
    internal class GBFSStream : Stream
    {
        private const int DefaultBufferSize = 4096;
        private IntPtr file;
        private readonly string name;
        private byte[] scratch;

        internal GBFSStream(IntPtr repository, string fileName)
            : this(repository, fileName, DefaultBufferSize)
        {
        }

        internal GBFSStream(IntPtr repository, string fileName, int bufferSize)
            : this(NativeMemory.PtrToString(RepositoryNative.GetFilename(repository)), fileName, bufferSize)
        {
        }

        internal GBFSStream(string container, string fileName)
            : this(container, fileName, DefaultBufferSize)
        {
        }

        private GBFSStream(string container, string fileName, int bufferSize)
        {
            name = container + "!" + fileName;
            scratch = new byte[Math.Max(1, bufferSize)];
            file = NativeMethods2.GBFSOpen(name);
            if (file == IntPtr.Zero)
                throw new FileNotFoundException("File not found in the repository: " + name, fileName);
        }

        public override bool CanRead { get { return file != IntPtr.Zero; } }
        public override bool CanSeek { get { return file != IntPtr.Zero; } }
        public override bool CanWrite { get { return false; } }

        public override long Length
        {
            get
            {
                var position = Position;
                NativeMethods2.GBFSSeek(file, 0, (int)SeekOrigin.End);
                var length = NativeMethods2.GBFSTell(file);
                NativeMethods2.GBFSSeek(file, (uint)position, (int)SeekOrigin.Begin);
                return length;
            }
        }

        public override long Position
        {
            get { return NativeMethods2.GBFSTell(file); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (scratch.Length < count)
                scratch = new byte[count];
            var handle = GCHandle.Alloc(scratch, GCHandleType.Pinned);
            try
            {
                var read = (int)NativeMethods2.GBFSRead(file, handle.AddrOfPinnedObject(), (uint)count);
                Array.Copy(scratch, 0, buffer, offset, read);
                return read;
            }
            finally
            {
                handle.Free();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current)
            {
                offset += Position;
                origin = SeekOrigin.Begin;
            }
            else if (origin == SeekOrigin.End)
            {
                offset += Length;
                origin = SeekOrigin.Begin;
            }
            NativeMethods2.GBFSSeek(file, (uint)offset, (int)origin);
            return Position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return name;
        }

        protected override void Dispose(bool disposing)
        {
            if (file != IntPtr.Zero)
            {
                NativeMethods2.GBFSClose(file);
                file = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
    }
}
