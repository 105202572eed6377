/*
 * Backs the configuration screen. On construction it shows or hides each settings tab according to
 * the current user's access rights. Its handlers save settings, open the log directory, show the
 * proxy dialog and keep the status bar's help page in step with the selected tab. Saving first
 * pushes pending edits from three embedded editors and only then stores the settings remotely.
 * Each handler catches exceptions and shows them in an error dialog instead of letting them escape
 * the UI event.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Configuration
{

    /// <summary>Interaktionslogik für ConfigurationXUI.xaml</summary>
    public partial class ConfigurationXUI : UserControl
    {



        #region -  construction  -
        public ConfigurationXUI()
        {
            // Must run first, because the tab fields used below are created from the XAML here.
            InitializeComponent();

            // Each tab's visibility follows one access-right key, and tab names and keys do not
            // always match: the vehicles tab checks "Configuration.VehicleFleet" and the routes
            // tab checks "Configuration.ArcRoutes".
            UacVisualHelper.SetVisibility(tabMap, Impl.Instance.IsUacAllowed("Maps.Access"));
            UacVisualHelper.SetVisibility(tabRegions, Impl.Instance.IsUacAllowed("Configuration.Regions"));
            UacVisualHelper.SetVisibility(tabTrackings, Impl.Instance.IsUacAllowed("Configuration.Trackings"));
            UacVisualHelper.SetVisibility(tabAnalysis, Impl.Instance.IsUacAllowed("Configuration.Analysis"));
            UacVisualHelper.SetVisibility(tabVehicles, Impl.Instance.IsUacAllowed("Configuration.VehicleFleet"));
            UacVisualHelper.SetVisibility(tabSearch, Impl.Instance.IsUacAllowed("Configuration.Search"));
            UacVisualHelper.SetVisibility(tabPointRoutes, Impl.Instance.IsUacAllowed("Configuration.PointRoutes"));
            UacVisualHelper.SetVisibility(tabCollectionPoints, Impl.Instance.IsUacAllowed("Configuration.CollectionPoints"));
            UacVisualHelper.SetVisibility(tabCollectionVats, Impl.Instance.IsUacAllowed("Configuration.Bins"));
            UacVisualHelper.SetVisibility(tabIntersections, Impl.Instance.IsUacAllowed("Configuration.Intersections"));
            UacVisualHelper.SetVisibility(tabRoadNetworks, Impl.Instance.IsUacAllowed("Configuration.RoadNetworks"));
            UacVisualHelper.SetVisibility(tabRoutes, Impl.Instance.IsUacAllowed("Configuration.ArcRoutes"));
            UacVisualHelper.SetVisibility(tabScenarios, Impl.Instance.IsUacAllowed("Configuration.Scenarios"));
            UacVisualHelper.SetVisibility(tabClustering, Impl.Instance.IsUacAllowed("Configuration.Clustering"));
            UacVisualHelper.SetVisibility(tabSimulations, Impl.Instance.IsUacAllowed("Configuration.Simulations"));
            UacVisualHelper.SetVisibility(tabLocations, Impl.Instance.IsUacAllowed("Configuration.Locations"));
        }
        #endregion


        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // If committing throws, SaveRemoteSettings is skipped, so the remote save never runs
            // after a failed commit.
            try
            {
                CommitChanges();
                Impl.Instance.SaveRemoteSettings();
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Einstellungen", ex);
            }
        }


        /// <summary>
        /// Writes pending edits of the point-route, tracking and vehicle-fleet editors in this
        /// order; an exception from one stops the later ones.
        /// </summary>
        private void CommitChanges()
        {
            pointRouteConfigXUI.CommitChanges();
            trackingConfigXUI.CommitChanges();
            vehicleFleetConfigXUI.CommitChanges();
        }


        private void buttonShowLogArchive_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Process.Start on a directory path opens it in the shell's file browser; a
                // missing directory raises an exception that is shown below.
                Process.Start(PrisatraLibraryConfiguration.Instance.Developer.LoggingDirectory);
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Log-Archivs", ex);
            }
        }


        private void buttonProxySettings_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var window = new ProxySettings();
                // ShowDialog blocks until the proxy window is closed.
                window.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Beim Anzeigen des Dialogs für die Proxy-Einstellungen ist ein Fehler aufgetreten!", ex);
            }

        }

        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The pattern match also rejects a null selection, which falls through to the
                // generic help page.
                if (tabs.SelectedItem is TabItem tab)
                {
                    // For example, selecting "Karte" gives the help page "PRISATRA awm Einstellungen
                    // Karte".
                    statusbar.HelpPage = $"PRISATRA awm Einstellungen {tab.Header?.ToString()}";
                }
                else
                {
                    statusbar.HelpPage = $"PRISATRA awm Einstellungen";
                }
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
