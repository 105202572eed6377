/*
 * Builds GeographicRegion outlines from an OSM XML file without any network access. Nodes are read
 * into a map of id to LatLon and ways into lists of node ids, and then the way members of each
 * relation are chained end to end into outlines. Each chain becomes one entry in the returned
 * list, so one relation can yield several regions, and the regions of all relations come back in a
 * single list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Zennetia.SyraLor;
using Zalnetec.Library.Data;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Geographic.Regions;
using System.Data;
using System.Xml;

namespace zalnetec.awm.Gis.OpenStreetMaps
{
    public class OSMRelationImporter
    {

        public List<GeographicRegion> ReadArea(string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);

            Dictionary<string, LatLon> Nodes = new Dictionary<string, LatLon>();

            foreach(XmlNode n in doc.GetElementsByTagName("node"))
            {
                string  id=n.Attributes["id"].InnerText;
                double lat = n.Attributes["lat"].InnerText.ToDouble();
                double lon = n.Attributes["lon"].InnerText.ToDouble();
                // A node id that occurs twice makes Add throw and stops the whole read.
                Nodes.Add(id, new LatLon(lat, lon));
            }

            Dictionary<string, List<string>> Ways = new Dictionary<string, List<string>>();

            foreach (XmlNode w in doc.GetElementsByTagName("way"))
            {
                string id = w.Attributes["id"].InnerText;
                Ways.Add(id, new List<string>());
                foreach (XmlNode n in w.ChildNodes)
                {
                    if (n.Name.Equals("nd"))
                    {
                        string nd = n.Attributes["ref"].InnerText;
                        Ways[id].Add(nd);
                    }
                }
                
            }

            List<GeographicRegion> regions = new List<GeographicRegion>();

            foreach (XmlNode r in doc.GetElementsByTagName("relation"))
            {
                List<string> Members = new List<string>();
                foreach (XmlNode m in r.ChildNodes)
                {
                    // Only way members count; node and relation members are ignored.
                    if (m.Name.Equals("member") && m.Attributes["type"].InnerText=="way")
                    {
                        Members.Add(m.Attributes["ref"].InnerText);
                    }
                }

                List<GeographicRegion> wayRegions = new List<GeographicRegion>();
                // Maps each end node id to every way that starts or ends there; a closed way is
                // listed twice under the same key.
                Dictionary<string, List<GeographicRegion>> Joins = new Dictionary<string, List<GeographicRegion>>();
                Dictionary<GeographicRegion, string> joinsEnd = new Dictionary<GeographicRegion, string>();
                Dictionary<GeographicRegion, string> joinsStart = new Dictionary<GeographicRegion, string>();
                foreach (string mem in Members)
                {
                    GeographicRegion w = new GeographicRegion() { Name = wayRegions.Count.ToString() };
                    // A member way that is not in the file makes the Ways lookup throw.
                    if(!Joins.ContainsKey(Ways[mem].First()))
                    {
                        Joins[Ways[mem].First()] = new List<GeographicRegion>();
                    }
                    Joins[Ways[mem].First()].Add(w);
                    
                    if (!Joins.ContainsKey(Ways[mem].Last()))
                    {
                        Joins[Ways[mem].Last()] = new List<GeographicRegion>();
                    }
                    Joins[Ways[mem].Last()].Add(w);

                    joinsStart.Add(w, Ways[mem].First());
                    joinsEnd.Add(w, Ways[mem].Last());

                    foreach (string id in Ways[mem])
                    {
                        w.Add(Nodes[id]);
                    }
                    wayRegions.Add(w);
                }

                // Each pass takes the first unused way and grows one outline from it until no
                // unused way touches either end; the next pass starts a new outline.
                while (wayRegions.Count > 0)
                {
                    GeographicRegion reg = new GeographicRegion();
                    GeographicRegion start = wayRegions.First();
                    reg.Add(start);
                    wayRegions.RemoveAt(0);
                    bool reverse = false;
                    // first is the outline's other end, the node the first way starts at.
                    string first = joinsStart[start];
                    while (wayRegions.Count>0)
                    {
                        GeographicRegion cont = null;
                        // key1 is the current loose end: the last way's end node, or its start
                        // node if that way was flipped.
                        string key1 = reverse ? joinsStart[start] : joinsEnd[start];
                        string key2 = first;
                        cont = Joins[key1].Where<GeographicRegion>(x => wayRegions.Contains(x)).FirstOrDefault();
                        if (cont == null)
                        {
                            cont = Joins[key2].Where<GeographicRegion>(x => wayRegions.Contains(x)).FirstOrDefault();
                            if (cont == null)
                            {
                                break;
                            }
                            // cont meets the outline's other end: the outline is turned round so
                            // that end comes last and cont is judged against it.
                            first = key1;
                            key1 = key2;
                            reg = new GeographicRegion() { reg.Reverse() };
                        }
                        // Example: the outline ends at n2 and cont runs n3→n2; since n2 is not
                        // cont's start, reverse is true, cont is flipped to n2→n3 and the next
                        // key1 becomes n3, its original start.
                        reverse = (key1 != joinsStart[cont]);
                        start = cont; 
                        wayRegions.Remove(cont);

                        if (reverse)
                        {
                            cont = new GeographicRegion() { cont.Reverse() };
                        }
                        reg.Add(cont);
                    }
                    regions.Add(reg);
                }
            }

            return regions;
        }

    }
}
