/*
 * Window for analysing several trackings at once and exporting the results to one CSV file. It
 * lists all stored trackings, with active ones checked. On Execute, each checked tracking is
 * optionally auto-prepared, given markers if its block types are invalid, and analysed; the
 * results are then written together with the trackings in the same order. Dump area and minimum
 * connection length come from the configuration and can be edited, but are used only when markers
 * must be recalculated.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Transport;
using zalnetec.awm.Protocols.PrisatraExcel;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Configuration;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Interaktionslogik für TrackingBatchAnalysisXUI.xaml
    /// </summary>
    public partial class TrackingBatchAnalysisXUI : Window
    {
        /// <summary>
        /// Filled anew on each Execute in the order of the checked items; WriteSum pairs it with
        /// the result list built in the same loop.
        /// </summary>
        private List<Tracking> selectedTrackings = new List<Tracking>();

        public TrackingBatchAnalysisXUI()
        {
            InitializeComponent();
            foreach (var tracking in Impl.Instance.Resources.GetAll<Tracking>(null))
            {
                //insert tracking as item and set isActive as initial value
                listTrackings.Add(tracking, tracking.IsActive); 
            }

            txtDumpArea.Text = PrisatraLibraryConfiguration.Instance.Analysis.DumpArea.ToString();
            txtMinConnectionLength.Text = PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength.ToString();
         }


        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                selectedTrackings.Clear();
                List<TrackingAnalysisResult> results = new List<TrackingAnalysisResult>();

                foreach (var tracking in listTrackings.GetCheckedItems<Tracking>())
                {
                    selectedTrackings.Add(tracking);

                    // In auto-prepare mode the preparation trims and re-marks the tracking object
                    // in place before it is analysed; its returned protocol text is not used here.
                    if (PrisatraLibraryConfiguration.Instance.Analysis.PrepareForAnalysisMode == TrackingAnalysisPreparationMode.AutoPrepare)
                    {
                        TrackingAnalysisPreparation trackingAnalysisPreparation = new TrackingAnalysisPreparation(tracking, Impl.Instance.Resources.GetAll<VehicleLocation>(null), Impl.Instance.Resources.GetAll<DumpLocation>(null));
                        trackingAnalysisPreparation.Execute();
                    }
                    // As in the single analysis, a tracking without complete markers gets them
                    // first, with this window's connection length and dump area.
                    var marker = new TrackingMarker { TourLocations = Impl.Instance.Resources.GetAll<TourLocation>(null) };
                    if (marker.HasInvalidTrackBlockTypes(tracking))
                    {
                        var settings = PrisatraLibraryConfiguration.Instance.Analysis;
                        // The edited text box values, converted with ToInt, take the place of the
                        // configured connection length and dump area for these trackings.
                        marker.CalculateMarkers(tracking, txtMinConnectionLength.Text.ToInt(), txtDumpArea.Text.ToInt(), settings.MinBreakTimeLeap, settings.MaxBreakMovementRange, settings.SearchRadiusBreakLocations);
                    }
                    TrackingAnalysis analysis = new TrackingAnalysis(tracking, Impl.Instance.Resources.GetAll<TourLocation>(null), Impl.Instance.Resources.GetEnergyConsumptionsForTracking(tracking.Id));
                    analysis.Execute(false);
                    results.Add(analysis.Result);
                }

                var saveDialog = new System.Windows.Forms.SaveFileDialog();
                saveDialog.Filter = "CSV-Datei|*.csv";
                saveDialog.FileName = "Auswertungen.csv";
                // Cancelling the dialog discards the results and leaves the window open, so
                // Execute must run again to export.
                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    PrisatraExcelExporter exporter = new PrisatraExcelExporter();
                    exporter.WriteSum(selectedTrackings, results, saveDialog.FileName, "Summe", null, null);
                    // Opens the written file with the program associated with it, then closes the
                    // window.
                    Process.Start(saveDialog.FileName);
                    this.Close();
                }
                    
            }
            catch (Exception ex)
            {
                // Any exception, including one from a single tracking, stops the whole run and
                // nothing is exported.
                ExceptionXUI.Show("Fehler beim Ausführen der Analyse", ex);
            }
        }

        private void buttonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Checks every tracking in the list; the handler below unchecks all of them.
            listTrackings.SetAllItems(true);
        }

        private void buttonSelectNone_Click(object sender, RoutedEventArgs e)
        {
            listTrackings.SetAllItems(false);
        }
    }
}
