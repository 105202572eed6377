/*
 * Writes a sorted list of distinct names from one cluster to a text file, overwriting it, in the
 * system default encoding. Street names come from the cluster's arcs, and "city;street" pairs come
 * from its collection points.
 */
using System.Collections.Generic;
using System.IO;

namespace zalnetec.awm.Planning.Clustering
{
    public class ClusterSerializer
    {
        public void WriteStreetnames(string filename, Cluster cluster)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Default))
            {
                // Holds street names, not cities; names are kept unique with a linear Contains
                // check, and empty or null streets are skipped.
                List<string> cityList = new List<string>();

                foreach (Transport.RoadNetworks.Arc arc in cluster.GetArcs())
                {
                    if (!string.IsNullOrEmpty(arc.Address.Street))
                    {
                        if (!cityList.Contains(arc.Address.Street))
                        {
                            cityList.Add(arc.Address.Street);
                        }
                    }
                }

                // Sorts with the default string comparison of the current culture.
                cityList.Sort();

                foreach (string s in cityList)
                {
                    // Each street is written as one line that ends in a semicolon, for example
                    // "Hauptstraße;".
                    writer.WriteLine(string.Format("{0};", s));
                }
            }
        }

        public void WriteCityAndStreetNames(string filename, Cluster cluster)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Default))
            {
                List<string> cityList = new List<string>();

                foreach(Waste.CollectionPoints.CollectionPoint cp in cluster.CollectionPoints)
                {
                    // Pairs are compared as whole strings, so the same street in two cities gives
                    // two lines.
                    string s = string.Format("{0};{1}", cp.Address.City, cp.Address.Street);

                    if (!string.IsNullOrEmpty(s))
                    {
                        if (!cityList.Contains(s))
                        {
                            cityList.Add(s);
                        }
                    }
                }

                cityList.Sort();

                foreach (string s in cityList)
                {
                    writer.WriteLine(s);
                }
            }
        }
    }
}
