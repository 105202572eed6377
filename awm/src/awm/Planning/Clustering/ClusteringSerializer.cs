/*
 * Writes one semicolon-separated line of figures per cluster under a German header row,
 * overwriting the file in the system default encoding. Rows follow the dictionary's enumeration
 * order, and each row mixes values from the cluster itself with values from its ClusterInformation
 * entry.
 */
using Zalnetec.Library.Extensions;
using System.IO;

namespace zalnetec.awm.Planning.Clustering
{
    public class ClusteringSerializer
    {
        public void Write(string filename, System.Collections.Generic.Dictionary<Cluster, ClusterInformation> clusterInformation)
        {
            using (StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Default))
            {
                writer.WriteLine("Cluster;Streckenabschnitte;Sammelkilometer;Komponenten;Einwohner;Fraktion 1;Behältervolumen Fraktion1; Gewicht p./Person/Jahr Fraktion 1;Gesamtgewicht Fraktion 1;Fraktion 2;Behältervolumen Fraktion 2;Gewicht p./Person/Jahr Fraktion 2;Gesamtgewicht Fraktion 2;");
                foreach (System.Collections.Generic.KeyValuePair<Cluster, ClusterInformation> pair in clusterInformation)
                {
                    // Name, arc count, length and component count come from the key and the
                    // ClusterInformation value; length and inhabitants use ToGermanString.
                    writer.Write(pair.Key.Name + ";");
                    writer.Write(pair.Value.NrOfArcs.ToString() + ";");
                    writer.Write(pair.Value.Length.ToGermanString(2) + ";");
                    writer.Write(pair.Value.NrOfComponents.ToString() + ";");

                    writer.Write(pair.Key.Inhabitants.ToGermanString(0) + ";");

                    if (pair.Key.FirstFraction != null)
                    {
                        writer.Write(pair.Key.FirstFraction.ToString() + ";");
                        // The volume is looked up in VatVolumes with the cluster's first fraction
                        // as key.
                        writer.Write(pair.Value.VatVolumes[pair.Key.FirstFraction].ToString() + ";");
                    }
                    else
                    {
                        // Two empty fields stand in for fraction and volume, so the weight values
                        // stay in the same columns.
                        writer.Write(";;");
                    }
                    writer.Write(pair.Key.FirstFractionStaticWeight.ToInvariantString(2) + ";");
                    // The total weight is divided by 1000.0 and written with zero decimals, while
                    // the static weight keeps two.
                    writer.Write((pair.Key.FirstFractionWeight / 1000.0).ToInvariantString(0) + ";");
                    // Every field, including the last, ends in a semicolon, as in the header.
                    writer.WriteLine();
                }
            }
        }
    }
}
