/*
 * Dialog for picking clusters. It keeps the full Items collection and rebuilds the visible list
 * whenever Items is set or a search starts. Clusters without a tour always stay visible, and the
 * others are filtered by their tour name. Selection can be preset before the dialog is shown and
 * read back afterwards.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering {
    /// <summary>
    /// Interaktionslogik für SelectClusterXUI.xaml
    /// </summary>
    public partial class SelectClusterXUI : Window
    {
        /// <summary>
        /// This holds the unfiltered clusters, so every search filters the complete set rather than
        /// the last result.
        /// </summary>
        private IEnumerable<Cluster> items;

        public SelectClusterXUI(bool multiSelect = false)
        {
            InitializeComponent();
            list.SelectionMode = multiSelect ? Microsoft.Windows.Controls.DataGridSelectionMode.Extended : Microsoft.Windows.Controls.DataGridSelectionMode.Single;
        }

        public IEnumerable<Cluster> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                UpdateList();
            }
        }

        private void UpdateList()
        {
            var searchTerm = txtSearch.Text;
            // string.Contains compares case-sensitively. A search for "Nord" shows tour "Nord 3"
            // and every tourless cluster, but hides "nord 3". An empty search term matches every
            // tour name. If items is null, Where throws.
            list.ItemsSource = items.Where(x => x.Tour == null || (x.Tour != null && x.Tour.Name.Contains(searchTerm)));
        }

        public ICollection<Cluster> SelectedItems
        {
            get
            {
                // The null-conditional returns an empty list when the grid is not available.
                // Otherwise the result is a new list, so changing it does not change the grid's
                // selection.
                if (list?.SelectedItems == null)
                    return new List<Cluster>();

                return list.SelectedItems.Cast<Cluster>().ToList();
            }
            set
            {
                // A null value leaves the current selection as it is. Any other value replaces the
                // selection completely.
                if (value == null)
                    return;

                list.SelectedItems.Clear();
                value.ForEach(v => list.SelectedItems.Add(v));
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Any exception from filtering, such as Items not being set, is shown to the user instead
        /// of being thrown.
        /// </summary>
        private void SearchBox_SearchStart()
        {
            try
            {
                this.UpdateList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen in der Tourenliste", ex);
            }
        }
    }
}
