/*
 * Finds breaks in one or more trackings and shows them both in a list and on the map. The
 * constructor fills five parameter boxes from the analysis configuration, and the list starts
 * empty. When the button is released, the inputs are read, one TrackingMarker collects the breaks
 * of every tracking, and the list shows them sorted. UpdateRendering then draws each listed break
 * in red and labels it with its duration. Selecting a list entry moves the map to that break, and
 * closing the window removes what this window drew.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Maps;
using zalnetec.awm.Transport.Trackings.Markers;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Transport.Trackings
{
    public partial class TrackingCalculateMarkersXUI : Window
    {
        /// <summary>
        /// Trackings analysed together; their breaks end up in one combined list.
        /// </summary>
        private readonly IEnumerable<Tracking> trackings;
        private readonly IMapHost mapHost;

        /// <summary>
        /// Erstellt eine Instanz des <see cref="TrackingCalculateMarkersXUI"/>-Fensters.
        /// </summary>
        /// <param name="trackings">Aufzeichnung, für die die Pausen berechnet werden sollen</param>
        public TrackingCalculateMarkersXUI(IEnumerable<Tracking> trackings, IMapHost mapHost)
        {
            this.InitializeComponent();
            this.mapHost = mapHost;

            this.trackings = trackings;
            this.txtMinTimeLeap.Text = Configuration.PrisatraLibraryConfiguration.Instance.Analysis.MinBreakTimeLeap.ToString();
            this.txtMinimumConnectionLength.Text = Configuration.PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength.ToString();
            this.txtDumpArea.Text = Configuration.PrisatraLibraryConfiguration.Instance.Analysis.DumpArea.ToString();
            this.txtSearchRadiusBreakLocations.Text = Configuration.PrisatraLibraryConfiguration.Instance.Analysis.SearchRadiusBreakLocations.ToString();
            this.txtMaxBreakRadius.Text = Configuration.PrisatraLibraryConfiguration.Instance.Analysis.MaxBreakMovementRange.ToString();
            // The list stays empty until a calculation has run.
            this.listBreaks.ItemsSource = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Highlighted lines are registered with this window as owner, so only this window's
            // lines are cleared here.
            Impl.Instance.RenderingService.ClearHighlightedLines(this);
            Impl.Instance.RenderingService.RemoveTextInformation();
        }

        private void listBreaks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.listBreaks.SelectedItem is TrackingBreak trackingBreak)
                {
                    // A break whose waypoint list is empty makes First throw, and the catch below
                    // reports that as a selection error.
                    this.mapHost.JumpToPlace(trackingBreak.Waypoints.First().Position);
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Pause", ex);
            }
        }

        private void buttonCalculateMarkers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.CalculateMarkers();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Berechnen der Marker", ex);
            }
            finally
            {
                // This runs after an early return or an exception too, so the map always matches
                // the list, which may still hold the previous result.
                this.UpdateRendering();
            }
        }

        private void CalculateMarkers()
        {
            // Text that is not a number or is negative stops the calculation with a message, but
            // zero is accepted; the list and status bar stay as they were.
            if (!int.TryParse(this.txtDumpArea.Text, out int dumpArea) || dumpArea < 0)
            {
                MessageBox.Show("Sie müssen eine positive Zahl für die Reichweite der Entladezone eingeben");
                return;
            }
            if (!int.TryParse(this.txtMinimumConnectionLength.Text, out int minimumConnectionLength) || minimumConnectionLength < 0)
            {
                MessageBox.Show("Sie müssen eine positive Zahl für die minimale Verbindungsstreckenlänge eingeben");
                return;
            }

            // These three values are not checked with a message; they are read with ToInt and the
            // defaults given here.
            var minTimeLeap = this.txtMinTimeLeap.Text.ToInt(int.MaxValue);
            var maxBreakRange = this.txtMaxBreakRadius.Text.ToInt(0);
            var searchRadius = this.txtSearchRadiusBreakLocations.Text.ToInt(0);

            var breaks = new List<TrackingBreak>();

            // Tour locations are loaded once and the same marker instance is used for every
            // tracking.
            var marker = new TrackingMarker()
            {
                TourLocations = Impl.Instance.Resources.GetAll<Geographic.Locations.TourLocation>()
            };

            for (var i = 0; i < this.trackings.Count(); i++)
            {
                breaks.AddRange(marker.CalculateMarkers(this.trackings.ElementAt(i), minimumConnectionLength, dumpArea, minTimeLeap, maxBreakRange, searchRadius));
            }

            // Progress is set to complete only after all trackings have been processed.
            this.statusbar.DisplayProgress(100);

            //Pausen in der Liste anzeigen
            this.listBreaks.ItemsSource = breaks.OrderBy(x => x.Tracking.Name).ThenBy(x => x.Start).ThenBy(x => x.End).ToList();

            // For example, three breaks show "3 Pausen gefunden" and none shows "Keine Pausen
            // gefunden!".
            this.statusbar.DisplayMessage(breaks.Count == 0 ? "Keine Pausen gefunden!" : $"{breaks.Count} Pausen gefunden", false);
        }

        /// <summary>
        /// Aktualisiert die Linien, die auf der Karte ausgewählt werden.
        /// </summary>
        private void UpdateRendering()
        {
            // The old lines and labels are removed first, so breaks that are no longer listed
            // disappear from the map.
            Impl.Instance.RenderingService.ClearHighlightedLines(this);
            Impl.Instance.RenderingService.RemoveTextInformation();

            foreach (var item in this.listBreaks.Items)
            {
                if (item is TrackingBreak trackingBreak)
                {
                    // Copying the waypoints into a tracking lets the rendering service draw a
                    // break as a line, and the extent of that copy gives the position of the
                    // label.
                    var breakTracking = Tracking.CreateWaypointCopy(trackingBreak.Waypoints);
                    Impl.Instance.RenderingService.AddOrUpdateHighlightedLines(this, new[] { breakTracking }, Color.Red);

                    Impl.Instance.RenderingService.AddTextInformation(breakTracking.Extent.GetCenter(),
                        trackingBreak.Duration.ToHumanString());
                }
            }
        }

        /// <summary>
        /// Selecting all text on focus means typed input replaces the value; failures, such as a
        /// sender that is not a TextBox, are only logged.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                ((TextBox)sender).SelectAll();
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }
    }
}
