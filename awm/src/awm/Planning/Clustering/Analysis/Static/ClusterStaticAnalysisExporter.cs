/*
 * Turns a list of clusters into a spreadsheet. Each cluster becomes one DataTable row with its
 * tour, weekday, vehicle, trip count, begin, end, dump location, container figures, weights and,
 * when present, its simulated total duration. The table is then handed to an Excel serializer, but
 * only when the target file name ends in .xlsx.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Zalnetec.Library.Data;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Planning.Clustering.Analysis.Static
{
    public class ClusterStaticAnalysisExporter
    {
        public void Write(string filename, List<Cluster> clusters)
        {
            // Columns are added in the same order in which the loop below fills them through an
            // incrementing counter, so adding, removing or moving a column means changing both
            // places together.
            var table = new DataTable();
            table.Columns.Add("#", typeof(string));
            table.Columns.Add("Tour", typeof(string));
            table.Columns.Add("Wochentag", typeof(string));
            table.Columns.Add("Fahrzeug", typeof(string));
            table.Columns.Add("Fahrten pro Jahr", typeof(int));
            table.Columns.Add("Start", typeof(string));
            table.Columns.Add("Ende", typeof(string));

            // Entladestellen
            table.Columns.Add("Entladestelle", typeof(string));
            // Clusterdaten
            table.Columns.Add("Anzahl Sammelstellen", typeof(int));
            table.Columns.Add("Anzahl Behälter (2-Rad)", typeof(int));
            table.Columns.Add("Anzahl Behälter (4-Rad)", typeof(int));
            table.Columns.Add("Anzahl Behälter (Gesamt)", typeof(int));
            table.Columns.Add("Behältervolumen (Liter)", typeof(int));
            table.Columns.Add("Gewicht (t)", typeof(string));
            table.Columns.Add("Gewicht/Jahr (t)", typeof(string));
            // Simulationsergebnisse
            table.Columns.Add("Fahrzeit (h)", typeof(string));


            foreach (var cluster in clusters)
            {
                // col restarts at 0 for each row and advances once per assignment, so a skipped
                // assignment would shift every later value into the wrong column.
                int col = 0;
                var row = table.NewRow();
                row[col++] = cluster.SequenceNumber.ToString();
                row[col++] = cluster.Tour.ToStringIfNotNull();
                row[col++] = DayOfWeekHelper.ToString(cluster.Tour.Weekday);
                row[col++] = cluster.Vehicle.ToStringIfNotNull();
                row[col++] = cluster.TripsPerYear.ToString();
                row[col++] = cluster.Begin.ToStringIfNotNull();
                row[col++] = cluster.End.ToStringIfNotNull();
                // Entladestellen
                row[col++] = cluster.DumpLocation.ToStringIfNotNull();
                // Clusterdaten
                row[col++] = cluster.CollectionPoints.Count();
                row[col++] = cluster.FirstFractionSmallVatCount;
                row[col++] = cluster.FirstFractionLargeVatCount;
                row[col++] = cluster.FirstFractionVatCount;
                row[col++] = cluster.FirstFractionVatVolume;
                // Weight is divided by 1000 and rounded to two places for the tonne column, for
                // example 12340 becomes 12.34 and is then written in German notation.
                row[col++] = (System.Math.Round(cluster.FirstFractionWeight / 1000, 2)).ToGermanString();
                // The yearly weight multiplies by the tour's TripsPerYear, not the cluster's own
                // TripsPerYear used in the trips column: 12340 with 52 trips gives 641.68.
                row[col++] = (System.Math.Round(cluster.FirstFractionWeight / 1000 * cluster.Tour.TripsPerYear, 2)).ToGermanString();
                // Simulationsergebnisse
                if (cluster.SimulationResult != null)
                { 
                    // Formats the total duration with a dot as the decimal separator and swaps it
                    // for a comma, so 7.25 is written as "7,25".
                    row[col++] = cluster.SimulationResult.Durations.Total.ToInvariantString(2).Replace(".", ",");
                }
                else
                {
                    row[col++] = "Keine Simulationsergebnisse";
                }
                table.Rows.Add(row);
            }

            // Equals compares case-sensitively, so a name ending in ".XLSX" or any other extension
            // leaves the table built but unwritten.
            if (Path.GetExtension(filename).Equals(".xlsx"))
            {
                var serializer = new DataTableExcelSerializer();
                serializer.Write(table, filename, 0, "");            // Daten in ein Excel-File schreiben
            }
        }
    }
}
