/*
 * Builds a spreadsheet with one row per collection point. Each row shows how many vats of each
 * volume the point has and every cluster, across all given cluster sets, that contains it. Write
 * first makes one pass that gathers the point-to-clusters map, the highest cluster count of any
 * point and the set of vat volumes. Those values fix the column layout before any row is filled.
 * The rows are then sorted by address, filled in and handed to the Excel serializer, whose
 * progress events are forwarded through the same progress reporting as the row loop.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterAddressTourMappingExporter : Verbose
    {
        private const string columnStreet = "Straße";
        private const string columnHousenumber = "Hausnummer";
        private const string columnZipcode = "PLZ";
        private const string columnDistrict = "Ortsteil";
        private const string columnCity = "Stadt";
        private const string columnCountry = "Land";
        private const string columnTourPrefix = "Tour";

        public ClusterAddressTourMappingExporter()
            : base(false)
        {
        }

        public void Write(IEnumerable<ClusterSet> clusterings, string filename)
        {
            this.OnMessageAnnounced("Erstelle Zuordnungstabelle für Sammelstellen...");

            // The highest per-point cluster count becomes the number of tour columns; for example,
            // if one point lies in three clusters and every other point in one, three tour columns
            // are created.
            int maxClusterCount = 0;
            HashSet<int> volumes = new HashSet<int>();
            var map = new Dictionary<CollectionPoint, List<Cluster>>();
            foreach (ClusterSet t in clusterings)
            {
                foreach (Cluster c in t.Clusters)
                {
                    foreach (CollectionPoint cp in c.CollectionPoints)
                    {
                        // Each point gets one list the first time it is seen; the Contains check
                        // below keeps a cluster from being listed twice for the same point.
                        if (!map.ContainsKey(cp))
                        {
                            map.Add(cp, new List<Cluster>());
                        }
                        if (!map[cp].Contains(c))
                        {
                            map[cp].Add(c);
                        }
                        maxClusterCount = Math.Max(maxClusterCount, map[cp].Count);

                        // Collects every vat volume seen at any point, so each distinct volume
                        // gets exactly one column.
                        foreach (int vol in cp.Vats.Select(v => v.Volume).Distinct())
                        {
                            if (!volumes.Contains(vol))
                            {
                                volumes.Add(vol);
                            }
                        }
                    }
                }
            }

            this.OnMessageAnnounced("Bereite Excel-Tabelle vor...");
            // Rows are ordered by city, then street, then house number without its suffix, then
            // the suffix.
            List<CollectionPoint> orderedCollectionPoints = map.Keys.ToList().OrderBy(cp => cp.Address.City).ThenBy(cp => cp.Address.Street).ThenBy(cp => cp.Address.HousenumberWithoutSubnumber).ThenBy(cp => cp.Address.HousenumberSubnumber).ToList();

            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn(columnStreet, typeof(string)));
            table.Columns.Add(new DataColumn(columnHousenumber, typeof(string)));
            table.Columns.Add(new DataColumn(columnZipcode, typeof(string)));
            table.Columns.Add(new DataColumn(columnDistrict, typeof(string)));
            table.Columns.Add(new DataColumn(columnCity, typeof(string)));
            table.Columns.Add(new DataColumn(columnCountry, typeof(string)));

            // Volume columns are named by the volume number and added in ascending order, for
            // example 120, 240, 1100.
            var allVolumes = volumes.ToList();
            allVolumes.Sort();
            foreach (int vol in allVolumes)
            {
                table.Columns.Add(new DataColumn(vol.ToString(), typeof(string)));
            }
            for (int i = 0; i < maxClusterCount; i++)
            {
                table.Columns.Add(new DataColumn(GetTourColumnName(i), typeof(string)));
            }

            for (int i = 0; i < orderedCollectionPoints.Count; i++)
            {
                CollectionPoint cp = orderedCollectionPoints[i];
                DataRow newRow = table.NewRow();
                newRow[columnStreet] = cp.Address.Street;
                newRow[columnHousenumber] = cp.Address.Housenumber;
                newRow[columnZipcode] = cp.Address.Zipcode;
                newRow[columnDistrict] = cp.Address.District;
                newRow[columnCity] = cp.Address.City;
                newRow[columnCountry] = zalnetec.awm.Geographic.Addresses.CountryNames.ToString(cp.Address.Country);
                // Every volume column is filled for every row, so a point without vats of that
                // volume gets "0". Looping over the unsorted set is fine because cells are
                // addressed by column name.
                foreach (int vol in volumes)
                {
                    newRow[vol.ToString()] = cp.Vats.Count(vat => vat.Volume == vol).ToString();
                }
                List<Cluster> allClusters = map[cp];

                // Cells read "set name / cluster name"; tour columns beyond this point's cluster
                // count stay empty.
                for (int j = 0; j < allClusters.Count; j++)
                {
                    newRow[GetTourColumnName(j)] = string.Format("{0} / {1}", allClusters[j].Set.Name, allClusters[j].Name);
                }
                table.Rows.Add(newRow);
                this.OnProgressChanged(i, orderedCollectionPoints.Count, true);
            }

            this.OnMessageAnnounced("Excel-Tabelle wird erstellt...");
            DataTableExcelSerializer serializer = new DataTableExcelSerializer();
            // Forwards the serializer's progress so the caller keeps getting updates while the
            // file itself is being written.
            serializer.ProgressChanged += serializer_ProgressChanged;
            serializer.Write(table, filename, 0, "Tourzuordnungen");
            this.OnFinished("Die Excel-Datei wurde erfolgreich erstellt!");
        }

        void serializer_ProgressChanged(object sender, int data)
        {
            this.OnProgressChanged(data);
        }

        /// <summary>
        /// Column names are 1-based: index 0 gives "Tour 1", which keeps the creating loop and the
        /// filling loop in step.
        /// </summary>
        private string GetTourColumnName(int index)
        {
            return string.Format("Tour {0}", index + 1);
        }
    }
}
