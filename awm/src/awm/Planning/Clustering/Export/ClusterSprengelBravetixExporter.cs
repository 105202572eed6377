/*
 * Writes clusters as semicolon-separated rows for a street directory import, one row per distinct
 * street of each cluster. The constructor reads a mapping file of code and street name lines.
 * Write looks up each street's code there and fills the remaining columns with fixed literals and
 * the cluster name. It throws when a street has no name or no code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace zalnetec.awm.Planning.Clustering.Export
{
    public class ClusterSprengelBravetixExporter
    {
        /// <summary>
        /// There are 23 column names, and the cells list in Write must add exactly one value per
        /// name, in the same order.
        /// </summary>
        private const string Header = "REFERENZNR;GKZCD;STRAßE;EXTSKZ;VONHNR1;VONHNR1B;BISHNR1;BISHNR1B;HNRBEREICH;SPRGRPCODE;SPRGRPBEZ;SPRGRPFL;FREMDADRFL;OEFFENTLFL;DEFZUTEILTYP;SPRNUM;SPRBEZ;SPRKAT1;SPRWEBADRESSE;SPRKAT2;AUTHGKZCD;AUTHUSER;AUTHAKTIONID";

        private Dictionary<string, string> mapping;

        public ClusterSprengelBravetixExporter(string mappingFilename)
        {
            LoadMapping(mappingFilename);
        }

        private void LoadMapping(string filename)
        {
            this.mapping = new Dictionary<string, string>();

            using (StreamReader reader = new StreamReader(filename, Encoding.Default))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] cells = line.Split(';');
                    // Each line needs at least two cells: the second is the street name used as
                    // key, and the first is the code returned for it. A street listed twice makes
                    // Add throw.
                    mapping.Add(cells[1], cells[0]);
                }
            }
        }


        public void Write(string filename, IEnumerable<Cluster> clusters)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.Default))
            {
                writer.WriteLine(Header);

                foreach (Cluster cluster in clusters)
                {
                    //  CALCULATE STREET-ROWS
                    List<string> writtenStreets = new List<string>();
                    // writtenStreets is reset per cluster, so a street found in two clusters gets
                    // a row in each. Streets are told apart by name only, not by city.
                    foreach (Transport.RoadNetworks.Arc arc in cluster.GetArcs())
                    {
                        if (writtenStreets.Contains(arc.Address.Street) == false)
                        {
                            if (String.IsNullOrEmpty(arc.Address.Street))
                            {
                                // Throwing leaves the rows written so far in the file, because the
                                // using block still flushes and closes the writer.
                                throw new Exception(String.Format("Der Streckenabschnitt '{0}' hat keinen Straßennamen!", arc.Id));
                            }

                            if(mapping.ContainsKey(arc.Address.Street) == false)
                            {
                                throw new Exception(String.Format("Die Straße '{0} ' ist nicht im Straßenverzeichnis enthalten!", arc.Address.Street));
                            }

                            List<string> cells = new List<string>();
                            cells.Add(CreateReferenceNumber(cluster, arc));
                            cells.Add("80301"); // GKZCD
                            cells.Add(arc.Address.Street); // STRAßE
                            cells.Add(mapping[arc.Address.Street]); // EXTSKZ
                            // Every row covers the same fixed house number range, from 1 to 999
                            // "z", and not the numbers found on the arc.
                            cells.Add("1"); // VONHNR1
                            cells.Add(String.Empty); // VONHNR1B
                            cells.Add("999");// BISHNR1
                            cells.Add("z"); // BISHNR1B
                            cells.Add("A"); // HNRBEREICH
                            cells.Add("MÜLLSPR"); // SPRGRPCODE
                            cells.Add("Müllsprengel"); // SPRGRPBEZ
                            cells.Add("W"); // SPRGRPFL
                            cells.Add("N"); // FREMDADRFL
                            cells.Add("J"); // OEFFENTLFL
                            cells.Add("STR"); // DEFZUTEILTYP
                            cells.Add(cluster.Name); // SPRNUM
                            cells.Add("Müllsprengel"); // SPRBEZ
                            cells.Add(String.Empty); // SPRKAT1
                            cells.Add(String.Empty); // SPRWEBADRESSE
                            cells.Add(String.Empty); // SPRKAT2
                            cells.Add("80301"); // AUTHGKZCD.
                            cells.Add(String.Empty); // AUTHUSER
                            cells.Add(String.Empty); // AUTHAKTIONID.

                            writtenStreets.Add(arc.Address.Street);
                            writer.WriteLine(String.Join(";", cells.ToArray()));
                        }
                        
                    }
                }
            }
        }


        private String CreateReferenceNumber(Cluster cluster, Transport.RoadNetworks.Arc arc)
        {
            // The id of the first arc met for the street follows the cluster id with no separator,
            // so cluster 12 and arc 345 give "12345".
            return String.Format("{0}{1}", cluster.Id, arc.Id);
        }
    }
}
