/*
 * Search window over a scenario's collection points. Every change in one of the five filter boxes
 * rebuilds the list from the full scenario. Selecting an entry shows it in the detail control,
 * which is evaluated at the effective date passed in. Results are sorted only when at least one
 * filter is active.
 */
using zalnetec.awm.Maps;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste.CollectionPoints.Filter;
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Planning.Clustering {
    /// <summary>
    /// Interaktionslogik für SearchCollectionpointXUI.xaml
    /// </summary>
    public partial class SearchCollectionpointXUI : Window {
        private IMapHost mapHost;
        private Scenario scenario;

        /// <summary>
        /// Erstellt ein neues Suchfenster basierend auf dem MapHost und dem Szenario
        /// </summary>
        public SearchCollectionpointXUI(IMapHost mapHost, Scenario scenario, DateTime effectiveDate) {
            InitializeComponent();
            this.mapHost = mapHost;
            collectionPointUI.Initialize();
            // The effective date is set on the detail control before any point is selected, so the
            // first selection already uses it.
            collectionPointUI.EffectiveDate = effectiveDate;
            this.scenario = scenario;

            // At construction all boxes are empty, so this shows every scenario point in scenario
            // order.
            UpdateCollectionPointList();
        }

        /// <summary>
        /// All five handlers do the same thing: they recompute the whole list on each keystroke
        /// instead of narrowing the previous result.
        /// </summary>
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCollectionPointList();
        }

        private void streetFilter_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCollectionPointList();
        }

        private void housenumberFilter_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCollectionPointList();
        }

        private void zipCodeFilter_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCollectionPointList();
        }

        private void cityFilter_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCollectionPointList();
        }

        public void UpdateCollectionPointList() {
            // Dispatcher.Invoke runs the body on the window's UI thread. This lets the public
            // method be called from other threads, because reading the text boxes and setting
            // ItemsSource need that thread.
            Dispatcher.Invoke(() => {
                var filterCtrl = new CollectionPointFilterController();

                var filters = new List<CollectionPointFilter>();
                // Only non-empty boxes add a filter. The text, street, zip code and city filters
                // get false as their second argument; the house number filter takes no such
                // argument.
                if (!string.IsNullOrEmpty(txtFilter.Text))
                    filters.Add(CollectionPointFilter.GetTextFilter(txtFilter.Text, false));
                if (!string.IsNullOrEmpty(streetFilter.Text))
                    filters.Add(CollectionPointFilter.GetStreetFilter(streetFilter.Text, false));
                if (!string.IsNullOrEmpty(hnrFilter.Text))
                    filters.Add(CollectionPointFilter.GetHousenumberFilter(hnrFilter.Text));
                if (!string.IsNullOrEmpty(zipCodeFilter.Text))
                    filters.Add(CollectionPointFilter.GetZipcodeFilter(zipCodeFilter.Text, false));
                if (!string.IsNullOrEmpty(cityFilter.Text))
                    filters.Add(CollectionPointFilter.GetCityFilter(cityFilter.Text, false));

                // ToList copies the scenario's points, so filtering and sorting never touch the
                // scenario's own collection.
                var list = scenario.CollectionPoints.ToList();
                if (filters.Count > 0) {
                    list = filterCtrl.GetFilteredCollectionpoints(list, filters).ToList();
                    // sort nach city, street, hnr
                    list = list.OrderBy(i => i.Address.City).ThenBy(i => i.Address.Street).ThenBy(i => i.Address.Housenumber, new zalnetec.awm.Data.NaturalSortComparer<string>()).ToList();
                }

                listCollectionpoints.ItemsSource = list;
            });
        }

        private void listCollectionpoints_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // If the selected item is not a CollectionPoint, the cast gives null and the
                // detail control is cleared, as it is with no selection.
                if (listCollectionpoints.SelectedItem != null)
                    collectionPointUI.SelectedObject = listCollectionpoints.SelectedItem as Waste.CollectionPoints.CollectionPoint;
                else
                    collectionPointUI.SelectedObject = null;
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
