/*
 * Turns a map from clusters to their computed parameters into a table with one row per cluster and
 * writes it as an Excel sheet named "Parameter". Street length and point count come from the
 * cluster itself; every other figure comes from its ClusterParameters entry.
 */
using Zalnetec.Library.Serialization;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace zalnetec.awm.Planning.Clustering.Analysis.Parameters
{
    public class ClusterParameterSerializer
    {
        public void Write(string filename, Dictionary<Cluster, ClusterParameters> clusters)
        {
            // No column is given a data type, so each keeps the DataTable default of string and
            // the numbers below are stored as text.
            DataTable dt = new DataTable();
            dt.Columns.Add("Tour");
            dt.Columns.Add("Sammelstellen");
            dt.Columns.Add("Sammelstellen (/km)");
            dt.Columns.Add("Sammelstellen (/km²)");
            dt.Columns.Add("Streckennetz (km)");
            dt.Columns.Add("Durchschn. Sammelstellenabstand (m)");
            dt.Columns.Add("Autobahn (km)");
            dt.Columns.Add("Klassifzierung");
            dt.Columns.Add("Sammelgeschwindigkeit (km/h)");
            dt.Columns.Add("Fahrgeschwindigkeit (km/h)");

            // Rows follow the dictionary's enumeration order, and an empty dictionary yields a
            // sheet with headers only.
            foreach (Cluster cluster in clusters.Keys)
            {
                var dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["Tour"] = cluster.Tour.Name;
                dr["Sammelstellen"] = cluster.CollectionPoints.Count();
                // Per-kilometre density keeps three decimals, so 0.12345 becomes 0.123; the other
                // measures are rounded to one decimal.
                dr["Sammelstellen (/km)"] = System.Math.Round(clusters[cluster].PointsPerKilometer, 3);
                dr["Sammelstellen (/km²)"] = System.Math.Round(clusters[cluster].PointsPerSquareKilometer, 1);
                dr["Streckennetz (km)"] = System.Math.Round(cluster.GetStreetLength(), 1);
                dr["Durchschn. Sammelstellenabstand (m)"] = System.Math.Round(clusters[cluster].AverageCollectionPointDistance, 1);
                dr["Autobahn (km)"] = System.Math.Round(clusters[cluster].HighwayKilometersInRoute, 1);
                dr["Klassifzierung"] = clusters[cluster].ClassificationName;
                dr["Sammelgeschwindigkeit (km/h)"] = System.Math.Round(clusters[cluster].AvgSpeedCollection, 1);
                dr["Fahrgeschwindigkeit (km/h)"] = System.Math.Round(clusters[cluster].AvgSpeedConnection, 1);
            }

            new DataTableExcelSerializer().Write(dt, filename, 0, "Parameter");
        }
    }
}
