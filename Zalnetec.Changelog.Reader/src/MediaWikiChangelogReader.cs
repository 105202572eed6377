/*
 * Downloads an HTML page and maps each section element that has an h2 child to the inner texts of
 * its direct ul/li items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using HtmlAgilityPack;
using System.Net.Http;

namespace Zalnetec.Changelog.Reader
{
    public sealed class MediaWikiChangelogReader
    {
        private readonly HttpClient _httpClient;

        public MediaWikiChangelogReader(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// The key is the heading's first space-separated word, so "1.2 (beta)" gives "1.2", and
        /// two sections sharing that word make ToDictionary throw. No matching sections gives an
        /// empty dictionary, and a section without list items gets an empty list.
        /// </summary>
        public async Task<Dictionary<string,List<string>>> ReadChangelogs(string mediaWikiPageUrl)
        {
            System.IO.Stream stream = await _httpClient.GetStreamAsync(mediaWikiPageUrl);

            //load html code
            HtmlDocument doc = new HtmlDocument();
            // The text is always read as UTF-8, whatever encoding the response declares.
            doc.Load(stream, Encoding.UTF8);

            //create dictionary that holds sections of changelog page
            return (doc.DocumentNode.SelectNodes("//section[h2]") ?? Enumerable.Empty<HtmlNode>())
                .ToDictionary(sectionNode => 
                    sectionNode.SelectSingleNode("./h2").InnerText
                        .Split(' ').First()
                    , sectionNode => 
                        (sectionNode.SelectNodes("./ul/li") ?? Enumerable.Empty<HtmlNode>())
                            .Select(listItemNode 
                                => listItemNode.InnerText).ToList());
        }
    }
}
