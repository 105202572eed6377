/*
 * Shows a dialog that turns a tracking into a point route. The constructor checks the tracking,
 * fills in the name and the collection-point search radius, and lists each distinct waypoint
 * comment as selected. The execute click asks before overwriting an existing route and disables
 * the inputs. It then shows the compression dialog modally for a separate tracking that carries
 * the new name, and starts the converter. The converter reports back through its Finished and
 * Aborted events, which both run on the UI thread. Finished replaces any route of the same name,
 * adds the new one, reports unmatched collection points, logs and closes. Aborted turns the inputs
 * back on.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.Trackings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaction logic for PointRouteFromTrackingXUI.xaml
    /// </summary>
    public partial class PointRouteFromTrackingXUI : System.Windows.Window
    {
        private Tracking tracking;
        /// <summary>
        /// Kept as a field because converter_Finished reads Route, Tracking and
        /// LinkCollectionPoints from it after the background run.
        /// </summary>
        private TrackingToPointRouteConverter converter;
        /// <summary>
        /// The list is bound to listComments and also handed to the converter, so edits and
        /// selections in the list are the ones the converter sees.
        /// </summary>
        private List<TrackingToPointRouteConverter.TrackingRouteComment> comments = new List<TrackingToPointRouteConverter.TrackingRouteComment>();

        public PointRouteFromTrackingXUI(Tracking tracking)
        {
            InitializeComponent();
            this.tracking = tracking;
            // A failed check throws out of the constructor, so the window is never built for a
            // tracking without a usable tour.
            Validate();

            this.txtPointRouteName.Text = tracking.Name;
            this.txtCollectionPointSearchDistance.Text = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToCollectionPoint.ToString();

            // Distinct collapses repeated comment texts into one entry. Each entry starts with the
            // route comment equal to the tracking comment, selected and not a popup.
            foreach (var comment in tracking.Where(wp => wp.HasComment).Select(wp => wp.Comment).Distinct())
            {
                comments.Add(
                    new TrackingToPointRouteConverter.TrackingRouteComment()
                    {
                        TrackingComment = comment,
                        RouteComment = comment,
                        IsSelected = true,
                        IsPopup = false
                    });
            }

            this.listComments.ItemsSource = comments;
        }

        private void Validate()
        {
            if (tracking == null)
            {
                throw new UserErrorException("Es wurde keine Aufzeichnung ausgewählt");
            }

            if (tracking.Tour == null)
            {
                throw new UserErrorException("Weisen Sie der Aufzeichnung einer Tour zu, damit Sie die Umwandlung in eine Route zum Nachfahren durchführen können!");
            }

            // The tour needs at least one of its two fractions; only both being null fails.
            if (tracking.Tour.FirstFraction == null && tracking.Tour.SecondFraction == null)
            {
                throw new UserErrorException("Die Tour die dieser Aufzeichnung zugeordnet wurde muss über mindestens eine Fraktion verfügen!");
            }
        }

        private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The same checks run again at execution time, not only when the dialog opens.
                Validate();

                if (Impl.Instance.Resources.ExistsAnywhere<PointRoute>(txtPointRouteName.Text))
                {
                    // Only Yes continues. No and Cancel both return with nothing changed; the
                    // existing route is deleted later, in converter_Finished.
                    if (MessageBox.Show(string.Format(
                        "Eine Route mit dem Namen '{0}' existiert bereits!\r\nWollen Sie die Route überschreiben?", txtPointRouteName.Text),
                        "Route existiert bereits", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The old route is replaced only once the conversion has finished, so it
                        // stays if the conversion fails or aborts.
                    }
                    else
                    {
                        return;
                    }
                }

                // Inputs stay disabled while the conversion runs; only converter_Aborted turns
                // them back on, because on success the window closes.
                SetEnabled(false);

                // The compression dialog and the converter work on this separate Tracking, which
                // carries the entered name. The selected tracking is used afterwards only for
                // logging.
                Tracking trackingToExecute = new Tracking(tracking);
                trackingToExecute.Name = txtPointRouteName.Text;

                TrackingCompressionXUI compressionDialog = new TrackingCompressionXUI(new List<Tracking>() {
                    trackingToExecute },
                    null);

                // ShowDialog blocks until the compression dialog closes, and its result is
                // ignored, so conversion starts however that dialog was left.
                compressionDialog.ShowDialog();

                converter = new TrackingToPointRouteConverter();
                this.statusbar.VerboseImplementation = converter;
                converter.Resources = Impl.Instance.Resources;
                converter.RemoveApproach = cbRemoveApproach.IsChecked.GetValueOrDefault();
                converter.RemoveDumps = cbRemoveDumps.IsChecked.GetValueOrDefault();
                converter.RemoveReturn = cbRemoveReturns.IsChecked.GetValueOrDefault();
                converter.LinkCollectionPoints = cbLinkCollectionPoints.IsChecked.GetValueOrDefault();
                // Unlike the compression dialog, this parse passes no fallback value.
                converter.CollectionPointSearchRadius = txtCollectionPointSearchDistance.Text.ToDouble();
                converter.RouteName = txtPointRouteName.Text;
                converter.Tracking = trackingToExecute;
                converter.Comments = this.comments;
                // The handlers are attached before the run starts, so neither event can be missed.
                converter.Finished += converter_Finished;
                converter.Aborted += converter_Aborted;
                // Both handlers go through Dispatcher.Invoke, so they may be raised off the UI
                // thread.
                converter.ExecuteAsThread();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Umwandeln der Aufzeichnung in eine Route zum Nachfahren", ex);
            }

        }

        private void converter_Aborted(object sender, Exception data)
        {
            // Back on the UI thread, where the controls may be touched.
            this.Dispatcher.Invoke(() =>
            {
                SetEnabled(true);
            });
        }

        private void converter_Finished(object sender, string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The old route is deleted only here, after the conversion finished, so an aborted
                // run leaves it in place.
                if (Impl.Instance.Resources.ExistsAnywhere<PointRoute>(txtPointRouteName.Text))
                {
                    Impl.Instance.Resources.DeletePointRoute(txtPointRouteName.Text);
                }
                Impl.Instance.Resources.Add<PointRoute>(converter.Route);

                int unassignedCollectionPointsCount = converter.Route.GetUnassignedCollectionPoints().Count();
                // The note appears only when linking was requested and something stayed unmatched;
                // for example, 3 unassigned points with linking off shows nothing.
                if (unassignedCollectionPointsCount > 0 && converter.LinkCollectionPoints)
                {
                    StringBuilder message = new StringBuilder("Die Aufzeichnung wurde in eine Route zum Nachfahren umgewandelt.");
                    message.AppendLine();
                    message.AppendFormat("Für {0} Sammelmarkierungen aus der Aufzeichnung konnten keine Sammelstellen aus der Sammelstellenliste gefunden werden.", unassignedCollectionPointsCount);
                    MessageBox.Show(message.ToString(), "Umwandlung abgeschlossen");
                }

                // Logged on the tracking selected in the dialog, not on the copy that was
                // converted.
                tracking.LogMessage(Impl.Instance.Account.ToString(),
                    String.Format("Aufzeichnung in Route zum Nachfahren umgewadelt! Routenname: {0}, Suchradius für Sammelstellenpunkte: {1}",
                        txtPointRouteName.Text,
                        PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToCollectionPoint)
                );

                // converter.Tracking is trackingToExecute, the copy passed in on execute.
                converter.Tracking.IsActive = false;
                converter.Route.IsActive = true;
                this.DoClose();
            });
        }

        private void SetEnabled(Boolean enabled)
        {
            // Invoke lets this run from the click handler and from converter callbacks alike.
            this.Dispatcher.Invoke(() =>
            {
                buttonExecute.IsEnabled = enabled;
                cbRemoveApproach.IsEnabled = enabled;
                cbRemoveDumps.IsEnabled = enabled;
                cbRemoveReturns.IsEnabled = enabled;
                txtPointRouteName.IsEnabled = enabled;
            });
        }

        private void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // ItemsSource is the comments list, so this changes the same objects the converter
                // receives.
                foreach (var trc in listComments.ItemsSource)
                {
                    (trc as TrackingToPointRouteConverter.TrackingRouteComment).IsSelected = true;
                }
            }
            catch (Exception ex)
            { 
                ExceptionXUI.Show("Fehler beim Selektieren aller Kommentare", ex);
            }
        }

        private void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same as select-all, but clears every entry so no comment is carried over unless
                // it is re-selected.
                foreach (var trc in listComments.ItemsSource)
                {
                    (trc as TrackingToPointRouteConverter.TrackingRouteComment).IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Selektieren aller Kommentare", ex);
            }
        }
    }
}
