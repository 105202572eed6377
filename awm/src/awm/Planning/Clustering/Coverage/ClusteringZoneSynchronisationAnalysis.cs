/*
 * Finds addresses whose zone assignment differs between fractions. Execute groups the collection
 * points of all clusters in all clusterings by street and house number and collects, per fraction,
 * the zone names of the tours serving the address. It keeps only addresses whose zones disagree
 * and returns them as a DataTable with one column per fraction; Write stores such a table in an
 * Excel sheet. Clusterings must be set before Execute is called.
 */
using Zalnetec.Library.Serialization;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public class ClusteringZoneSynchronisationAnalysis
    {
        public List<ClusterSet> Clusterings { get; set; }

        public DataTable Execute()
        {
            // Every first fraction seen becomes a table column, even if no address using it ends
            // up in the filtered rows.
            HashSet<Fraction> fractions = new();
            var mappings = new List<CollectionPointZoneMapping>();

            foreach (var clustering in this.Clusterings)
            {
                foreach (var cluster in clustering.Clusters)
                {
                    foreach (var collectionPoint in cluster.CollectionPoints)
                    {
                        // Points are grouped by address text, not by object, so distinct points
                        // with the same street and house number share one mapping; the search is
                        // linear over all mappings.
                        var mapping = mappings.FirstOrDefault(m => m.Street == collectionPoint.Address.Street && m.Housenumber == collectionPoint.Address.Housenumber);
                        if (mapping == null)
                        {
                            mapping = new CollectionPointZoneMapping()
                            {
                                Street = collectionPoint.Address.Street,
                                Housenumber = collectionPoint.Address.Housenumber
                            };
                            mappings.Add(mapping);
                        }
                        if (!mapping.HasFraction(cluster.Tour.FirstFraction))
                        {
                            mapping.Values.Add(new FractionAndZones() { Fraction = cluster.Tour.FirstFraction });
                        }

                        fractions.Add(cluster.Tour.FirstFraction);
                        
                        // A tour without a zone still registers its fraction but adds no name.
                        // Names is a list, so a zone met in several clusters is added again.
                        if (!string.IsNullOrEmpty(cluster.Tour.Zone))
                        {
                            // GetFraction cannot return null here, because the fraction entry was
                            // ensured just above.
                            mapping.GetFraction(cluster.Tour.FirstFraction).Names.Add(cluster.Tour.Zone);
                        }
                    }
                }
            }

            var filtered = new List<CollectionPointZoneMapping>();
            foreach (var item in mappings)
            {
                if (!item.AllZonesEqual)
                {
                    filtered.Add(item);
                }
            }

            var table = new DataTable();
            table.Columns.Add("Straße");
            table.Columns.Add("Hausnummer");
            foreach (var fraction in fractions)
            {
                table.Columns.Add(fraction.Name);
            }

            foreach (var item in filtered)
            {
                var row = table.NewRow();
                // Cells for fractions an address lacks stay empty (DBNull). The zones of one
                // fraction are joined with "+", for example "Z1+Z2".
                table.Rows.Add(row);
                row["Straße"] = item.Street;
                row["Hausnummer"] = item.Housenumber;
                foreach (var fraction in item.Values)
                {
                    row[fraction.Fraction.Name] = string.Join("+", fraction.Names);
                }
            }

            return table;
        }


        public void Write(string filename, DataTable table)
        {
            var ser = new DataTableExcelSerializer();
            ser.Write(table, filename, startRow: 0, worksheetName: "Zonen");
        }

        private class CollectionPointZoneMapping
        {
            public string Street { get; set; }

            public string Housenumber { get; set; }

            public List<FractionAndZones> Values { get; set; } = new();

            public bool HasFraction(Fraction f)
            {
                return this.Values.Any(x => x.Fraction == f);
            }

            public FractionAndZones GetFraction(Fraction f)
            {
                return this.Values.FirstOrDefault(x => x.Fraction == f);
            }

            /// <summary>
            /// Takes the names of the first fraction that has any as the reference; each later
            /// fraction must share at least one name with it or have none. Example: A={Z1,Z2},
            /// B={Z2} gives true; A={Z1}, B={Z2} gives false, so the address is reported; A={},
            /// B={Z1} makes B the reference.
            /// </summary>
            public bool AllZonesEqual
            {
                get
                {
                    List<string> prevNames = new();

                    foreach (var v in Values)
                    {
                        if (prevNames.Count == 0)
                        {
                            prevNames.AddRange(v.Names);
                        }
                        else
                        {
                            bool any = false;

                            if (v.Names.Count == 0)
                                any = true;

                            foreach (var name in v.Names)
                            {
                                if (prevNames.Contains(name))
                                {
                                    any = true;
                                }
                            }
                            if (!any)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
        }

        private class FractionAndZones
        {
            /// <summary>
            /// True whenever at least one zone name was collected, whatever the count.
            /// </summary>
            public bool IsMultiZone => this.Names.Count > 0;

            public Fraction Fraction { get; set; }

            public List<string> Names { get; set; } = new();
        }
    }
}
