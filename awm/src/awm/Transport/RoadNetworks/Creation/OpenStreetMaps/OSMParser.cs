/*
 * Turns an OSM XML document into a DataSet of road ways and an index from each node to the ways
 * that use it. Parse first records node elements in a table keyed by ID. For each way element it
 * then collects the referenced nodes and decides from the tags whether the way is a road. The two
 * static lists filled in the static constructor name the highway values and the keys that exclude
 * a way. Only ways that are kept reach DataSet.Ways and NodeInWays.
 */
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class OSMParser
    {
        #region Members
        /// <summary>
        /// Highway values that drop a way, e.g. highway=footway or highway=track.
        /// </summary>
        static IList<string> ignoredHighwayTagValues;
        /// <summary>
        /// Keys that drop a way whatever their value, so area=no drops it too.
        /// </summary>
        static IList<string> ignoredWayTags;
        #endregion //Members

        #region Constructor
        static OSMParser()
        {
            ignoredHighwayTagValues = new List<string>();
            ignoredHighwayTagValues.Add("path");
            ignoredHighwayTagValues.Add("cycleway");
            ignoredHighwayTagValues.Add("footway");
            ignoredHighwayTagValues.Add("bridleway");
            ignoredHighwayTagValues.Add("byway");
            ignoredHighwayTagValues.Add("steps");
            ignoredHighwayTagValues.Add("track");
            ignoredHighwayTagValues.Add("raceway");
            ignoredWayTags = new List<string>();
            ignoredWayTags.Add("area");
        }
        #endregion //Constructor

        #region Methods
        /// <summary>
        /// Exact, case-sensitive match through List.Contains, so "Footway" is not ignored.
        /// </summary>
        private bool IsIgnoredHighwayTagValue(string highwayTag)
        {
            return ignoredHighwayTagValues.Contains(highwayTag);
        }

        private bool IsIgnoredWayTag(string wayTag)
        {
            return ignoredWayTags.Contains(wayTag);
        }

        /// <summary>
        /// Ways can only use nodes that appear before them in the document, because each reference
        /// is looked up when its way is read.
        /// </summary>
        public DataSet Parse(XmlDocument osmData)
        {
            IDictionary<long, OSMNode> nodes = new Dictionary<long, OSMNode>();
            DataSet dataSet = new DataSet();
            // Iterates the children of the osm root element, wherever it sits among the document's
            // top-level nodes.
            foreach (XmlNode node in osmData.DocumentElement)
            {
                string name = node.Name;
                if (name.Equals("node"))
                {
                    OSMNode newNode = new OSMNode();
                    // A missing id, lat or lon attribute or an unparsable number throws; a
                    // repeated node ID makes Dictionary.Add throw.
                    newNode.ID = Convert.ToInt64(node.Attributes["id"].Value);
                    // Invariant culture parses a value such as 48.1 the same way on every machine
                    // locale.
                    newNode.Latitude = Convert.ToDouble(node.Attributes["lat"].Value, CultureInfo.InvariantCulture);
                    newNode.Longitude = Convert.ToDouble(node.Attributes["lon"].Value, CultureInfo.InvariantCulture);
                    nodes.Add(newNode.ID, newNode);
                    continue;
                }
                if (name.Equals("way"))
                {
                    Way newWay = new Way();
                    newWay.ID = Convert.ToInt64(node.Attributes["id"].Value);
                    // A way is kept only after a highway tag sets skipWay to false and no later
                    // tag sets it back.
                    bool skipWay = true;
                    foreach (XmlNode subNode in node.ChildNodes)
                    {
                        if (subNode.Name.Equals("nd"))
                        {
                            long nodeRef = Convert.ToInt64(subNode.Attributes["ref"].Value);
                            // An unknown reference is logged and skipped, and the way is kept with
                            // fewer nodes.
                            if (nodes.ContainsKey(nodeRef))
                            {
                                newWay.Nodes.Add(nodes[nodeRef]);
                                continue;
                            }
                            else
                            {
                                Console.WriteLine("node reference not found!");
                                continue;
                            }
                        }
                        if (subNode.Name.Equals("tag"))
                        {
                            // break stops reading the remaining children, including later nd
                            // elements, but the way is dropped anyway.
                            if (IsIgnoredWayTag(subNode.Attributes["k"].Value))
                            {
                                skipWay = true;
                                break;
                            }
                            if (subNode.Attributes["k"].Value.Equals("name"))
                            {
                                newWay.Name = subNode.Attributes["v"].Value;
                                continue;
                            }
                            if (subNode.Attributes["k"].Value.Equals("oneway"))
                            {
                                // Only the exact value "yes" sets true; "1", "true" or "no" all
                                // give false.
                                newWay.Oneway = subNode.Attributes["v"].Value == "yes" ? true : false;
                                continue;
                            }
                            // Any building key drops the way, even after a highway tag has been
                            // seen.
                            if (subNode.Attributes["k"].Value.Equals("building"))
                            {
                                skipWay = true;
                                break;
                            }

                            // With highway=residential the way is kept, and with highway=track it
                            // is dropped. A way with no highway tag is never kept.
                            if (subNode.Attributes["k"].Value.Equals("highway"))
                            {
                                skipWay = false;
                                string highwayTagValue = subNode.Attributes["v"].Value;
                                if (IsIgnoredHighwayTagValue(highwayTagValue))
                                {
                                    skipWay = true;
                                    break;
                                }
                            }
                        }
                    }
                    // The OSMNode instance from the node table is shared, so each node collects
                    // every kept way that references it.
                    if (!skipWay)
                    {
                        dataSet.Ways.Add(newWay);
                        foreach (INode currentNode in newWay.Nodes)
                        {
                            if (!dataSet.NodeInWays.ContainsKey(currentNode))
                            {
                                dataSet.NodeInWays.Add(currentNode, new List<Way>());
                            }
                            // A closed way lists its first node twice, so that way is added twice
                            // to that node's list.
                            dataSet.NodeInWays[currentNode].Add(newWay);
                        }
                    }
                }
            }
            return dataSet;
        }
        #endregion //Methods
    }
}
