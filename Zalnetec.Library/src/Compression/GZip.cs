/*
 * Decompresses a gzip file into a new file by copying the decompressed bytes through a fixed
 * 1000-byte buffer.
 */
using System.IO;
using System.IO.Compression;

namespace Zalnetec.Library.Compression
{
    public class GZip
    {
        /// <summary>
        /// Entpackt eine gzip-komprimierte Datei
        /// </summary>
        /// <param name="zipFilename">Der Pfad zu der komprimierten Datei</param>
        /// <param name="outputFilename">Der Pfad zu der entpackten Datei</param>
        public void Extract(string zipFilename, string outputFilename)
        {
            using (FileStream originalFileStream = new FileStream(zipFilename, FileMode.Open))
            {
                // FileMode.Create overwrites an output file that already exists.
                using (FileStream decompressedFileStream = new FileStream(outputFilename, FileMode.Create))
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[1000];
                        int count = 0;
                        // Read returns 0 only at the end of the stream and may return fewer than
                        // 1000 bytes.
                        while ((count = decompressionStream.Read(buffer, 0, 1000)) > 0)
                        {
                            // Only count bytes are written, so a short final read such as 250
                            // bytes adds no stale buffer contents.
                            decompressedFileStream.Write(buffer, 0, count);
                        }
                    }
                }
            }
        }
    }
}
