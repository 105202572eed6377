/*
 * Exports one spreadsheet per selected cluster into a folder the user picks. For each cluster that
 * has a route, it walks the route's collection points and classifies each by its vats: a calendar
 * flag from collection frequencies, and a count of packaging vats with volume 110. Only
 * non-seasonal points with the flag or at least one such vat become rows. A set shared by the
 * whole export keeps any point from appearing in more than one list. Any failure is shown in an
 * error dialog.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Data.Collections;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Serialization;
using geographic = zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusteringManagerXUI : UserControl, IHotKeyHandler
	{
        #region Öffentliche Methoden


        private void OnExportVerteilerlistenClick(object sender, RoutedEventArgs e)
        {
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            try
            {
                // Fractions are matched by exact name; if one is missing, the variable is null and
                // the comparisons below then match only vats whose Fraction is null.
                var fractions = Impl.Instance.Resources.GetAll<Waste.Fraction>();
                var verpackungen = fractions.FirstOrDefault(f => f.Name == "Verpackungen");
                var restabfall = fractions.FirstOrDefault(f => f.Name == "Restabfall");
                var altpapier = fractions.FirstOrDefault(f => f.Name == "Altpapier");


                //Select Cluster
                var selectedClusters = listClusters.SelectedItems.OfType<Cluster>();


                // Nothing is written unless the dialog returns OK.
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                var result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Shared across all clusters, so the first selected cluster to reach a point
                    // claims it and later clusters skip it with a log entry.
                    var visited = new HashSet<CollectionPoint>();
                    foreach (var cluster in selectedClusters)
                    {
                        // A fresh table per cluster; these column names become the spreadsheet
                        // headers and the keys used when filling rows.
                        var dataTable = new DataTable();
                        dataTable.Columns.Add("Straße");
                        dataTable.Columns.Add("Hausnummer");
                        dataTable.Columns.Add("Abfallkalender");
                        dataTable.Columns.Add("Anzahl Rollen");
                        dataTable.Columns.Add("Identadressen");

                        // Clusters without a route produce no file at all.
                        if (cluster.Route != null)
                        {
                            foreach (var cp in cluster.Route.GetCollectionPoints(cluster.Set.Scenario, cluster))
                            {
                                // For example, two packaging vats of volume 110 give "Anzahl
                                // Rollen" 2.
                                var count = cp.Vats.Count(v => v.Fraction == verpackungen && v.Volume == 110);
                                var isSeasonal = cp.Vats.Any(v => v.Group == "Saisoner");

                                // True when there is a Restabfall vat at 26 collections per year,
                                // or a Verpackungen vat at 13 with no Restabfall vat at all, and
                                // in both cases no Altpapier vat at 52; Restabfall at 26 plus
                                // Altpapier at 52 gives false.
                                var meetsCalendarRule =    (cp.Vats.Any(v => v.Fraction == restabfall && v.CollectionsPerYear == 26) ||   //Restabfall
                                            (cp.Vats.Any(v => v.Fraction == verpackungen && v.CollectionsPerYear == 13) && cp.Vats.Count(v => v.Fraction == restabfall) == 0))  //no Restabfall
                                            && !cp.Vats.Any(v => v.Fraction == altpapier && v.CollectionsPerYear == 52);

                                var kalender = (meetsCalendarRule) && !isSeasonal;

                                if (!isSeasonal)
                                {


                                    // A point with Restabfall only at 13 per year and no
                                    // qualifying packaging vats is left out.
                                    if (kalender || count > 0)
                                    {
                                        // The duplicate check runs only for qualifying points, so
                                        // points that fail the rules claim nothing.
                                        if (visited.Contains(cp))
                                        {
                                            this.GetLogger().InfoFormat("{0} wurde bereits in einer anderen Verteilerliste exportiert.", cp.ToFullString());
                                            continue;
                                        }

                                        visited.Add(cp);

                                        var row = dataTable.NewRow();
                                        dataTable.Rows.Add(row);
                                        row["Straße"] = cp.Address.Street;
                                        row["Hausnummer"] = cp.Address.Housenumber;
                                        row["Abfallkalender"] = kalender ? "ja" : "nein";
                                        row["Anzahl Rollen"] = count;
                                        // All additional addresses go into one cell, separated by
                                        // newlines.
                                        row["Identadressen"] = cp.AdditionalAddresses.ToStringList('\n');
                                    }
                                }
                            }
                            // Written after the loop, so a routed cluster with no qualifying
                            // points still gives a header-only file; clusters sharing a tour name
                            // target the same path.
                            var serializer = new DataTableExcelSerializer();
                            serializer.Write(dataTable, Path.Combine(dialog.SelectedPath, cluster.Tour.Name + ".xlsx"));
                        }
                    }
                    // Shown once after all clusters, even when none were selected.
                    MessageBox.Show("Verteilerlisten wurden exportiert");
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining clusters; files already written stay in the
                // folder.
                ExceptionXUI.Show("Fehler", ex);
            }
        }


        #endregion
    }
}
