/*
 * Dialog for picking one or several cluster sets from the list given through Items. A caller reads
 * SelectedItem or SelectedItems. OK sets DialogResult true and closes.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering {
    /// <summary>
    /// Interaktionslogik für SelectClusterSetXUI.xaml
    /// </summary>
    public partial class SelectClusterSetXUI : Window {
        public SelectClusterSetXUI(bool multiSelect = false) {
            InitializeComponent();
            // Extended mode allows several rows to be selected, while Single allows only one. The
            // multiSelect flag picks the mode once, at construction.
            if (multiSelect)
                list.SelectionMode = Microsoft.Windows.Controls.DataGridSelectionMode.Extended;
            else
                list.SelectionMode = Microsoft.Windows.Controls.DataGridSelectionMode.Single;
        }

        public IEnumerable<ClusterSet> Items {
            get {
                // Enumerable.Cast throws ArgumentNullException if Items was never set and
                // ItemsSource is still null.
                return list.ItemsSource.Cast<ClusterSet>();
            }
            set {
                list.ItemsSource = value;
            }
        }

        /// <summary>
        /// With several rows selected, this returns only the grid's SelectedItem; SelectedItems
        /// returns them all.
        /// </summary>
        public ClusterSet SelectedItem {
            get {
                return list.SelectedItem as ClusterSet;
            }
        }

        public IEnumerable<ClusterSet> SelectedItems {
            get {
                return list.SelectedItems.Cast<ClusterSet>();
            }
        }

        /// <summary>
        /// There is no check for a selection, so OK with nothing selected still returns true.
        /// </summary>
        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }
    }
}
