/*
 * Distributes collection points from CSV lists along one tracking by setting up and running a
 * TrackingCollectionPointEquipment controller. The constructor fills the mode, merge strategy,
 * checkbox and distance fields from configuration, and a double-click on the file list picks the
 * CSV files. On button release the inputs are checked through ErrorService and copied to the
 * controller, which then runs on its own thread while the controls are disabled. The controller
 * reports back through its Finished and Aborted events, which are marshalled to the UI thread;
 * they list any problems, add the result trackings to the resources and enable the controls again.
 * Selecting a problem highlights it on the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Data;
using zalnetec.awm.Gis;
using zalnetec.awm.Maps;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;

namespace zalnetec.awm.Transport.Trackings
{
    public partial class TrackingCollectionPointEquipmentXUI : Window
    {
        /// <summary>
        /// Created once per window and used again for every run; each execution overwrites its
        /// settings from the current inputs.
        /// </summary>
        private readonly TrackingCollectionPointEquipment controller;
        /// <summary>
        /// The resource manager passed in; result trackings are added to it, while the controller
        /// itself is constructed with Impl.Instance.Resources.
        /// </summary>
        private readonly ResourceManager resources;
        private readonly IMapHost mapHost;
        /// <summary>
        /// Files chosen in the dialog; this list is the ItemsSource of listFiles and is handed to
        /// the controller.
        /// </summary>
        private readonly List<string> fileList = new List<string>();

        public TrackingCollectionPointEquipmentXUI(ResourceManager resources, Tracking tracking, IMapHost mapHost)
        {
            this.InitializeComponent();
            this.resources = resources;
            this.mapHost = mapHost;

            this.txtTrackingName.Content = tracking.Name;
            this.cmbMode.ItemsSource = TrackingCollectionPointEquipmentMode.Values;
            // Defaults: one-for-each mode, maximum data merge, middle position merge, deleting
            // existing points and skipping the first CSV line.
            this.cmbMode.SelectedItem = TrackingCollectionPointEquipmentMode.OneForEach;
            this.cmbDataMerge.ItemsSource = DataMergeStrategy.Values;
            this.cmbDataMerge.SelectedItem = DataMergeStrategy.Maximum;
            this.cmbPositionMerge.ItemsSource = PositionMergeStrategy<Waste.CollectionPoints.CollectionPoint>.Values;
            this.cmbPositionMerge.SelectedItem = PositionMergeStrategy<Waste.CollectionPoints.CollectionPoint>.Middle;
            this.cbDeleteExistingCollectionPoints.IsChecked = true;
            this.cbIgnoreFirstLine.IsChecked = true;
            this.txtMinDistanceToCollectionPoint.Text = Configuration.PrisatraLibraryConfiguration.Instance.CollectionPoints.MaxMergeDistance.ToString();
            this.txtMaxDistanceToWaypoints.Text = Configuration.PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToCollectionPoint.ToString();

            this.controller = new TrackingCollectionPointEquipment(Impl.Instance.Resources)
            {
                Tracking = tracking,
                Fractions = resources.GetAll<Waste.Fraction>()
            };
            // The status bar shows the controller's verbose output while it runs.
            this.statusBar.VerboseImplementation = this.controller;
            // These handlers are raised from the controller's run, which is started with
            // ExecuteAsThread, so they go through the Dispatcher before touching controls.
            this.controller.Finished += this.controller_Finished;
            this.controller.Aborted += this.controller_Aborted;
        }

        private void controller_Aborted(object sender, Exception data)
        {
            // After an abort the controls are enabled again so the user can correct the input and
            // retry.
            this.Dispatcher.Invoke(new Action(() =>
           {
               this.SetEnabled(true);

               ExceptionXUI.Show("Beim verteilen der Sammelstellen ist ein Fehler aufgetreten:", data);
           }));
        }

        private void controller_Finished(object sender, string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
           {
               // Clearing ItemsSource first forces a rebind even if Problems is the same
               // collection instance; tab 1 is then shown.
               if (this.controller.Result.Problems.Count > 0)
               {
                   this.listResults.ItemsSource = null;
                   this.listResults.ItemsSource = this.controller.Result.Problems;
                   this.tabs.SelectedIndex = 1;
               }

               // The result trackings are kept only when out-of-range points are to be ignored or
               // no problems occurred; otherwise they are dropped, though the message is still
               // shown.
               if (this.controller.IgnoreCollectionPointsOutOfRange || this.controller.Result.Problems.Count == 0)
               {
                   foreach (var newTracking in this.controller.Result.Trackings)
                   {
                       this.resources.Add(newTracking);
                   }
               }

               // The text the controller passed with Finished is shown as the message.
               MessageBox.Show(data, "Sammelstellen verteilt", MessageBoxButton.OK, MessageBoxImage.Asterisk);
               this.SetEnabled(true);
           }));
        }

        /// <summary>
        /// The switch goes through the Dispatcher, so it can be called both from the UI thread and
        /// from the controller's event handlers.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            this.Dispatcher.Invoke(new Action(() =>
           {
               this.buttonExecute.IsEnabled = enabled;
               this.cmbDataMerge.IsEnabled = enabled;
               this.cmbMode.IsEnabled = enabled;
               this.cmbPositionMerge.IsEnabled = enabled;
               this.txtMaxDistanceToWaypoints.IsEnabled = enabled;
               this.txtMinDistanceToCollectionPoint.IsEnabled = enabled;
               this.cbDeleteExistingCollectionPoints.IsEnabled = enabled;
               this.cbIgnoreCollectionPointsOutsideOfRange.IsEnabled = enabled;
               this.cbIgnoreFirstLine.IsEnabled = enabled;
               this.listFiles.IsEnabled = enabled;
           }));
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Errors from the previous attempt are cleared first, so HasErrors below reflects
                // only this click.
                ErrorService.Clear(this);
                this.listResults.ItemsSource = null;
                // Items.Clear is only allowed on an ItemsControl without an ItemsSource, so that
                // source is set to null first.
                this.listResults.Items.Clear();

                // Invalid input is recorded against its text box, and the controller value is set
                // only when parsing succeeds.
                if (string.IsNullOrEmpty(this.txtMinDistanceToCollectionPoint.Text) || !int.TryParse(this.txtMinDistanceToCollectionPoint.Text, out int distance))
                {
                    ErrorService.Add(this, this.txtMinDistanceToCollectionPoint, "Sie müssen einen ganzzahligen positiven Wert eingeben");
                }
                else
                {
                    this.controller.MinDistanceOfCollectionPoints = distance;
                }

                // The variable distance is reused for the second field.
                if (string.IsNullOrEmpty(this.txtMaxDistanceToWaypoints.Text) || !int.TryParse(this.txtMaxDistanceToWaypoints.Text, out distance))
                {
                    ErrorService.Add(this, this.txtMaxDistanceToWaypoints, "Sie müssen einen ganzzahliten positiven Wert eingeben");
                }
                else
                {
                    this.controller.MaxDistanceToTracking = distance;
                }

                // At least one file is needed; the controller gets the list only when it is not
                // empty.
                if (this.fileList.Count > 0)
                {
                    this.controller.Files = this.fileList;
                }
                else
                {
                    ErrorService.Add(this, this.listFiles, "Sie müssen mindestens eine Sammelstellenliste auswählen");
                }

                // If nothing is selected, the cast with "as" gives null.
                this.controller.Mode = this.cmbMode.SelectedItem as TrackingCollectionPointEquipmentMode;
                this.controller.DataMerge = this.cmbDataMerge.SelectedItem as DataMergeStrategy;
                this.controller.PositionMerge = this.cmbPositionMerge.SelectedItem as PositionMergeStrategy<Waste.CollectionPoints.CollectionPoint>;
                this.controller.DeleteExistingCollectionPoints = this.cbDeleteExistingCollectionPoints.IsChecked.GetValueOrDefault();
                this.controller.IgnoreCollectionPointsOutOfRange = this.cbIgnoreCollectionPointsOutsideOfRange.IsChecked.GetValueOrDefault();
                this.controller.IgnoreFirstLine = this.cbIgnoreFirstLine.IsChecked.GetValueOrDefault();

                // The controller runs only if all checks passed. Validate comes before
                // SetEnabled(false), so an exception from it reaches the catch while the controls
                // are still enabled.
                if (!ErrorService.HasErrors(this))
                {
                    this.controller.Validate();
                    this.SetEnabled(false);

                    // Returns at once; results arrive through controller_Finished or
                    // controller_Aborted.
                    this.controller.ExecuteAsThread();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ausführen der Sammelstellenausstattung", ex);
            }
        }

        private void listFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Filter = "CSV-Datei (*.csv)|*.csv",
                    Multiselect = true
                };

                // The file list is replaced only when the dialog is confirmed; cancelling keeps
                // the earlier selection.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    this.fileList.Clear();
                    this.fileList.AddRange(dialog.FileNames);
                    this.listFiles.ItemsSource = null;
                    this.listFiles.Items.Clear();
                    this.listFiles.ItemsSource = this.fileList;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ausführen der Sammelstellenausstattung", ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removes the points this window highlighted from the map.
            Impl.Instance.RenderingService.ClearHighlightedPoints(this);
        }

        private void listResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing first leaves at most one highlighted point, or none when the selection is
            // removed.
            Impl.Instance.RenderingService.ClearHighlightedPoints(this);

            if(this.listResults.SelectedItem != null)
            {
                // Entries in the results list are treated as notes, which give the point to
                // highlight and the position to jump to.
                Impl.Instance.RenderingService.SetHighlightedPoints(this, new[] { ((Geographic.Notes.Note)this.listResults.SelectedItem) }, Color.Red);
                this.mapHost.JumpToPlace(((Geographic.Notes.Note)this.listResults.SelectedItem).Position);
            }
        }
    }
}
