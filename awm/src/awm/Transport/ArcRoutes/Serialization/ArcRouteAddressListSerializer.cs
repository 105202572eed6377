using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Serialization;
using System.Data;

namespace zalnetec.awm.Transport.ArcRoutes.Serialization
{
    /// <summary>
    /// Writes the collection points of a cluster in the order its route collects them, with their
    /// addresses.
    /// </summary>
    public class ArcRouteAddressListSerializer
    {
        public void WriteXlsx(Cluster cluster, Scenario scenario, string filename)
        {
            new DataTableExcelSerializer().Write(CreateTable(cluster, scenario), filename, 0, "Adressliste");
        }

        public void WriteCsv(Cluster cluster, Scenario scenario, string filename)
        {
            new DataTableCsvSerializer().Write(CreateTable(cluster, scenario), filename, ";");
        }

        private DataTable CreateTable(Cluster cluster, Scenario scenario)
        {
            var table = new DataTable("Adressliste");
            table.Columns.Add("Nr.", typeof(int));
            table.Columns.Add("Sammelstelle", typeof(string));
            table.Columns.Add("Straße", typeof(string));
            table.Columns.Add("Hausnummer", typeof(string));
            table.Columns.Add("PLZ", typeof(string));
            table.Columns.Add("Ort", typeof(string));

            if (cluster.Route != null)
            {
                foreach (var cp in cluster.Route.GetCollectionPoints(scenario, cluster))
                {
                    table.Rows.Add(table.Rows.Count + 1, cp.Name, cp.Address?.Street, cp.Address?.Housenumber, cp.Address?.Zipcode, cp.Address?.City);
                }
            }
            return table;
        }
    }
}
