/*
 * Downloads OpenStreetMap data and turns it into model objects. Relation, node and way downloads
 * fetch XML from the API base URL and hand it to OsmParser together with this instance, so the
 * parser can call GetNode or GetWay for references the response lacks; each of these downloads
 * raises Message first. Search methods query Nominatim with the configured User-Agent and read
 * place entries from its XML. FindFlattendArea chains the node lists of a relation's ways end to
 * end into rings, consuming the list it is given; GetRelationNodesFlat and GetAreasOfRelationAsync
 * build that list from a downloaded relation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using OpenStreetMaps.Model;

namespace OpenStreetMaps.Services
{
    public sealed class OsmRequest
    {
        /// <summary>
        /// Raised with a progress text before each element download, on the thread that starts it,
        /// including nested downloads the parser triggers.
        /// </summary>
        public event Action<string> Message;

        private readonly string _userAgent;

        private readonly string baseUrlApi = "http://www.openstreetmap.org/api/0.6/";

        private readonly string baseUrlNominatim = "https://nominatim.openstreetmap.org/";

        /// <summary>
        /// The user agent is applied only to the Nominatim HttpWebRequests; the WebClient downloads
        /// from the API do not set it.
        /// </summary>
        public OsmRequest(string userAgent)
        {
            _userAgent = userAgent;
        }

        private void OnMessage(string message)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            Message?.Invoke(message);
        }

        /// <summary>
        /// Erstellt einen Request für eine bzw. alle Ways der Relation
        /// </summary>
        /// <param name="reference">ID der Relation</param>
        public Relation GetRelation(long reference)
        {
            OnMessage($"Relation {reference} wird heruntergeladen");

            var web = new WebClient();

            // The parser takes what it can from this response and fetches any missing node or way
            // one at a time through this instance.
            var xml = web.DownloadString(baseUrlApi + "relation/" + reference + "/full");

            OsmParser parser = new OsmParser();
            var root = parser.Parse(xml, this);

            // Returns null if the response holds no relation with the requested id; everything
            // else parsed is discarded.
            return root.Relations.FirstOrDefault(r => r.Id == reference);
        }
        
        /// <summary>
        /// Erstellt einen Request für eine bzw. alle Ways der Relation
        /// </summary>
        /// <param name="reference">ID der Relation</param>
        private async Task<Relation> GetRelationAsync(long reference)
        {
            OnMessage($"Relation {reference} wird heruntergeladen");
            var client = new WebClient();

            // Only the download is awaited; parsing and any fallback GetNode or GetWay downloads
            // then run synchronously.
            var xml = await client.DownloadStringTaskAsync(new Uri(baseUrlApi + "relation/" + reference + "/full"));

            OsmParser parser = new OsmParser();
            var root = parser.Parse(xml, this);
            return root.Relations.FirstOrDefault(r => r.Id == reference);
        }

        /// <summary>
        /// Versucht die Wirrwar in eine Liste von Knoten zu Sortieren, so dass die Wege nebeneinander folgen.
        /// Diese Funktion funktioniert nur , wenn die Relation genau einen Bereich beschreibt. Mehrer Relationen sollte über <see cref="GetAreasOfRelationAsync"/> abgefragt werden.
        /// </summary>
        [Obsolete("Relations mit mehreren Flächen können mit dieser implementierung nicht abgefragt werden. Verwende stattdessen GetAreasOfRelationAsync")]
        public List<Node> GetRelationNodesFlat(long reference)
        {
            var resultNodes = GetRelation(reference)
                              .Ways.Select(way => way.Nodes)
                              .ToList();

            // FindFlattendArea removes each way it chains from resultNodes, so afterwards the list
            // holds only unused ways; a relation without ways makes it throw ArgumentException.
            var flatNodes = FindFlattendArea(resultNodes);

            // Throws unless chaining succeeded and used every way, meaning a single ring covered
            // the whole relation.
            if (flatNodes == null || resultNodes.Count > 0)
            {
                throw new Exception($"Unable to flatten nodes for OpenStreetMap relation {reference}.");
            }

            return flatNodes;
        }
        
        /// <summary>
        /// Abfrage der Relation. Beschreibt die Relation nur einen Bereich wird eine Liste mit einer Liste an Knoten zurück gegeben.
        /// Ist die Relation aber eine Kombination aus mehren Bereichen, wird für jeden Bereich eine Liste zurückgegeben.
        /// </summary>
        public async Task<List< List<Node>>> GetAreasOfRelationAsync(long reference)
        {
            var nodesToSort = (await GetRelationAsync(reference))
                .Ways.Select(way => way.Nodes)
                .ToList();
            
            var areas = new List<List<Node>>();

            // Each pass consumes the ways of one ring. A null result ends the loop: the remaining
            // ways and those taken in the failed pass are dropped. Example: ways A and B closing
            // one ring and C and D closing another give two areas. A relation without ways gives
            // an empty list.
            while (nodesToSort.Count > 0)
            {
                var foundArea = FindFlattendArea(nodesToSort);
                if (foundArea == null)
                {
                    break;
                }
                areas.Add(foundArea);
            }

            return areas;
        }
        
        public Node GetNode(long reference)
        {
            OnMessage($"Node {reference} wird heruntergeladen");

            var web = new WebClient();

            var xml = web.DownloadString(baseUrlApi + "node/" + reference + "/full");

            OsmParser parser = new OsmParser();
            var root = parser.Parse(xml, this);

            // Returns null if the response holds no node with this id.
            return root.Nodes.FirstOrDefault(n => n.Id == reference);
        }

        public Way GetWay(long reference)
        {
            OnMessage($"Way {reference} wird heruntergeladen");

            var web = new WebClient();

            var xml = web.DownloadString(baseUrlApi + "way/" + reference + "/full");

            OsmParser parser = new OsmParser();
            var root = parser.Parse(xml, this);

            // Returns null if the response holds no way with this id.
            return root.Ways.FirstOrDefault(w => w.Id == reference);
        }

        /// <summary>
        /// Maps osm_id to display_name for each boundary place found by the Nominatim search;
        /// parsing is in ConvertOsmSearchResponseToDict.
        /// </summary>
        public Dictionary<long, string> GetRelationIds(string searchTerm)
        {
            var convertedUrlString = $"{baseUrlNominatim}search?q={searchTerm}&format=xml";

            var osmSearchRequet = (HttpWebRequest) WebRequest.Create(convertedUrlString);
            osmSearchRequet.UserAgent = _userAgent;

            // get the response as XML
            var httpWebResponse = (HttpWebResponse) osmSearchRequet.GetResponse();
            return ConvertOsmSearchResponseToDict(httpWebResponse);
        }

        /// <summary>
        /// Only the response is awaited; reading the body and parsing it still run synchronously.
        /// </summary>
        public async Task<Dictionary<long, string>> GetRelationIdsAsync(string searchTerm)
        {
            var convertedUrlString = $"{baseUrlNominatim}search?q={searchTerm}&format=xml";

            var osmSearchRequet = (HttpWebRequest) WebRequest.Create(convertedUrlString);
            osmSearchRequet.UserAgent = _userAgent;

            // get the response as XML
            var httpWebResponse = (HttpWebResponse) await osmSearchRequet.GetResponseAsync();
            return ConvertOsmSearchResponseToDict(httpWebResponse);
        }

        /// <summary>
        /// Returns the osm_id of the first place whose osm_type is relation and whose display_name
        /// contains searchTerm (ordinal, case-sensitive), or 0 if none matches.
        /// </summary>
        public long GetRelationId(string searchTerm)
        {
            var convertedUrlString = $"{baseUrlNominatim}search?q={searchTerm}&format=xml";

            var osmSearchRequet = (HttpWebRequest) WebRequest.Create(convertedUrlString);
            osmSearchRequet.UserAgent = _userAgent;

            // get the response as XML
            var httpWebResponse = (HttpWebResponse) osmSearchRequet.GetResponse();
            using var streamReader = new StreamReader(httpWebResponse.GetResponseStream());
            var responseText = streamReader.ReadToEnd();
            var xmlResponse = new XmlDocument { XmlResolver = null };
            xmlResponse.LoadXml(responseText);
            // Index 1 expects the XML declaration at index 0 and searchresults next; any other
            // layout returns 0.
            if (xmlResponse.ChildNodes.Count > 1)
            {
                var root = xmlResponse.ChildNodes[1];
                if (root.Name.Equals("searchresults"))
                {
                    if (root.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode childNode in root.ChildNodes)
                        {
                            if (childNode.Name == "place"
                                && childNode.Attributes != null
                                && childNode.Attributes["osm_type"].Value == "relation"
                                && childNode.Attributes["display_name"].Value.Contains(searchTerm))
                            {
                                return Int64.Parse(childNode.Attributes["osm_id"].Value);
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Chains way node lists into one path by matching node ids at the path's end; the start is
        /// never extended. The input is changed: used ways are removed, and ways joined by their
        /// last node are reversed in place. Returns the path once its first and last ids match or
        /// no ways remain, or null when no remaining way touches the current end.
        /// </summary>
        private static List<Node> FindFlattendArea(List<List<Node>> nodesToSort)
        {
            if (nodesToSort.Count == 0)
            {
                // GetAreasOfRelationAsync checks Count before calling, but GetRelationNodesFlat
                // does not, so there an empty relation ends here.
                throw new ArgumentException("The list of ways must not be empty", nameof(nodesToSort));
            }

            var resultNodes = new List<Node>();

            //take first way as starting point and add it to result list
            resultNodes.AddRange(nodesToSort[0]);
            nodesToSort.RemoveAt(0);

            while (nodesToSort.Count > 0)
            {
                var completed = false;

                // Closure is checked before adding more ways, so unused ways stay in the input for
                // the caller's next call.
                if (resultNodes.First().Id == resultNodes.Last().Id)
                {
                    return resultNodes;
                }

                // Example: with ways [1,2,3], [5,4,3] and [5,1], the path starts as [1,2,3].
                // [5,4,3] ends at 3, so it is reversed and appended, giving [1,2,3,3,4,5]. [5,1]
                // starts at 5, giving [1,2,3,3,4,5,5,1]. No ways remain, so that path is returned,
                // with junction nodes appearing twice.
                for (var i = 0; i < nodesToSort.Count; i++)
                {
                    //check if start of a node is connected with end of last result node and append it
                    if (nodesToSort[i].First().Id == resultNodes.Last().Id)
                    {
                        resultNodes.AddRange(nodesToSort[i]);
                        // The break after RemoveAt stops the scan over the shifted list, and the
                        // while loop rescans from index 0 against the new end.
                        nodesToSort.RemoveAt(i);
                        completed = true;
                        break;
                    }
                    
                    //check if end of a node is connected with end of last result node and append it reversed 
                    if (nodesToSort[i].Last().Id == resultNodes.Last().Id)
                    {
                        nodesToSort[i].Reverse();
                        resultNodes.AddRange(nodesToSort[i]);
                        nodesToSort.RemoveAt(i);
                        completed = true;
                        break;
                    }
                    
                }

                // By this point the ways already appended have been removed from the input.
                if (!completed)
                {
                    //is if nothing to link was found
                    return null;
                }

            }

            return resultNodes;
        }

        /// <summary>
        /// Reads the whole body and expects the same layout as GetRelationId: declaration at index
        /// 0, searchresults at index 1.
        /// </summary>
        private Dictionary<long, string> ConvertOsmSearchResponseToDict(HttpWebResponse response)
        {
            var result = new Dictionary<long, string>();
            using var streamReader = new StreamReader(response.GetResponseStream());
            var responseText = streamReader.ReadToEnd();
            var xmlResponse = new XmlDocument { XmlResolver = null };
            xmlResponse.LoadXml(responseText);
            if (xmlResponse.ChildNodes.Count > 1)
            {
                var root = xmlResponse.ChildNodes[1];
                if (root.Name.Equals("searchresults"))
                {
                    if (root.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode childNode in root.ChildNodes)
                        {
                            // Only class is checked, not osm_type; Dictionary.Add throws
                            // ArgumentException if two places share an osm_id.
                            if (childNode.Name == "place"
                                && childNode.Attributes?["class"].Value == "boundary")
                            {
                                result.Add(Int64.Parse(childNode.Attributes["osm_id"].Value),
                                    childNode.Attributes["display_name"].Value);
                            }
                        }
                    }
                }
            }

            return result;
        }

    }
}
