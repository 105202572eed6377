/*
 * Shows a dialog that shrinks a point route using up to three optional passes, each switched on by
 * its own checkbox. The thresholds start from the analysis defaults in the configuration. On the
 * compress click the passes run in a fixed order: duplicate waypoints, then near waypoints, then
 * path points. Each pass checks its own numbers only when its checkbox is ticked. Route change
 * notifications are off during the passes and are restored in the finally block, so bound views
 * get one refresh whether or not a pass fails.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaktionslogik für PointRouteCompressionXUI.xaml
    /// </summary>
    public partial class PointRouteCompressionXUI : Window
    {
        private IMapHost mapHost;
        private PointRoute route;

        /// <summary>
        /// One compression helper per dialog, reused by every click on the compress button.
        /// </summary>
        private PointBaseCompression compression = new PointBaseCompression();

        public PointRouteCompressionXUI(PointRoute route, IMapHost mapHost)
        {
            InitializeComponent();
            this.route = route;
            this.mapHost = mapHost;

            cbDeleteClones.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteDuplicates;
            cbDeleteNearPoints.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteNearPoints;
            txtMinWaypointDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeleteNearPointsDistance.ToString();
            cbDeletePathPoints.IsChecked = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionDeletePathPoints;
            txtPathDeviation.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathDeviation.ToString();
            txtMinDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathMinDistance.ToString();
            txtMaxDistance.Text = PrisatraLibraryConfiguration.Instance.Analysis.DefaultCompressionPathMaxDistance.ToString();
        }

        private void buttonCompress_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Suppresses per-point notifications while points are deleted; the finally block
                // turns them back on in every case.
                this.route.IsPropertyChangedNotificationEnabled = false;
                if (cbDeleteClones.IsChecked.GetValueOrDefault())
                {
                    // The duplicate option reuses the near-neighbour pass with distance 0, while
                    // the next option passes the user's distance.
                    compression.DeleteNearNeighbours(this.route, PointBaseType.WEGPUNKT, 0);
                }

                if (cbDeleteNearPoints.IsChecked.GetValueOrDefault())
                {
                    // The -1 argument is a non-positive default, so if it is returned the check
                    // below rejects it just like 0 or a negative entry.
                    double minWaypointDistance = txtMinWaypointDistance.Text.ToDouble(-1);
                    if (minWaypointDistance <= 0)
                    {
                        // Throwing here goes to the catch, but the duplicate pass may already have
                        // changed the route, and that change stays.
                        throw new FormatException("Der Wert für 'Punkte mit Abstand kleiner als (x)m löschen' muss eine positive Zahl sein");
                    }

                    compression.DeleteNearNeighbours(this.route, PointBaseType.WEGPUNKT, minWaypointDistance);
                }

                if (cbDeletePathPoints.IsChecked.GetValueOrDefault())
                {
                    double pathDeviation = txtPathDeviation.Text.ToDouble(-1);
                    double minDistance = txtMinDistance.Text.ToDouble(-1);
                    double maxDistance = txtMaxDistance.Text.ToDouble(-1);

                    // All three values are checked before the pass runs, so one bad value skips it
                    // entirely; for example deviation 5, min 0, max 50 stops at the minimum check.
                    if (pathDeviation <= 0)
                    {
                        throw new UserErrorException("Die Pfadabweichung muss eine positive Zahl sein");
                    }

                    if (minDistance <= 0)
                    {
                        throw new UserErrorException("Die Minimaldistanz für die Kompression mit Pfadabweichung muss eine positive Zahl sein");
                    }

                    if (maxDistance <= 0)
                    {
                        throw new UserErrorException("Die Maximaldistanz für die Kompression mit Pfadabweichung muss eine positive Zahl sein");
                    }

                    // Unlike the two waypoint passes, this pass works on every type in
                    // PointBaseTypes.Removables.
                    compression.DeleteByHeadingDifference(route, PointBaseTypes.Removables, pathDeviation, minDistance, maxDistance);
                }

                // Redraw and close happen only when no pass threw; on an error the window stays
                // open so the values can be corrected.
                Impl.Instance.RenderingService.UpdateLayerItem(route, true);

                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Komprimieren der Route zum Nachfahren", ex);
            }
            finally
            {
                // Notifications are turned back on before the list-changed and Count events are
                // raised, and this runs after success and failure alike.
                this.route.IsPropertyChangedNotificationEnabled = true;
                this.route.RaiseListChangedEvent();
                this.route.OnPropertyChanged("Count");
            }
        }
    }
}
