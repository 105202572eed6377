/*
 * Window that runs a tracking analysis and shows its result. The constructor builds the
 * TrackingAnalysis and subscribes to its Finished and Aborted events. On load it may prepare the
 * tracking, then validates it and may let the user fix block types. After that it starts the
 * analysis on a separate thread. The event handlers pass their work to the UI thread, where the
 * result is shown and the export and save buttons are revealed. The export, save and clipboard
 * buttons all read analysis.Result, which stays null until the analysis has produced one.
 */
using zalnetec.awm.Analysis.Trackings;
using zalnetec.awm.Configuration;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Protocols.PrisatraExcel;
using zalnetec.awm.Transport.Trackings;
using zalnetec.awm.Transport.Trackings.Markers;
using Zalnetec.Library.Configuration;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Visuals.Extensions;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using Zennetia.SyraLor;
using System.Text;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Analysis.Trackings
{
    /// <summary>
    /// Interaction logic for TrackingAnalysisXUI.xaml
    /// </summary>
    public partial class TrackingAnalysisXUI : Window
    {
        /// <summary>
        /// The map host is only passed on to the marker dialog opened in Window_Loaded.
        /// </summary>
        private IMapHost mapHost = null;
        /// <summary>
        /// Shared between the UI thread and the worker thread started in Window_Loaded.
        /// </summary>
        private TrackingAnalysis analysis = null;
        private zalnetec.awm.ResourceManager resources = null;

        public TrackingAnalysisXUI(zalnetec.awm.ResourceManager resources, zalnetec.awm.Transport.Trackings.Tracking tracking, zalnetec.awm.Maps.IMapHost mapHost)
        {
            InitializeComponent();

            this.resources = resources;

            this.Title = "Analyse: " + tracking.Name;

            // The loader count is copied from the tour before the analysis object is built from
            // the tracking.
            tracking.NrOfLoaders = tracking.Tour.Loaders;

            this.analysis = new TrackingAnalysis(tracking,
                resources.GetAll<zalnetec.awm.Geographic.Locations.TourLocation>(),
                resources.GetEnergyConsumptionsForTracking(tracking.Id));


            // Execute runs on a worker thread, so these events can arrive off the UI thread. That
            // is why both handlers go through Dispatcher.Invoke before they touch any controls.
            this.analysis.Aborted += new DataEventHandler<Exception>(DisplayAborted);
            this.analysis.Finished += new DataEventHandler<TrackingAnalysisResult>(DisplayFinished);

            this.mapHost = mapHost;
        }

        private void DisplayMessage(string message)
        {
        }

        private void DisplayAborted(object sender, Exception args)
        {
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Protokolls", args);
            }));
        }

        /// <summary>
        /// Shows the result in the resultUI control and makes the export and save buttons visible.
        /// Those buttons depend on a result being present.
        /// </summary>
        private void DisplayFinished(object sender, TrackingAnalysisResult args)
        {
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
            {
             
                this.buttonSaveBenchmarkData.Visibility = System.Windows.Visibility.Visible;
                this.buttonExport.Visibility = System.Windows.Visibility.Visible;

                resultUI.SelectedObject = args;                              
            }));

        }

        /// <summary>
        /// Does nothing when no result exists yet. Any failure while writing the file is shown in
        /// an error dialog rather than thrown.
        /// </summary>
        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.analysis != null && this.analysis.Result != null)
                {

                    SaveFileDialog saveFileDialog = new SaveFileDialog();

                    saveFileDialog.Filter = "CSV-Datei|*.csv";

                    saveFileDialog.AddExtension = true;
                    saveFileDialog.DefaultExt = "csv";
                    saveFileDialog.FileName = analysis.Result.Name.ToValidFilename();

                    // ShowDialog returns bool?, so comparing with true treats both cancel (false)
                    // and null as "do not export".
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // ### Prisatra-Excel-Export ####
                        PrisatraExcelExporter excel = new PrisatraExcelExporter();
                        excel.WriteValues(this.analysis.Tracking, this.analysis.Result, saveFileDialog.FileName);

                        System.Windows.MessageBox.Show("Die Datei wurde erfolgreich erstellt!", "Datei erstellt", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }

            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren der Analyseergebnisse", ex);
            }

        }

        /// <summary>
        /// Copies the analysis figures into the tour and then persists that tour. It saves through
        /// the global Impl.Instance resources, not through the resources field.
        /// </summary>
        private void buttonSaveBenchmarkData_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.analysis != null && this.analysis.Result != null)
                {
                    TrackingHelper.CopyAnalysisResultsIntoTourData(this.analysis.Tracking, this.analysis.Result);
                    zalnetec.awm.Impl.Instance.Resources.Save(this.analysis.Tracking.Tour);
                }
            }
            catch (Exception ex)
            {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Speichern der Benchmark-Vorlage", ex);
            }

        }

        /// <summary>
        /// The configured preparation mode decides whether the tracking is cleaned up first. Any
        /// mode other than AskUser or AutoPrepare leaves it unprepared.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {               
                var l_prepareTracking = false;

                switch (PrisatraLibraryConfiguration.Instance.Analysis.PrepareForAnalysisMode)
                {
                    case TrackingAnalysisPreparationMode.AskUser:
                        if (MessageBox.Show("Wollen Sie die Aufzeichnung automatisch aufbereiten lassen um ein möglichst fehlerfreies Auswertungsergebnis zu erzielen?", "Aufzeichnung automatisch aufbereiten", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            l_prepareTracking = true;
                        }
                        break;

                    case TrackingAnalysisPreparationMode.AutoPrepare:
                        l_prepareTracking = true;
                        break;
                }

                // These stay null unless preparation runs, so an unprepared run leaves the
                // result's start and end locations null.
                zalnetec.awm.Geographic.Locations.Location l_detectedStartLocation = null;
                zalnetec.awm.Geographic.Locations.Location l_detectedEndLocation = null;

                if (l_prepareTracking)
                {
                    TrackingAnalysisPreparation preparation = new TrackingAnalysisPreparation(
                        this.analysis.Tracking,
                        Impl.Instance.Resources.GetAll<VehicleLocation>(),
                        Impl.Instance.Resources.GetAll<DumpLocation>());

                    String l_result = preparation.Execute();

                    // A non-empty string from preparation is shown to the user as a message.
                    if (!String.IsNullOrEmpty(l_result))
                    {
                        MessageBox.Show(l_result);
                    }

                    l_detectedStartLocation = preparation.DetectedStartLocation;
                    l_detectedEndLocation = preparation.DetectedEndLocation;
                }

                if (this.analysis != null)
                {
                    this.analysis.Validate();

                    TrackingMarker l_marker = new TrackingMarker();

                    // ShowDialog is modal, so the marker recalculation finishes before the
                    // analysis thread starts and the analysis sees the corrected tracking.
                    if (l_marker.HasInvalidTrackBlockTypes(this.analysis.Tracking))
                    {
                        TrackingCalculateMarkersXUI l_ui = new TrackingCalculateMarkersXUI(new List<Tracking>() { this.analysis.Tracking }, this.mapHost);
                        l_ui.ShowDialog();
                    }


                    // Window_Loaded returns without waiting for this thread. Exceptions thrown
                    // inside it are not caught by the surrounding try/catch.
                    new Thread(delegate ()
                    {
                        this.analysis.Execute(false);

                        if (this.analysis.Result != null)
                        {
                            // These are set only after Execute has returned, on the worker thread.
                            this.analysis.Result.StartLocation = l_detectedStartLocation;
                            this.analysis.Result.EndLocation = l_detectedEndLocation;
                        }
                    }).Start();
                }

            }
            catch (Exception ex)
            {
                // The window is closed after any error during preparation, validation or the
                // thread start.
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler bei der Auswertung", ex);

                this.DoClose();
            }
        }

        public void Render(System.Drawing.Graphics graphics, RenderContext rc)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies one value per line in a fixed order, so whatever pastes the text relies on line
        /// position. If no result exists yet, the NullReferenceException from analysis.Result is
        /// caught and shown in the error dialog.
        /// </summary>
        private void buttonCopyToClipboard_MouseUp(object sender, MouseButtonEventArgs e)
        {     
            try
            {
                StringBuilder output = new StringBuilder();

                output.AppendLine(this.analysis.Tracking.Tour.ToStringIfNotNull());
                output.AppendLine(this.analysis.Tracking.Recorded.ToString("dd.MM.yyyy"));
                output.AppendLine(this.analysis.Tracking.Vehicle.ToStringIfNotNull());

                output.AppendLine(this.analysis.Result.Distances.Total.ToGermanString(2));
                output.AppendLine(this.analysis.Result.Distances.Collection.ToGermanString(2));
                output.AppendLine(this.analysis.Result.Distances.Connection.ToGermanString(2));

                output.AppendLine(this.analysis.Result.Durations.Working.ToGermanString(2));
                output.AppendLine(this.analysis.Result.Durations.CoDriverWorking.ToGermanString(2));

                // When a break is missing, GetBreak yields null and AppendLine(null) writes an
                // empty line, so later values keep their line positions.
                output.AppendLine(this.analysis.Result.GetBreak(0)?.Duration.TotalHours.ToGermanString(2));
                output.AppendLine(this.analysis.Result.GetBreak(1)?.Duration.TotalHours.ToGermanString(2));
                output.AppendLine(this.analysis.Result.GetBreak(2)?.Duration.TotalHours.ToGermanString(2));

                output.AppendLine(this.analysis.Result.TotalWeight.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedTotal.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedApproach.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedCollection.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedConnection.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedDumpDriving.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedDump.ToGermanString(2));
                output.AppendLine(this.analysis.Result.AvgSpeedReturn.ToGermanString(2));

                // Six empty lines are appended after the values.
                output.AppendLine("");
                output.AppendLine("");
                output.AppendLine("");
                output.AppendLine("");
                output.AppendLine("");
                output.AppendLine("");

                Clipboard.SetText(output.ToString());
                
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Ergebnisse in die Windows-Zwischenablage", ex);
            }
        }
    }
}
