/*
 * Exports the collection points on a cluster's route, with their vats grouped by volume and
 * collections per year, to Excel or CSV. Write checks that a route exists, builds the table
 * through CreateDataTable and picks the serializer by file extension.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterRouteCollectionPointAndVatExporter
    {
        public void Write(string filename, Cluster c)
        {
            // Without a route there are no points to list, so the user gets an error naming the
            // tour.
            if (c.Route == null)
            {
                throw new UserErrorException("Das Abfuhrgebiet '" + c.Tour.Name + "' hat keine Route!");
            }

            DataTable table = CreateDataTable(c);

            string ext = Path.GetExtension(filename);
            // The extension comparison is exact and case-sensitive, so ".XLSX" ends in the
            // unsupported-format error.
            if (ext == ".xlsx")
            {
                DataTableExcelSerializer serializer = new DataTableExcelSerializer();
                serializer.Write(table, filename, 0, "Sammelstellen und Behälter");
            }
            else if (ext == ".csv")
            {
                DataTableCsvSerializer serializer = new DataTableCsvSerializer();
                serializer.Write(table, filename, ";");
            }
            else
            {
                throw new UserErrorException("Das Dateiformat '" + ext + "' wird nicht unterstützt");
            }
        }

        private DataTable CreateDataTable(Cluster c)
        {
            var table = new DataTable();

            table.Columns.Add("Straße");
            table.Columns.Add("Hausnummer");
            table.Columns.Add("PLZ");
            table.Columns.Add("Ort");
            table.Columns.Add("Kommentar");
            table.Columns.Add("Volumen");
            table.Columns.Add("Leerungen");
            table.Columns.Add("Anzahl");

            // Points come in the order the route returns them for this cluster's scenario and the
            // cluster itself.
            List<CollectionPoint> cps = c.Route.GetCollectionPoints(c.Set.Scenario, c).ToList();
            foreach (var cp in cps)
            {
                // Nested map from volume to collections per year to the matching vats, rebuilt for
                // each point.
                Dictionary<int, Dictionary<int, List<CollectionVat>>> map = new Dictionary<int, Dictionary<int, List<CollectionVat>>>();
                foreach (var vat in cp.Vats)
                {
                    // Only vats whose fraction equals the cluster's first fraction or lies in its
                    // hierarchy are counted; a point with no such vats produces no row.
                    if (FractionHelper.IsEqualOrInHierarchy(vat.Fraction, c.FirstFraction))
                    {
                        if (!map.ContainsKey(vat.Volume))
                        {
                            map.Add(vat.Volume, new Dictionary<int, List<CollectionVat>>());
                        }
                        if (!map[vat.Volume].ContainsKey(vat.CollectionsPerYear))
                        {
                            map[vat.Volume].Add(vat.CollectionsPerYear, new List<CollectionVat>());
                        }
                        map[vat.Volume][vat.CollectionsPerYear].Add(vat);
                    }
                }

                // One row per volume and frequency pair, both ascending. For example, vats 120/26,
                // 120/26 and 240/52 give rows (120, 26, 2) and (240, 52, 1).
                foreach (int vol in map.Keys.OrderBy(x=>x))
                {
                    foreach (int collectionsPerYear in map[vol].Keys.OrderBy(x=>x))
                    {
                        DataRow row = table.NewRow();
                        row["Straße"] = cp.Address.Street;
                        row["Hausnummer"] = cp.Address.Housenumber;
                        row["PLZ"] = cp.Address.Zipcode;
                        row["Ort"] = cp.Address.City;
                        row["Kommentar"] = cp.Comment;
                        row["Volumen"] = vol.ToString();
                        row["Leerungen"] = collectionsPerYear.ToString();
                        row["Anzahl"] = map[vol][collectionsPerYear].Count.ToString();
                        table.Rows.Add(row);
                    }
                }
            }

            return table;
        }
    }
}
