using System;
using System.IO;
using System.IO.Compression;
using System.Web;
using JetBrains.Annotations;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// VectorImage is a <see cref="ITileImage"/> containing raw raw vector tile data.
    /// </summary>
    public class VectorImage : ITileImage, IDisposable
    {
        private readonly MemoryStream _data;

        #region Construction

        /// <summary>
        /// Creates a VectorImage from a raw stream.
        /// </summary>
        /// <param name="data">Stream containing some raw vector data</param>
        public VectorImage(Stream data)
        {
            _data = new MemoryStream();
            // Buffers the whole source so it can be rewound; a seekable source is read from its
            // start, not its current position.
            CopyData(data, _data);

            // The stored bytes stay gzip-compressed; this only checks that they decompress and
            // validate, and a bad tile throws here, during construction.
            TransformCompressToUncompress(_data);
        }

        /// <summary>
        /// Creates a VectorImage from the given raw byte data.
        /// </summary>
        /// <param name="data">Byte data of a vector image</param>
        public VectorImage(byte[] data)
        {
            _data = new MemoryStream();
            // leaveOpen is true so disposing the gzip stream flushes the compressed trailer
            // without closing _data.
            using (var gzipStream = new GZipStream(_data, CompressionMode.Compress, true))
            {
                gzipStream.Write(data, 0, data.Length);
            }
            // Rewinds so later readers start at the first compressed byte.
            _data.Position = 0;
        }

        public VectorImage()
        {
            _data = new MemoryStream();
        }

        #endregion

        private void TransformCompressToUncompress(MemoryStream stream)
        {
            stream.Position = 0;

            using (var decompressed = new MemoryStream())
            {
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, true))
                {
                    CopyData(gzipStream, decompressed);
                    // GetBuffer can be longer than the data written, so the real length is passed
                    // alongside it.
                    SyraLorNative.ValidateVectorImage(decompressed.GetBuffer(), (int)decompressed.Length);
                }
            }

            stream.Position = 0;
        }

        /// <summary>
        /// Releases the unmanaged image data
        /// </summary>
        public void Dispose()
        {
            _data.Dispose();
        }

        public static ITileImage OutOfBoundsTile
        {
            // A fresh, empty instance per call, because each caller disposes its own tile.
            get { return new VectorImage(); }
        }

        /// <summary>
        /// Writes the image out to a response
        /// </summary>
        /// <param name="response">HTTP response being written too</param>
        public void WriteToResponse(HttpResponse response)
        {
            int ignoredsize;
            WriteToResponse(response, out ignoredsize);
        }

        /// <summary>
        /// Writes the image out to a response
        /// </summary>
        /// <param name="response">HTTP response being written too</param>
        /// <param name="imageSizeBytes">Out: the number of bytes written</param>
        public void WriteToResponse(HttpResponse response, out int imageSizeBytes)
        {
            // GetBuffer avoids a copy, but its tail past Length is unused capacity, so only Length
            // bytes are written.
            var buffer = _data.GetBuffer();
            imageSizeBytes = (int)_data.Length;
            // The body is already gzip data, so the header lets clients decompress it.
            response.AppendHeader("Content-Encoding", "gzip");
            response.ContentType = "application/vnd.mapbox-vector-tile";
            response.OutputStream.Write(buffer, 0, imageSizeBytes);
        }

        /// <summary>
        /// Writes the image out to a stream
        /// </summary>
        ///  <param name="outStream">Stream to write the tile image too</param>
        public void WriteToStream(Stream outStream)
        {
            // WriteTo copies the whole content whatever the current Position is.
            _data.WriteTo(outStream);
        }

        private static void CopyData([NotNull]Stream input, [NotNull]Stream output)
        {
            var buffer = new byte[4096];
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
