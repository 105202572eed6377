using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Zalnetec.Changelog.Reader.Tests
{
    public class MediaWikiChangelogReaderTests
    {
        private const string Page = @"<!DOCTYPE html><html><head><meta charset=""utf-8""/></head><body>
<section data-mw-section-id=""0""><p>Änderungen an awm desktop.</p></section>
<section data-mw-section-id=""1""><h2 id=""2.5.1"">2.5.1 (12.03.2023)</h2>
<ul><li>Tourenplanung: Fahrzeuge <b>übernehmen</b> Standorte</li><li>Fehler beim Export behoben</li></ul></section>
<section data-mw-section-id=""2""><h2 id=""2.5.0"">2.5.0</h2><ul><li>Straßennetze aus GIP</li></ul></section>
</body></html>";

        [Fact]
        public async Task PageIsReadIntoVersionsAndEntries()
        {
            var changelogs = await Serve(Page);

            Assert.Equal(new[] { "2.5.1", "2.5.0" }, changelogs.Keys);
            Assert.Equal(new[] { "Tourenplanung: Fahrzeuge übernehmen Standorte", "Fehler beim Export behoben" }, changelogs["2.5.1"]);
            Assert.Equal(new[] { "Straßennetze aus GIP" }, changelogs["2.5.0"]);
        }

        [Fact]
        public async Task AVersionWithoutListGivesNoEntriesAndAPageWithoutVersionsNone()
        {
            var page = Page.Replace(@"<ul><li>Straßennetze aus GIP</li></ul>", "<p>Keine Änderungen.</p>");

            var changelogs = await Serve(page);
            var none = await Serve(@"<html><body><section><p>Änderungen an awm desktop.</p></section></body></html>");

            Assert.Equal(new[] { "2.5.1", "2.5.0" }, changelogs.Keys);
            Assert.Empty(changelogs["2.5.0"]);
            Assert.Empty(none);
        }

        /// <summary>The changelog page served once on a loopback address, read as the what's-new window reads it.</summary>
        private static async Task<Dictionary<string, List<string>>> Serve(string page)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var serving = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes(page);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            var changelogs = await new MediaWikiChangelogReader(new HttpClient()).ReadChangelogs(url + "rest.php/v1/page/Changelog/html");
            await serving;
            return changelogs;
        }
    }
}
