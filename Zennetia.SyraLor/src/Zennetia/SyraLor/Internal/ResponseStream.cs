using System;
using System.IO;

namespace Zennetia.SyraLor.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// The body of a routing server's reply, with the format and protocol version the reply was
    /// written in and the network it was computed on. Closing it closes the reply.
    /// </summary>
    internal class ResponseStream : Stream
    {
        private readonly Stream inner;
        private readonly Action[] closeActions;
        private bool closed;

        internal ResponseStream(Stream inner, Client client, ProtocolFormat responseFormat, Version responseVersion, params Action[] closeActions)
        {
            this.inner = inner;
            Client = client;
            ResponseFormat = responseFormat;
            ResponseVersion = responseVersion;
            this.closeActions = closeActions ?? new Action[0];
        }

        internal Client Client { get; private set; }

        internal ProtocolFormat ResponseFormat { get; private set; }

        internal Version ResponseVersion { get; private set; }

        /// <summary>
        /// The routing network the reply was computed on; null when the server did not say.
        /// </summary>
        internal Guid? NetworkId { get; set; }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                closed = true;
                inner.Dispose();
                foreach (var close in closeActions)
                    close();
            }
            base.Dispose(disposing);
        }
    }
}
