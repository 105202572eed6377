/*
 * Counts collection points per tour and city and writes the counts to Excel, with one row per city
 * and one column per tour. Clusters that share a tour add to the same column.
 */
using zalnetec.awm.Planning.Tours;
using System.Collections.Generic;
using System.Data;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterCityCountMatrixExporter
    {
        public void Write(string filename, IEnumerable<Cluster> clusters)
        {
            // Example: cluster A on tour T has 3 points in X and 1 in Y, and cluster B on T has 2
            // in X. Together they give T the counts X=5 and Y=1.
            var matrix = new Dictionary<Tour, Dictionary<string, int>>();
            var cities = new HashSet<string>();


            foreach (Cluster cluster in clusters)
            {
                if(!matrix.ContainsKey(cluster.Tour))
                {
                    matrix.Add(cluster.Tour, new Dictionary<string, int>());
                }

                foreach(Waste.CollectionPoints.CollectionPoint collectionPoint in cluster.CollectionPoints)
                {
                    if(!matrix[cluster.Tour].ContainsKey(collectionPoint.Address.City))
                    {
                        // The HashSet drops cities already seen under another tour, so each city
                        // gets one row.
                        cities.Add(collectionPoint.Address.City);
                        matrix[cluster.Tour].Add(collectionPoint.Address.City, 0);
                    }

                    matrix[cluster.Tour][collectionPoint.Address.City]++;
                }
            }

            //  Export to datatable and write to Excel
            var table = new DataTable();
            table.TableName = "Sammelstellen pro Tour";
            table.Columns.Add("Gemeinde");
            // Columns are named by tour name, so two tours with the same name, or a tour named
            // "Gemeinde", make Columns.Add throw.
            foreach(Tour tour in matrix.Keys)
            {
                table.Columns.Add(tour.Name);
            }

            // Rows follow the HashSet's enumeration order and are not sorted.
            foreach(string city in cities)
            {
                var row = table.NewRow();
                table.Rows.Add(row);

                row["Gemeinde"] = city;
                foreach(Tour tour in matrix.Keys)
                {
                    // A cell stays empty where a tour has no collection point in that city.
                    if(matrix[tour].ContainsKey(city))
                    {
                        row[tour.Name] = matrix[tour][city].ToString();
                    }
                }
            }


            var serializer = new Zalnetec.Library.Serialization.DataTableExcelSerializer();
            serializer.Write(table, filename, 0, "Sammelstellen pro Gemeinde");
        }
    }
}
