/*
 * Writes one cluster's collection points to an Excel sheet, one row per point, with address fields
 * and bin counts. Write first gathers the sorted distinct bin volumes, either of the whole cluster
 * or only of the points its route returns. It then adds the columns the configuration enables,
 * plus one column per volume, and fills a DataRowContainer per point using GetBinCount. Finally it
 * copies those containers into DataTable rows and serialises the table. The header constants serve
 * both as column names and as cell keys, so AddColumn and FillRow must get the same flag for each
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ArcRouteClusterExcelExporter
    {
        /// <summary>
        /// Each header text is the name AddColumn gives a column and the key FillRow uses to reach
        /// that column's cell.
        /// </summary>
        private static readonly string SequenceColumnName = "#";
        private static readonly string StreetColumnName = "Straße";
        private static readonly string HousenumberColumnName = "HNr";
        private static readonly string ZipcodeColumnName = "PLZ";
        private static readonly string CityColumnName = "Ort";
        private static readonly string DemandColumnName = "Sammlung";
        private static readonly string SmallBinCountColumnName = "2-Radbehälter";
        private static readonly string LargeBinCountColumnName = "4-Radbehälter";

        /// <summary>
        /// An unsupported ExportClusterOrRoute value throws in the switch before any table is
        /// built, so no file is written.
        /// </summary>
        public void Write(Cluster cluster, string filename, ArcRouteClusterExporterConfiguration configuration)
        {
            // These are the bins of the whole cluster at the set's effective date; each row later
            // filters them down to its own collection point.
            var bins = cluster.GetBins(cluster.Set.EffectiveDate, false);

            var volumes = new List<int>();
            switch (configuration.ExportClusterOrRoute)
            {
                case ArcRouteClusterExporterConfiguration.ClusterOrRoute.Cluster:
                    // The result is sorted and distinct: bins of 240, 120 and 240 give [120, 240].
                    // These become the detail columns in ascending order and the keys that
                    // GetBinCount starts at zero.
                    volumes = cluster.GetBins(cluster.Set.EffectiveDate, false).Select(x => x.Volume).Distinct().OrderBy(v => v).ToList();
                    break;
                case ArcRouteClusterExporterConfiguration.ClusterOrRoute.Route:
                    // Only bins at points the route returns for this scenario and cluster count
                    // here, so volumes that occur only off the route get no column.
                    volumes = cluster
                        .GetBins(cluster.Set.EffectiveDate, false)
                        .Where(b => cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster).Contains(b.CollectionPoint))
                        .Select(v => v.Volume)
                        .Distinct()
                        .OrderBy(v => v)
                        .ToList();
                    break;
                default:
                    throw new Exception("Der Exportmodus '" + configuration.ExportClusterOrRoute + "' wird nicht unterstützt");
            }

            var output = new DataTable();
            AddColumn(output, configuration.ExportSequenceNumber, SequenceColumnName);
            AddColumn(output, configuration.ExportStreet, StreetColumnName);
            AddColumn(output, configuration.ExportHousenumber, HousenumberColumnName);
            AddColumn(output, configuration.ExportZipcode, ZipcodeColumnName);
            AddColumn(output, configuration.ExportCity, CityColumnName);
            AddColumn(output, configuration.ExportDemand, DemandColumnName);
            AddColumn(output, configuration.ExportSmallBinCount, SmallBinCountColumnName);
            AddColumn(output, configuration.ExportLargeBinCount, LargeBinCountColumnName);
            if (configuration.ExportDetailedBinCount)
            {
                foreach (var volume in volumes)
                {
                    // Volume columns are named by the number itself, which is why FillRow below
                    // reaches them with the same volume.ToString().
                    AddColumn(output, true, volume.ToString());
                }
            }

            // Values are first collected per point in containers and only afterwards copied into
            // table rows.
            var dataRows = new List<DataRowContainer>();
            if (configuration.ExportClusterOrRoute == ArcRouteClusterExporterConfiguration.ClusterOrRoute.Cluster)
            {
                foreach (var d in cluster.CollectionPoints)
                {
                    var row = new DataRowContainer();
                    row.Street = d.Address.Street;
                    row.Housenumber = d.Address.Housenumber;
                    row.Zipcode = d.Address.Zipcode;
                    row.City = d.Address.City;
                    row.DetailedBinCount = GetBinCount(volumes, bins.Where(b => b.CollectionPoint == d));
                    // Keys -1 and -2 hold the small and large totals that GetBinCount appends
                    // after the per-volume counts.
                    row.SmallBinCount = row.DetailedBinCount[-1];
                    row.LargeBinCount = row.DetailedBinCount[-2];
                    row.Demand = true;

                    dataRows.Add(row);
                }
            }
            else if (configuration.ExportClusterOrRoute == ArcRouteClusterExporterConfiguration.ClusterOrRoute.Route)
            {
                // In route mode the rows follow the order in which the route returns its
                // collection points.
                foreach (var d in cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster))
                {
                    var row = new DataRowContainer();
                    row.Street = d.Address.Street;
                    row.Housenumber = d.Address.Housenumber;
                    row.Zipcode = d.Address.Zipcode;
                    row.City = d.Address.City;
                    row.DetailedBinCount = GetBinCount(volumes, bins.Where(b => b.CollectionPoint == d));
                    row.SmallBinCount = row.DetailedBinCount[-1];
                    row.LargeBinCount = row.DetailedBinCount[-2];
                    row.Demand = true;

                    dataRows.Add(row);
                }
            }

            foreach (var item in dataRows)
            {
                var row = output.NewRow();
                // The row joins the table before its cells are set; the later writes go to the
                // same DataRow object and still end up in the table.
                output.Rows.Add(row);
                FillRow(row, configuration.ExportStreet, StreetColumnName, item.Street);
                FillRow(row, configuration.ExportHousenumber, HousenumberColumnName, item.Housenumber);
                FillRow(row, configuration.ExportZipcode, ZipcodeColumnName, item.Zipcode);
                FillRow(row, configuration.ExportCity, CityColumnName, item.City);
                FillRow(row, configuration.ExportSmallBinCount, SmallBinCountColumnName, item.SmallBinCount);
                FillRow(row, configuration.ExportLargeBinCount, LargeBinCountColumnName, item.LargeBinCount);
                if (configuration.ExportDetailedBinCount)
                {
                    foreach (var volume in volumes)
                    {
                        // Every volume is a key in DetailedBinCount, because GetBinCount starts
                        // all volumes at zero, so a point without that volume writes 0.
                        FillRow(row, true, volume.ToString(), item.DetailedBinCount[volume].ToString());
                    }
                }
            }

            // The finished table goes to the given file through DataTableExcelSerializer, with 0
            // and "Export" as its further arguments.
            new DataTableExcelSerializer().Write(output, filename, 0, "Export");
        }

        /// <summary>
        /// A text column is added only when the flag is set; DataTable throws on a duplicate column
        /// name.
        /// </summary>
        private void AddColumn(DataTable table, bool add, string columnName)
        {
            if (!add)
            {
                return;
            }

            table.Columns.Add(columnName);
        }

        /// <summary>
        /// The value is stored as text, and only when the flag is set; writing to a column that was
        /// never added would make the DataRow indexer throw.
        /// </summary>
        private void FillRow(DataRow row, bool fill, string columnName, object value)
        {
            if (!fill)
            {
                return;
            }

            row[columnName] = value.ToString();
        }

        /// <summary>
        /// Counts bins per volume and also splits them into small (volume at or below
        /// SmallVatVolumeThreshold) and large. Example: volumes [120, 240, 1100] with threshold 240
        /// and bins 120, 240, 1100 give {120:1, 240:1, 1100:1, -1:2, -2:1}.
        /// </summary>
        private Dictionary<int, int> GetBinCount(List<int> volumes, IEnumerable<CollectionVat> bins)
        {
            var result = new Dictionary<int, int>();

            foreach (var v in volumes)
            {
                result.Add(v, 0);
            }

            var small = 0;
            var large = 0;
            foreach (var item in bins)
            {
                // Each bin's volume must already be a key. Here it is, because the bins passed in
                // come from the same points whose volumes were collected in Write.
                result[item.Volume]++;
                if (item.Volume <= zalnetec.awm.Configuration.PrisatraLibraryConfiguration.Instance.CollectionVats.SmallVatVolumeThreshold)
                {
                    small++;
                }
                else
                {
                    large++;
                }
            }

            // The totals are added under negative keys after the loop, which keeps them apart from
            // the volume keys that the detail columns read.
            result.Add(-1, small);
            result.Add(-2, large);

            return result;
        }

        /// <summary>
        /// Holds one point's values until they are written into a table row; Write sets Demand to
        /// true for every point.
        /// </summary>
        private class DataRowContainer
        {
            public string Street { get; set;   }
            public string Housenumber { get; set; }
            public string Zipcode { get; set; }
            public string City { get; set; }
            public int SmallBinCount { get; set; }
            public int LargeBinCount { get; set; }
            public Dictionary<int, int> DetailedBinCount { get; set; }
            public bool Demand { get; set;  }
        }
    }
}
