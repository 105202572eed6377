using System;
using System.IO;
using System.IO.Compression;
using Xunit;
using Zalnetec.Library.Compression;

namespace Zalnetec.Library.Tests
{
    public class CompressionTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "zlib-" + Guid.NewGuid().ToString("N"));

        public CompressionTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ZipWithPasswordRoundTrip()
        {
            var source = Directory.CreateDirectory(Path.Combine(dir, "source")).FullName;
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "Sammelstelle 12");
            var target = Directory.CreateDirectory(Path.Combine(dir, "target")).FullName;
            var zipFile = Path.Combine(dir, "archive.zip");

            Zip.Create(source, "secret", zipFile);
            var zip = new Zip();
            string finished = null;
            zip.Finished += message => finished = message;
            zip.Extract(zipFile, "secret", target, true);

            Assert.Equal("Sammelstelle 12", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
            Assert.NotNull(finished);
            Assert.ThrowsAny<Exception>(() => new Zip().Extract(zipFile, "wrong", target, true));
        }

        [Fact]
        public void GZipRoundTrips()
        {
            var text = "Tour 7: Müll, Papier, Glas " + new string('x', 5000);
            Assert.Equal(text, Zip.Decompress(Zip.Compress(text)));

            var gzFile = Path.Combine(dir, "data.gz");
            using (var gz = new GZipStream(File.Create(gzFile), CompressionMode.Compress))
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                gz.Write(bytes, 0, bytes.Length);
            }
            var outFile = Path.Combine(dir, "data.txt");
            new GZip().Extract(gzFile, outFile);
            Assert.Equal(text, File.ReadAllText(outFile));
        }
    }
}
