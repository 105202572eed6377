/*
 * Shows a dialog that sets or clears markers on one point route. The minimum connection length
 * starts from the analysis configuration. Execute accepts only a whole number of at least 0. It
 * then computes markers with that length and closes with a DialogResult of true. Clear removes the
 * markers and leaves the dialog open.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.PointRoutes.Marker;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaktionslogik für PointRouteMarkersXUI.xaml
    /// </summary>
    public partial class PointRouteMarkersXUI : Window
    {
        private PointRoute route;
        /// <summary>
        /// Starts at -1 and is overwritten by TryParse on every execute click.
        /// </summary>
        private int minimumConnectionLength = -1;

        public PointRouteMarkersXUI(PointRoute route)
        {
            InitializeComponent();

            this.route = route;

            this.txtMinimumConnectionLength.Text = PrisatraLibraryConfiguration.Instance.Analysis.MinConnectionLength.ToString();
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Zero is accepted. A text such as "12.5" fails the integer parse, as does a
                // negative number, and both return after the message.
                if (!int.TryParse(txtMinimumConnectionLength.Text, out minimumConnectionLength) || minimumConnectionLength < 0)
                {
                    MessageBox.Show("Sie müssen eine positive Zahl für die minimale Verbindungsstreckenlänge eingeben");
                    return;
                }

                PointRouteMarker marker = new PointRouteMarker();
                marker.CalculateMarkers(this.route, this.minimumConnectionLength);

                // Setting DialogResult tells the caller that markers were computed.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Automatischen Setzen der Marker", ex);
            }
        }

        /// <summary>
        /// Clearing sets no DialogResult and keeps the window open.
        /// </summary>
        private void buttonClear_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                PointRouteMarker marker = new PointRouteMarker();
                marker.ClearMarkers(this.route);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Marker", ex);
            }
        }
    }
}
