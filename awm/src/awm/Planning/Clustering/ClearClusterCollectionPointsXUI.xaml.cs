/*
 * Shows cluster and collection point pairs in a list, with the selected pair's collection point in
 * a detail control. On OK it calls Remove on each selected pair's cluster with that pair's point,
 * then closes with DialogResult true. Items must be set before anything can be selected or
 * removed.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tuple = System.Tuple<zalnetec.awm.Planning.Clustering.Cluster, zalnetec.awm.Waste.CollectionPoints.CollectionPoint>;

namespace zalnetec.awm.Planning.Clustering {
    /// <summary>
	/// Interaktionslogik für ClearClusterCollectionPointsXUI.xaml
	/// </summary>
	public partial class ClearClusterCollectionPointsXUI : Window {
        public ClearClusterCollectionPointsXUI() {
			this.InitializeComponent();
            // The detail control is created by InitializeComponent, so it can only be initialized
            // after that call.
            this.collectionPointUI.Initialize();
        }

        /// <summary>
        /// Write-only. It flattens the dictionary into one row per pair: {A:[p1,p2], B:[p3]}
        /// becomes the rows (A,p1), (A,p2), (B,p3). Tuple is the alias for System.Tuple&lt;Cluster,
        /// CollectionPoint&gt;.
        /// </summary>
        public Dictionary<Cluster, IEnumerable<Waste.CollectionPoints.CollectionPoint>> Items {
            set {
                var list = new List<Tuple>();
                foreach (var cluster in value.Keys) {
                    foreach(var col in value[cluster]) {
                        list.Add(new Tuple(cluster, col));
                    }
                }
                this.list.ItemsSource = list;
            }
        }

        public Tuple SelectedItem {
            get {
                return this.list.SelectedItem as Tuple;
            }
        }

        /// <summary>
        /// The cast only works because every row was built by the Items setter.
        /// </summary>
        public IEnumerable<Tuple> SelectedItems {
            get {
                return this.list.SelectedItems.Cast<Tuple>();
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e) {
            try {
                // An exception stops the loop, so later pairs are left untouched. Even then, the
                // error is shown and the dialog still closes with DialogResult true.
                foreach (var item in this.SelectedItems) {
                    item.Item1.Remove(item.Item2);
                }
            }
            catch(Exception ex) {
                Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Bereinigen der Toureplanung", ex);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // With no selection the null-conditional yields null, which clears the detail
                // control.
                collectionPointUI.SelectedObject = (list.SelectedItem as Tuple)?.Item2;
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
