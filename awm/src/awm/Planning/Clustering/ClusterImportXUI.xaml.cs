/*
 * Copies clusters from a clustering of another scenario into the controller's current clustering.
 * Picking a scenario fills the clustering combo box, and picking a clustering fills the cluster
 * list with wrapper items that carry a selection flag. The import button passes each checked
 * cluster to the controller. The target clustering is read once in the constructor and shared by
 * the handlers, while select-all and select-none only flip the flags on the listed wrappers.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Planning.Scenarios;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering
{
    public partial class ClusterImportXUI : Window
    {
        private ClusteringController controller;
        /// <summary>
        /// Taken from controller.Clustering when the window is built, so a later switch of the
        /// controller's clustering does not change where imports go.
        /// </summary>
        private ClusterSet target;

        public ClusterImportXUI(ClusteringController controller)
        {
            InitializeComponent();

            // The combo box holds scenario names, not Scenario objects, so the handlers resolve
            // the selected item again by its ToString.
            this.cmbScenario.ItemsSource = Impl.Instance.Resources.GetAllNames<Scenario>(false);

            this.txtImportClustering.Content = controller.Clustering.Name;

            target = controller.Clustering;
            this.controller = controller;
        }

        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the wrappers currently shown; if no clustering has been chosen yet,
                // ItemsSource is null, this cast throws, and the catch below reports it.
                var selectedItems = this.listClusters.ItemsSource
                    .Cast<ImportCluster>()
                    .Where(c => c.IsSelected)
                    .ToList();

                // With no scenario or no checked cluster the click does nothing and the window
                // stays open.
                if (cmbScenario.SelectedItem == null || selectedItems.Count == 0)
                    return;

                var scenario = Impl.Instance.Resources.Get<Scenario>(cmbScenario.SelectedItem.ToString());

                // Uses the default equality of the collection point type; for example, a source
                // with points {A, B} and a target with {B, C} share only B.
                var commonCollectionPoints = scenario.CollectionPoints.Intersect(target.Scenario.CollectionPoints);
                if (!commonCollectionPoints.Any())
                {
                    var msgResult = MessageBox.Show($"Das Planungsprojekt aus dem Sie die Abfuhrgebiete importieren wollen hat keine gemeinsamen Sammelstellen mit dem Planungsprojekt in das Sie importieren wollen. Als Ergebnis würden Sie lediglich eine Liste mit leeren Abfuhrgebieten erhalten, aber keine Sammelstellen zuordnen. Wollen Sie trotzdem fortfahren?",
                        "Planungsprojekte haben keine gemeinsamen Sammelstellen", MessageBoxButton.YesNo);
                    if (msgResult == MessageBoxResult.No)
                        return;
                }

                if (target != null)
                {
                    // Existing clusters are dropped only when the box is ticked and the user
                    // confirms; answering No keeps them and the import still continues.
                    if (this.cbDeleteExistingClusters.IsChecked == true)
                        if (MessageBox.Show("Sind Sie sicher, dass Sie die existierenden Abfuhrgebiete in der Planung '" + target.Name + "' löschen möchten?",
                            "Existierende Abfuhrgebiete löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            target.Clusters.Clear();

                    // Asked once, and the answer applies to every selected cluster.
                    var copyTourRoutes = MessageBox.Show($"Für einige Abfuhrgebiete könnten bereits Routen erstellt worden sein. Wir können diese Routen jeweils mitkopieren, damit Sie die kopierten Abfuhrgebiete auf separaten Kopien der Routen simulieren können. Wollen Sie die Routen ggf. kopieren?", "Routen auch kopieren?", MessageBoxButton.YesNo) == MessageBoxResult.Yes;

                    // Clusters are created in list order, one controller call per checked wrapper.
                    foreach (var c in selectedItems)
                        controller.CreateCluster(c.Cluster, true, copyTourRoutes);

                    MessageBox.Show("Die ausgewählten Abfuhrgebiete wurden importiert!");
                    // Reached only after every cluster was created; if an exception occurs, the
                    // window stays open behind the error dialog.
                    this.DoClose();
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Importieren der Abfuhrgebiete aus einer anderen Planung", exc);
            }
        }

        public void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs args)
        {
            try
            {
                // Setting IsSelected raises a change notification, so bound check boxes update
                // without resetting ItemsSource.
                foreach (ImportCluster i in this.listClusters.ItemsSource)
                {
                    i.IsSelected = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Auswählen aller Abfuhrgebiete", exc);
            }
        }

        public void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs args)
        {
            try
            {
                foreach (ImportCluster i in this.listClusters.ItemsSource)
                {
                    i.IsSelected = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Abwählen aller Abfuhrgebiete", exc);
            }
        }

        private void cmbScenario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cleared first so clusterings of the previously chosen scenario cannot stay
                // selectable while the new one loads.
                this.cmbClustering.ItemsSource = null;

                if (this.cmbScenario.SelectedItem != null)
                {
                    this.waitXUI.DoWait("Planungsprojekt wird geladen...", () =>
                    {
                        // The work touches cmbScenario and cmbClustering, so it is marshalled onto
                        // the window's dispatcher while the wait overlay is shown.
                        this.Dispatcher.Invoke(() =>
                        {
                            var scen = Impl.Instance.Resources.Get<Scenario>(this.cmbScenario.SelectedItem.ToString());
                            this.cmbClustering.ItemsSource = scen.Clusterings;
                        });
                    });
                }
            }
            catch (Exception exc)
            {
                ExceptionXUI.Show("Fehler beimn Laden des Planungsprojekts", exc);
            }
        }

        private void cmbClustering_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.listClusters.ItemsSource = null;

            if (cmbClustering.SelectedItem != null)
            {
                var sc = cmbClustering.SelectedItem as ClusterSet;
                // A fresh wrapper list is built on every change, so all flags start unchecked for
                // the newly chosen clustering.
                var items = new List<ImportCluster>();
                foreach (Cluster c in sc.Clusters)
                {
                    items.Add(new ImportCluster() { Cluster = c });
                }
                this.listClusters.ItemsSource = items;
            }
        }

        /// <summary>
        /// Pairs a cluster with a check flag for the list, and both setters raise change
        /// notifications so bindings refresh.
        /// </summary>
        public class ImportCluster : PropertyChangedNotifier
        {
            private bool isSelected;
            private Cluster cluster;

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public Cluster Cluster
            {
                get { return cluster; }
                set
                {
                    cluster = value;
                    OnPropertyChanged("Cluster");
                }
            }
        }
    }
}
