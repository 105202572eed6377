/*
 * Writes address lists of one cluster to text files, overwriting them, in the system default
 * encoding. Write turns every collection point into a one-number address range and lets Unite
 * merge consecutive house numbers per street and city. It then orders the ranges by city, street
 * and first number and writes "City;Street;From;To" lines. WriteStreetAndHousenumbers instead
 * writes the cluster name, a blank line and one line per street listing its raw house number
 * strings in natural order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterAddressListExporter
    {
        public void Write(string filename, Cluster c)
        {
            List<StreetHousenumberCity> allAddresses = new List<StreetHousenumberCity>();

            foreach (Waste.CollectionPoints.CollectionPoint p in c.CollectionPoints)
            {
                allAddresses.Add(StreetHousenumberCity.From(p));
            }

            // Unite's result is not in address order, so the OrderBy that follows is what sets the
            // output order.
            allAddresses = Unite(allAddresses).ToList();
            allAddresses = allAddresses.OrderBy(e => e.City)
                .ThenBy(e => e.Street)
                .ThenBy(e => e.FromHousenumber)
                .ToList();

            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename, false, Encoding.Default))
            {
                foreach (StreetHousenumberCity s in allAddresses)
                {
                    writer.WriteLine(String.Format("{0};{1};{2};{3}", s.City, s.Street, s.FromHousenumber, s.ToHousenumber));
                }
            }
        }

        /// <summary>
        /// Vereinigt je Straße und Gemeinde zusammenhängende Hausnummern
        /// </summary>
        private IEnumerable<StreetHousenumberCity> Unite(IEnumerable<StreetHousenumberCity> entries)
        {
            // Keys compare by StreetCity.Equals, so entries with the same city and street,
            // including null ones, land in the same bucket.
            Dictionary<StreetCity, List<StreetHousenumberCity>> dict = new Dictionary<StreetCity, List<StreetHousenumberCity>>();

            //  Sammle die Einträge jeweils nach Straße/Gemeinde
            List<StreetHousenumberCity> result = new List<StreetHousenumberCity>();
            foreach (StreetHousenumberCity s in entries)
            {
                StreetCity x = new StreetCity();
                x.City = s.City;
                x.Street = s.Street;
                if (!dict.ContainsKey(x))
                {
                    dict.Add(x, new List<StreetHousenumberCity>());
                }

                // Contains uses StreetHousenumberCity.Equals over all four fields, so two points
                // with the same converted house number on the same street collapse into one entry.
                if (!dict[x].Contains(s))
                {
                    dict[x].Add(s);
                }
            }

            //  Sortiere die einzelnen Straßen und vereinige zusammenhängende 
            foreach (StreetCity k in dict.Keys)
            {
                List<StreetHousenumberCity> list = new List<StreetHousenumberCity>(dict[k]);
                list.Sort((x, y) => x.FromHousenumber.CompareTo(y.FromHousenumber));

                List<StreetHousenumberCity> compressed = new List<StreetHousenumberCity>();
                // A bucket is created only when an entry is added to it, so every list holds at
                // least one entry and First never meets an empty list.
                compressed.Add(list.First());
                for (int i = 1; i < list.Count; ++i)
                {
                    // Example: numbers 1, 2, 3 and 5 start with 1-1. Then 2 extends it to 1-2 and
                    // 3 to 1-3, while 5 is not 4, so it starts 5-5. The output is the rows 1-3 and
                    // 5-5.
                    if (list[i].FromHousenumber == compressed.Last().ToHousenumber + 1)
                    {
                        // This changes the entry object itself, which is the same instance held in
                        // the bucket and in the caller's list.
                        compressed.Last().ToHousenumber = list[i].ToHousenumber;
                    }
                    else
                    {
                        compressed.Add(list[i]);
                    }
                }
                result.AddRange(compressed);
            }

            // Sort uses CompareTo, which compares hash codes, so this order follows no address
            // field.
            result.Sort();
            return result;
        }


        public void WriteStreetAndHousenumbers(string filename, Cluster cluster)
        {
            // Unlike Write, nothing is merged or deduplicated here: every collection point adds
            // its house number string as it is.
            Dictionary<StreetCity, List<string>> dict = new Dictionary<StreetCity, List<string>>();

            foreach (Waste.CollectionPoints.CollectionPoint collectionPoint in cluster.CollectionPoints)
            {
                StreetCity city = new StreetCity();
                city.City = collectionPoint.Address.City;
                city.Street = collectionPoint.Address.Street;

                if (!dict.ContainsKey(city))
                {
                    dict.Add(city, new List<string>());
                }

                dict[city].Add(collectionPoint.Address.Housenumber);
            }


            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filename, false, Encoding.Default))
            {
                writer.WriteLine(cluster.Name);
                writer.WriteLine();


                foreach (StreetCity city in dict.Keys.OrderBy(x => x.City).ThenBy(x => x.Street))
                {
                    StringBuilder builder = new StringBuilder();
                    // Each line starts with the street only, since the city serves just for
                    // grouping and ordering. The same street name in two cities therefore gives
                    // two lines that look alike. Every number is followed by a space, so each line
                    // ends with one.
                    builder.Append(city.Street + " ");

                    foreach (String housenumber in dict[city].OrderBy(h => h, new zalnetec.awm.Data.NaturalSortComparer<String>(true)))
                    {
                        builder.Append(housenumber + " ");
                    }
                    writer.WriteLine(builder.ToString());
                }
            }
        }
    }
}
