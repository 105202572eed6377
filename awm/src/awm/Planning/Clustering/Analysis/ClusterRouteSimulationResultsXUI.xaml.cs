/*
 * Shows a list of cluster route simulation results one at a time in a window and offers actions on
 * the result currently shown. The shared field index selects that result: Window_Loaded calls
 * Display(0), the next and previous buttons move it by one, and every other handler reads
 * results[index]. The Excel export writes the whole list, while the CSV export, the clipboard copy
 * and the tracking display use only the current entry. Each button handler catches its own
 * exceptions and shows them in an error window, so a failed action leaves the window open.
 */
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Clustering.Analysis.RouteSimulation;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Serialization;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering.Analysis
{
    /// <summary>
    /// Interaktionslogik für ClusterRouteSimulationResultsXUI.xaml
    /// </summary>
    public partial class ClusterRouteSimulationResultsXUI : Window
    {
        private ResourceManager resources;
        /// <summary>
        /// Starts as an empty list, but the constructor replaces it with the caller's list without
        /// copying it.
        /// </summary>
        private List<ClusterRouteSimulationResult> results = new List<ClusterRouteSimulationResult>();

        /// <summary>
        /// Zero-based position of the displayed result; only Display changes it, and only to a
        /// position inside the list.
        /// </summary>
        private int index;

        public ClusterRouteSimulationResultsXUI(ResourceManager resources, List<ClusterRouteSimulationResult> results)
        {
            InitializeComponent();
            this.resources = resources;
            this.results = results;
        }

        /// <summary>
        /// Out-of-range requests are ignored, so navigation stops at both ends: with 3 results,
        /// pressing next on the last one calls Display(3), nothing changes, and the label keeps
        /// showing "3 von 3". The label counts from one, so index 0 shows as "1 von 3".
        /// </summary>
        private void Display(int i)
        {
            if (i >= 0 && i < results.Count)
            {
                index = i;
                resultUI.SelectedObject = results[index].Result;
                Title = resultUI.SelectedObject.Name;
                lblCounter.Content = string.Format("{0} von {1}", index + 1, results.Count);
            }
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // SelectedObject stays unset when the list is empty, because Display(0) changed
                // nothing, so this check turns the export into a no-op in that case.
                if (resultUI.SelectedObject != null)
                {
                    var sfd = new SaveFileDialog();
                    sfd.Filter = "XLSX-Datei|*.xlsx";
                    sfd.AddExtension = true;
                    sfd.DefaultExt = "xlsx";
                    sfd.FileName = "Simulation";
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        var serializer = new ClusterRouteSimulationResultSerializer();
                        // Writes every result in the list, not just the displayed one, using the
                        // export configuration from the shared library configuration.
                        serializer.Write(sfd.FileName, PrisatraLibraryConfiguration.Instance.Simulations.DefaultSimulationResultExportConfiguration, results);
                        // Hands the saved path to Process.Start so that the new workbook is opened
                        // right after it is written.
                        Process.Start(sfd.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Potentialanalyse", ex);
            }
        }

        private void buttonTrackingExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (resultUI.SelectedObject != null)
                {
                    var sfd = new SaveFileDialog()
                    {
                        Filter = "CSV-Datei|*.csv",
                        FileName = results[index].Tracking.Name.ToValidFilename(),
                    };
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        var serializer = new TrackingSerializer();
                        serializer.Write(results[index].Tracking, sfd.FileName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Potentialanalyse", ex);
            }
        }

        private void buttonNext_MouseUp(object sender, MouseButtonEventArgs e)
        { 
            try
            {
                Display(index + 1);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Potentialanalyseergbnisse", ex);
            }
        }

        private void buttonPrevious_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Display(index - 1);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Potentialanalyseergbnisse", ex);
            }
        }

        private void buttonShowTracking_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            { 
                // Prevents results[0] from being read on an empty list, which would otherwise
                // throw.
                if (results != null && results.Count > 0)
                {
                    Tracking tracking = results[index].Tracking;
                    ShowSimulationTracking(tracking);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Aufzeichnung", ex);
            }
        }

        /// <summary>
        /// Adds the tracking to the shared resources and returns true. If a tracking with the same
        /// name already exists, the user is asked first: Yes removes it before the add, No returns
        /// false and nothing is added.
        /// </summary>
        private bool ShowSimulationTracking(Tracking tracking)
        {
            // Aufzeichnung doppelt? => Löschen
            if (Impl.Instance.Resources.GetILayer<Tracking>().Exists(tracking.Name))
            {
                if (MessageBox.Show("Eine Aufzeichnung mit dem Namen '" + tracking.Name + "' existiert bereits." +
                        "\r\nWollen Sie die Aufzeichnung überschreiben?", "Aufzeichnung überschreiben", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Impl.Instance.Resources.Remove<Tracking>(tracking);
                }
                else
                {
                    return false;
                }
            }
            Impl.Instance.Resources.Add(tracking);
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Display(0);
            // Hides the show-tracking button when there is nothing to show, since Display(0) has
            // left the view empty.
            if (results == null || results.Count == 0)
            {
                buttonShowTracking.Visibility = Visibility.Hidden;
            }
        }

        private void buttonCopyToClipboard_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Builds one value per line in a fixed order, without labels. With an empty list,
                // the first results[index] access throws, and the catch below reports it.
                var str = new StringBuilder();
                str.AppendLine("Simulation");
                // The recording date is formatted day-first with dots, for example 05.03.2021.
                str.AppendLine(results[index].Tracking.Recorded.ToString("dd.MM.yyyy"));
                str.AppendLine(results[index].Tracking.Vehicle.ToStringIfNotNull());
                str.AppendLine(results[index].Result.Distances.Total.ToGermanString(2));
                str.AppendLine(results[index].Result.Distances.Collection.ToGermanString(2));
                str.AppendLine(results[index].Result.Distances.Connection.ToGermanString(2));
                str.AppendLine(results[index].Result.Durations.Working.ToGermanString(2));
                str.AppendLine(results[index].Result.Durations.CoDriverWorking.ToGermanString(2));
                // GetBreak may return null; the ?. chain then yields null, and AppendLine(null)
                // still writes an empty line, so the later values keep their line positions.
                str.AppendLine(results[index].Result.GetBreak(0)?.Duration.TotalHours.ToGermanString(2));
                str.AppendLine(results[index].Result.GetBreak(1)?.Duration.TotalHours.ToGermanString(2));
                str.AppendLine(results[index].Result.GetBreak(2)?.Duration.TotalHours.ToGermanString(2));
                str.AppendLine(results[index].Result.TotalWeight.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedTotal.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedApproach.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedCollection.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedConnection.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedDumpDriving.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedDump.ToGermanString(2));
                str.AppendLine(results[index].Result.AvgSpeedReturn.ToGermanString(2));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionSmallVatCount.ToString());
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionLargeVatCount.ToString());
                // In the TimeSpan format, the backslash escapes the colon, and hh is only the
                // hours component, so 1 day 2 h 5 min prints as "02:05".
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionSmallVatServiceTime.ToString(@"hh\:mm"));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionLargeVatServiceTime.ToString(@"hh\:mm"));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionSmallVatAlternativeServiceTime.ToString(@"hh\:mm"));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionLargeVatAlternativeServiceTime.ToString(@"hh\:mm"));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionSmallVatCollectionTime.ToString(@"hh\:mm"));
                str.AppendLine(results[index].Simulation.Cluster.FirstFractionLargeVatCollectionTime.ToString(@"hh\:mm"));
                Clipboard.SetText(str.ToString());
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Ergebnisse in die Windows-Zwischenablage", ex);
            }
        }
    }
}
