/*
 * Reads the semicolon-separated GIP OGD text files into node and link objects. Lines starting with
 * "num" give the record count, used only for progress; lines starting with "rec" hold one record
 * each; other lines are ignored. ReadNodes must run first because ReadLinks resolves its end nodes
 * from that dictionary, and ReadLinkCoordinates then appends shape points to the links ReadLinks
 * returned.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GipOgd
{
    public class GipOgdSerializer : Verbose
    {
        /// <summary>
        /// Fields are split on semicolons only, with no quoting, and empty fields keep their
        /// positions.
        /// </summary>
        char[] delimiters = new char[] { ';' };
        public GipOgdSerializer() : base(false)
        {

        }
        /// <summary>
        /// Maps node id to node, taking field 1 as id, 4 as longitude and 5 as latitude; a repeated
        /// id makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, GipOgdNode> ReadNodes(string filename)
        {
            var result = new Dictionary<int, GipOgdNode>();
            using (var sr = new StreamReader(filename, Encoding.ASCII))
            {
                string line = null;
                int numRecords = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    var properties = line.Split(delimiters);
                    if (line.StartsWith("num"))
                    {
                        //Number of records.
                        numRecords = properties[1].ToInt();
                    }
                    else if (line.StartsWith("rec"))
                    {
                        //Record properties.
                        var node = new GipOgdNode();
                        node.Id = properties[1].ToString().ToInt();
                        node.Longitude = properties[4].ToString().ToDouble();
                        node.Latitude = properties[5].ToString().ToDouble();
                        result.Add(node.Id, node);
                    }
                    // Called for every line, header lines included; until a "num" line has been
                    // read the total passed is 0.
                    OnProgressChanged(result.Count, numRecords);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps link id to link; each record's from and to ids must already be keys of nodes,
        /// otherwise the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, GipOgdLink> ReadLinks(string filename, Dictionary<int, GipOgdNode> nodes)
        {
            var result = new Dictionary<int, GipOgdLink>();
            using (var sr = new StreamReader(filename, Encoding.ASCII))
            {
                int numRecords = 0;
                string line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    var properties = line.Split(delimiters);
                    if (line.StartsWith("num"))
                    {
                        //Number of records.
                        numRecords = properties[1].ToInt();
                    }
                    else if (line.StartsWith("rec"))
                    {
                        //Record properties.
                        //Attribut Id ist in Position 1 (ID_AA)
                        //Attribut z.B. FROM_ in Position 4
                        //Attribut z.B. TO_ in Position 5
                        var link = new GipOgdLink();
                        link.Id = properties[1].ToString().ToInt();
                        var fromId = properties[4].ToString().ToInt();
                        link.FromNode = nodes[fromId];
                        var toId = properties[5].ToString().ToInt();
                        link.ToNode = nodes[toId];
                        // Bit value 4 of fields 14 and 15 marks cars as allowed in each direction:
                        // 6 & 4 = 4 means allowed, 3 & 4 = 0 means not.
                        link.IsAllowedFromToForCars = (properties[14].ToString().ToInt() & 4) == 4;
                        link.IsAllowedToFromForCars = (properties[15].ToString().ToInt() & 4) == 4;
                        // Field 37 is cast to OnewayType, where 0, 1 and 2 name the directions;
                        // the -1 passed to ToInt is the value the enum calls Unknown.
                        link.Oneway = (GipOgdLink.OnewayType)properties[37].ToString().ToInt(-1);
                        link.EdgeId = properties[40].ToString().ToLong(0);
                        result.Add(link.Id, link);

                        OnProgressChanged(result.Count, numRecords);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Liest dieBeschreibende Knoten der Streckenabschnitte (AA aus Oesterreichweiter Geo-Stammetz Graphenintegrationsprojekt)
        /// </summary>
        public void ReadLinkCoordinates(string filename, Dictionary<int, GipOgdLink> links)
        {
            // Appends one point per record to the matching link's Nodes in file order, so each
            // link's points must appear in sequence; records for ids not in links are skipped and
            // not counted for progress.
            using (var sr = new StreamReader(filename, Encoding.ASCII))
            {
                int numRecords = 0;
                int readRecords = 0;
                string line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    var properties = line.Split(delimiters);
                    if (line.StartsWith("num"))
                    {
                        //Number of records.
                        numRecords = properties[1].ToInt();
                    }
                    else if (line.StartsWith("rec"))
                    {
                        //Record properties.
                        //Attribut Id ist in in position 1 (ID_AA)
                        //von Node Attributen kommt der Längengrad in Position 3 vor,  im Attribut zu Position 4
                        //von Node Attributen kommt der Breitengrad in Position 4 vor,  im Attribut zu Position 5
                        var linkId = properties[1].ToString().ToInt();
                        links.TryGetValue(linkId, out var link);
                        if (link != null)
                        {
                            var node = new GipOgdNode();
                            // The point takes the link's id as its Id, so all points of one link
                            // share it.
                            node.Id = properties[1].ToString().ToInt();
                            node.Latitude = properties[4].ToString().ToDouble();
                            node.Longitude = properties[3].ToString().ToDouble();
                            link.Nodes.Add(node);

                            readRecords++;
                            OnProgressChanged(readRecords, numRecords);
                        }
                    }
                }
            }
        }
    }
}
