/*
 * Writes semicolon-separated text that lists, per address, the names of the clusters whose
 * collection points sit there. GetStreetClusterMap builds the address-to-clusters map, which both
 * public methods pass to WriteStreetClusterMap. GetStreetsInMultipleClusters first empties the
 * lists of addresses that belong to only one cluster (or only one group), and the writer skips
 * empty lists.
 */
using Zalnetec.Library.Extensions;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterAssignmentExporter
    {
        public void GetStreetsInMultipleClusters(IEnumerable<Cluster> clusters, string filename, bool checkGroups = false)
        {
            var map = GetStreetClusterMap(clusters);
            // Clearing a list's contents while looping over Keys is allowed because the dictionary
            // itself is not changed. With checkGroups, an address in clusters A and B of the same
            // group is cleared; without it, only addresses in a single cluster are cleared.
            if (checkGroups)
            {
                foreach (AddressInformation address in map.Keys)
                {
                    if (map[address].Select(c => c.GroupName).Distinct().Count() == 1)
                    {
                        map[address].Clear();
                    }
                }
            }
            else
            {
                foreach (AddressInformation address in map.Keys)
                {
                    if (map[address].Count == 1)
                    {
                        map[address].Clear();
                    }
                }
            }
            WriteStreetClusterMap(filename, map);
        }

        private static void WriteStreetClusterMap(string filename, Dictionary<AddressInformation, List<Cluster>> map)
        {
            List<Tuple<AddressInformation, List<Cluster>>> entries = new List<Tuple<AddressInformation, List<Cluster>>>();
            foreach (AddressInformation address in map.Keys)
            {
                entries.Add(new Tuple<AddressInformation, List<Cluster>>(address, map[address]));
            }
            // Sorting uses the house number, but only city and street are written, so one street
            // can produce several identical-looking lines.
            entries = entries.OrderBy(a => a.Item1.City).ThenBy(a => a.Item1.Street).ThenBy(a => a.Item1.Housenumber).ToList();

            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.Default))
            {
                sw.WriteLine("Ort;Straße;Cluster");
                foreach (var entry in entries)
                {
                    if (entry.Item2.Count > 0)
                    {
                        // Cluster names are sorted and each goes into its own field after the
                        // street, so lines can have different field counts.
                        sw.WriteLine(string.Format("{0};{1};{2}",
                            entry.Item1.City,
                            entry.Item1.Street,
                            string.Join(";", entry.Item2.Select(c => c.Name).OrderBy(n => n))));
                    }
                }
            }
        }

        private static Dictionary<AddressInformation, List<Cluster>> GetStreetClusterMap(IEnumerable<Cluster> clusters)
        {
            var map = new Dictionary<AddressInformation, List<Cluster>>();
            foreach (Cluster cluster in clusters)
            {
                // Distinct keeps one entry per address within a cluster, so a cluster appears at
                // most once in any address's list.
                foreach (AddressInformation address in cluster.CollectionPoints.Select(cp => cp.Address).Distinct())
                {
                    if (!map.ContainsKey(address))
                    {
                        map.Add(address, new List<Cluster>());
                    }
                    map[address].Add(cluster);
                }
            }
            return map;
        }

        /// <summary>
        /// Writes the map unfiltered, so every address with at least one cluster gets a line.
        /// </summary>
        public void WriteFullAssignmentTable(IEnumerable<Cluster> clusters, string filename)
        {
            var map = GetStreetClusterMap(clusters);
            WriteStreetClusterMap(filename, map);
        }
    }
}
