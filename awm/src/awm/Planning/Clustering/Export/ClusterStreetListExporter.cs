/*
 * Writes the distinct city and street pairs of a cluster's arcs to a text file as sorted
 * "City;Street" lines, in the system default encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterStreetListExporter
    {
        public void Write(string filename, Cluster cluster)
        {
            List<StreetCity> streetCities = new List<StreetCity>();

            foreach (Transport.RoadNetworks.Arc arc in cluster.GetArcs())
            {
                StreetCity streetCity = new StreetCity();
                streetCity.City = arc.Address.City;
                streetCity.Street = arc.Address.Street;

                // Contains uses StreetCity.Equals, which also accepts a null city or street.
                if (!streetCities.Contains(streetCity))
                {
                    streetCities.Add(streetCity);
                }
            }

            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename, false, Encoding.Default))
            {
                // Sort uses StreetCity.CompareTo on city and street joined together, so lines
                // group by city first.
                streetCities.Sort();
                foreach (StreetCity s in streetCities)
                {
                    writer.WriteLine(String.Format("{0};{1}", s.City, s.Street));
                }
            }
        }
    }
}
