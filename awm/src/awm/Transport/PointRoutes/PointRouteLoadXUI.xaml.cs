/*
 * Shows a WPF dialog that lists point routes from the resource store and lets the user filter,
 * check, load or delete them. Window_Loaded fetches every route item on a background thread, then
 * fills the fraction combo box, the tour list and the route list; every filter control later
 * re-runs UpdateTourList or UpdatePointRouteList, and a tour refresh always ends in a route
 * refresh because routes are filtered by the checked tours. allPointRoutes holds the unfiltered
 * items and filteredPointRoutes the shown subset, which the load, select and delete actions read.
 * The update methods do their UI work through Dispatcher.Invoke, so they can be called from
 * background threads or the UI thread.
 */
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Microsoft.Windows.Controls;
using System.Threading;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Data;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Window wich enables the selection of point routes from the database.
    /// </summary>
    public partial class PointRouteLoadXUI : Window
    {
        #region Fields
        /// <summary>
        /// Source for all queries and layer change events; set once in the constructor.
        /// </summary>
        private ResourceManager resources;
        /// <summary>
        /// Unfiltered route items; replaced as a whole on load and after a delete, and assigned
        /// from the background load thread.
        /// </summary>
        private List<PointRouteLoadItem> allPointRoutes = new List<PointRouteLoadItem>();
        /// <summary>
        /// The same instance is bound as listRoutes.ItemsSource and is cleared and refilled in
        /// place, so checks on routes hidden by the current filter are never loaded or toggled by
        /// the select buttons.
        /// </summary>
        private List<PointRouteLoadItem> filteredPointRoutes = new List<PointRouteLoadItem>();

        /// <summary>
        /// Popup menu from the window resources whose checked items choose which edit states the
        /// route list shows.
        /// </summary>
        private ContextMenu editStateFilterMenu;
        private MenuItem menuItemEditStateNew;
        private MenuItem menuItemEditStateAccepted;
        private MenuItem menuItemEditStateUncertain;
        private MenuItem menuItemEditStateRejected;
        private MenuItem menuItemEditStateMasterRecord;
        #endregion

        #region Constructor
        /// <summary>
        /// Needs the resource manager before anything else, because the layer subscriptions and
        /// every later query go through it.
        /// </summary>
        public PointRouteLoadXUI(ResourceManager resources)
        {
            // Initialize window components
            InitializeComponent();
            // Initialize fields
            this.resources = resources;
            // Keeps the tour list in its loading state until UpdateTourList first assigns its
            // items.
            listTours.IsLoading = true;
            // The menu lives in the resource dictionary, not in the window tree, so its items are
            // located by name with LogicalTreeHelper; the names must match those in the XAML or
            // the fields stay null and UpdatePointRouteList fails on IsChecked.
            this.editStateFilterMenu = this.Resources["editStateFilterMenu"] as ContextMenu;
            this.menuItemEditStateNew = LogicalTreeHelper.FindLogicalNode(editStateFilterMenu, "menuItemEditStateNew") as MenuItem;
            this.menuItemEditStateUncertain = LogicalTreeHelper.FindLogicalNode(editStateFilterMenu, "menuItemEditStateUncertain") as MenuItem;
            this.menuItemEditStateAccepted = LogicalTreeHelper.FindLogicalNode(editStateFilterMenu, "menuItemEditStateAccepted") as MenuItem;
            this.menuItemEditStateRejected = LogicalTreeHelper.FindLogicalNode(editStateFilterMenu, "menuItemEditStateRejected") as MenuItem;
            this.menuItemEditStateMasterRecord = LogicalTreeHelper.FindLogicalNode(editStateFilterMenu, "menuItemEditStateMasterRecord") as MenuItem;

            // Changes to the fraction or tour layers refresh the matching list; these events may
            // arrive on any thread, which the update methods handle through the dispatcher.
            resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            resources.GetILayer<Tour>().ItemsChanged += TourLayer_ItemsChanged;

            // Both the edit state menu and the edit state column are hidden unless the current
            // user holds the "CanChangeEditState" permission.
            UacVisualHelper.SetVisibility(editStateFilterMenu, Impl.Instance.IsUacAllowed("CanChangeEditState"));
            UacVisualHelper.SetVisibility(columnEditState, Impl.Instance.IsUacAllowed("CanChangeEditState"));
        }

        private void FractionLayer_ItemsChanged(ILayer sender)
        {
            UpdateFractionList();
        }

        private void TourLayer_ItemsChanged(ILayer sender)
        {
            UpdateTourList();
        }
        #endregion

        #region Eventhandler
        /// <summary>
        ///  This method is called when the window is loaded. It loads in a parallel thread the point routes,
        ///  fractions and tours from the database and fill them into their UIs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading runs off the UI thread so the window stays responsive; each update method
            // marshals its own control access back to the dispatcher.
            Thread backgroundLoadThread = new Thread(() =>
            {
                try
                {
                    // Assigned before the list updates so that UpdatePointRouteList filters the
                    // freshly loaded items.
                    allPointRoutes = resources.GetPointRouteLoadItems();
                    // Initialize UI: Fraction list
                    UpdateFractionList();
                    // Initialize UI: Tours list
                    UpdateTourList();
                    // Initialize UI: Point routes list
                    UpdatePointRouteList();
                }
                catch (Exception ex)
                {
                    // The error dialog is a window, so it is shown on the UI thread rather than on
                    // the loader thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        ExceptionXUI.Show("Fehler beim Laden der Routen", ex);
                    });
                }
            });
            backgroundLoadThread.Start();
        }

        /// <summary>
        /// This event handler method is called when user clicks in the UI "load" button.
        /// It invokes the loading of the checked point routes from the database and closes the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLoad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Get selected point route names
                List<string> names = GetCheckedPointRoutes();
                // With nothing checked the click does nothing.
                if (names.Count <= 0)
                    return;

                // The names are collected on the UI thread before the thread starts, because
                // GetCheckedPointRoutes reads bound items.
                Thread backgroundLoader = new Thread(() =>
                {
                    try
                    {
                        // Disables the whole window while routes are fetched so no further clicks
                        // or filter changes arrive meanwhile.
                        SetEnabled(false);

                        statusBar.DisplayMessage("Routen zum Nachfahren werden geladen", false);

                        IList<PointRoute> selectedRoutes = new List<PointRoute>();

                        for (int i = 0; i < names.Count; i++)
                        {
                            // Each route is fetched by name one at a time; progress is reported
                            // with the zero-based index, so for three names the bar shows 0, 1 and
                            // 2 of 3.
                            PointRoute route = resources.Get<PointRoute>(names[i]);
                            selectedRoutes.Add(route);
                            statusBar.DisplayProgress(i, names.Count);
                        }

                        // The window closes only after every checked route has been fetched; an
                        // exception skips the close and shows an error instead.
                        this.DoClose();
                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ExceptionXUI.Show("Fehler beim Laden der Routen zum Nachfahren", ex);
                        });
                    }
                    finally
                    {
                        // Runs on success and on failure, so the window is enabled again even when
                        // fetching throws.
                        SetEnabled(true);
                    }
                });

                backgroundLoader.Start();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden der Routen zum Nachfahren", ex);
            }
        }

        /// <summary>
        /// This method returns a list with the selected point route names.
        /// </summary>
        /// <returns>names of the selected point routes.</returns>
        private List<string> GetCheckedPointRoutes()
        {
            // Names come out in the order of filteredPointRoutes, that is, the order shown in the
            // list.
            List<string> selectedPointRoutesNames = new List<string>();

            foreach (PointRouteLoadItem t in filteredPointRoutes)
            {
                if (t.IsChecked)
                    selectedPointRoutesNames.Add(t.Name);
            }

            return selectedPointRoutesNames;
        }

        private void SetEnabled(bool enabled)
        {
            // Invoke blocks the caller until the UI thread has applied the value, so the change is
            // in place when a background caller continues.
            this.Dispatcher.Invoke(() =>
            {
                this.IsEnabled = enabled;
            });
        }

        /// <summary>
        /// This method is called when user check a tour.
        /// It make an update of the point route UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listTour_ItemIsCheckedChanged(object sender, SelectionChangedEventArgs e)
        {
            // Update point route UI
            UpdatePointRouteList();
        }

        /// <summary>
        /// This method sets the tour UI.
        /// </summary>
        private void UpdateTourList()
        {
            try
            {
                // The checkbox may only be read on the UI thread, so its value is copied out
                // through Invoke first.
                bool showIsArchived = false;
                this.Dispatcher.Invoke(() =>
                {
                    showIsArchived = cbShowArchivedTours.IsChecked.GetValueOrDefault();
                });
                // The archived flag must equal the checkbox exactly, so the list shows either only
                // archived or only non-archived tours, never both; deleted tours are always
                // dropped.
                var tours = resources.GetAll<Tour>(null).Where(x => !x.IsDeleted && x.IsArchived == showIsArchived).ToList();
                // Sorting relies on Tour's own comparison.
                tours.Sort();
                this.Dispatcher.Invoke(() =>
                {
                    // Filter tours by fraction and name
                    Fraction filterFraction = cmbFraction.SelectedItem as Fraction;
                    // Both sides are lowercased, so the match ignores case: a filter of "nord"
                    // keeps a tour named "Nordost".
                    string filterName = string.IsNullOrEmpty(txtTourNameFilter.Text) ? "" : txtTourNameFilter.Text.ToLower();

                    tours = tours.Where(t =>
                    {
                        bool isOk = true;
                        // A null selection means no fraction filter; otherwise a tour passes if
                        // the fraction equals either its first or its second fraction.
                        if (filterFraction != null)
                        {
                            isOk = filterFraction.Equals(t.FirstFraction) || filterFraction.Equals(t.SecondFraction);
                        }
                        if (isOk && !string.IsNullOrEmpty(filterName))
                        {
                            isOk = t.Name.ToLower().Contains(filterName);
                        }
                        return isOk;
                    }).ToList();
                    
                    // A new array is bound each time, so the control always rebinds to the
                    // filtered tours.
                    listTours.ItemsSource = tours.ToArray();
                    listTours.IsLoading = false;

                    // Routes depend on the checked tours, so they are refiltered after the tour
                    // list changes; this already runs on the UI thread, so the nested Invoke runs
                    // directly.
                    UpdatePointRouteList();
                });

            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ExceptionXUI.Show("Fehler beim Aktualisieren der Tourliste", ex);
                });
            }

        }

        private void UpdateFractionList()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Clearing the source first makes the combo box drop its old items before the
                    // new list, which includes an empty entry, is bound.
                    cmbFraction.ItemsSource = null;
                    cmbFraction.ItemsSource = resources.GetAllWithEmpty<Fraction>(null);
                });
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ExceptionXUI.Show("Fehler beim Aktualisieren der Fraktionsliste", ex);
                });
            }
        }

        /// <summary>
        /// This method updates the point route UI.
        /// </summary>
        private void UpdatePointRouteList()
        {
            try
            {
                List<Tour> selectedTours = null;
                this.Dispatcher.Invoke(() =>
                {
                    // Unbinding first is needed because the same plain list is cleared and
                    // refilled below; rebinding it at the end makes the control read it again.
                    listRoutes.ItemsSource = null;

                    // Get selected tours
                    if (listTours.HasCheckedItems)
                    {
                        selectedTours = listTours.GetCheckedItems<Tour>();
                    }
                    else
                    {
                        // With no tour checked every tour is allowed, and the added null makes the
                        // tour test at the filter below pass for every route, even one whose tour
                        // is not listed.
                        selectedTours = listTours.GetAllItems<Tour>();
                        selectedTours.Add(null);
                    }

                    // Get selected edit states
                    List<EditState> selectedEditStates = new List<EditState>();
                    if (menuItemEditStateNew.IsChecked)
                        selectedEditStates.Add(EditState.New);
                    if (menuItemEditStateAccepted.IsChecked)
                        selectedEditStates.Add(EditState.Accepted);
                    if (menuItemEditStateUncertain.IsChecked)
                        selectedEditStates.Add(EditState.Uncertain);
                    if (menuItemEditStateRejected.IsChecked)
                        selectedEditStates.Add(EditState.Rejected);
                    if (menuItemEditStateMasterRecord.IsChecked)
                        selectedEditStates.Add(EditState.MasterRecord);
                    // With no edit state checked every edit state is allowed, so an empty menu
                    // selection means no edit state filter.
                    if (selectedEditStates.Count == 0)
                        selectedEditStates.AddRange(EnumExtensions.GetValues<EditState>());
                    // The release filter only restricts when checked; unchecked, released and
                    // unreleased routes both pass.
                    bool isReleased = cbFilterReleased.IsChecked.GetValueOrDefault();

                    // Filter point routes
                    filteredPointRoutes.Clear();
                    string filterName = string.IsNullOrEmpty(txtRouteNameFilter.Text) ? "" : txtRouteNameFilter.Text.ToLower();
                    foreach (PointRouteLoadItem t in allPointRoutes)
                    {
                        bool isOkEditState = selectedEditStates.Contains(t.EditState);
                        // Example: with tours A and B checked, a route of tour C is dropped; with
                        // nothing checked the null entry lets it through.
                        bool isOkTour = selectedTours.Contains(null) || selectedTours.Contains(t.Tour);
                        bool isOkName = true;
                        bool isOkIsReleased = true;
                        if (string.IsNullOrEmpty(filterName) == false)
                        {
                            isOkName = t.Name.ToLower().Contains(filterName);
                        }
                        if (isReleased)
                        {
                            isOkIsReleased = t.IsReleased;
                        }

                        // A route is shown only when all four tests pass.
                        if (isOkEditState && isOkTour && isOkName && isOkIsReleased)
                            filteredPointRoutes.Add(t);
                    }
                    // Fill UI-List
                    listRoutes.ItemsSource = filteredPointRoutes;
                });

            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() =>
                {
                    ExceptionXUI.Show("Fehler beim Aktualisieren der Routenliste", ex);
                });
            }
        }
        #endregion

        #region EventHandlers Filter Routes

        /// <summary>
        /// Eventhandler of the point route list. It selects the checkboxes of all routes.
        /// </summary>
        private void buttonSelectAllRoutes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the currently filtered routes are checked.
                SetItemsActive(true);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen aller Routen", ex);
            }
        }

        /// <summary>
        /// Eventhandler of the point route list. It deselects the checkboxes of all routes.
        /// </summary>
        private void buttonSelectNoRoutes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the currently filtered routes are unchecked.
                SetItemsActive(false);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen aller Routen", ex);
            }
        }

        private void buttonFilterByEditState_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the edit state menu directly below its button.
                editStateFilterMenu.PlacementTarget = buttonFilterByEditState;
                editStateFilterMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                editStateFilterMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Menüs zum Filtern des Bearbeitungsstatus", ex);
            }
        }
        #endregion

        #region EventHandler Filter Tours
        /// <summary>
        /// Touches only filteredPointRoutes, so routes hidden by the filter keep their checked
        /// state.
        /// </summary>
        private void SetItemsActive(bool active)
        {
            foreach (var route in filteredPointRoutes)
            {
                route.IsChecked = active;
            }
        }

        /// <summary>
        /// Eventhandler of the point route list. It selects the checkboxes of all tours.
        /// </summary>
        private void buttonSelectAllTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The handler is detached while every tour is checked so it does not refilter the
                // routes once per item; one refresh follows after reattaching.
                listTours.ItemIsCheckedChanged -= listTours_ItemIsCheckedChanged;
                listTours.SetAllItems(true);
                listTours.ItemIsCheckedChanged += listTours_ItemIsCheckedChanged;
                UpdatePointRouteList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen aller Touren oder beim Aktualisieren der Routenliste", ex);
            }
        }

        /// <summary>
        /// Eventhandler of the point route list. It deselects the checkboxes of all tours.
        /// </summary>
        private void buttonSelectNoTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same pattern as selecting all tours: detach, uncheck all, reattach, then refresh
                // once.
                listTours.ItemIsCheckedChanged -= listTours_ItemIsCheckedChanged;
                listTours.SetAllItems(false);
                listTours.ItemIsCheckedChanged += listTours_ItemIsCheckedChanged;
                UpdatePointRouteList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Abwählen aller Touren oder beim Aktualisieren der Routenliste", ex);
            }
        }

        /// <summary>
        /// Fires per tour check change and refilters the routes against the new tour selection.
        /// </summary>
        private void listTours_ItemIsCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                UpdatePointRouteList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktualisieren der Routenliste", ex);
            }
        }

        /// <summary>
        /// Shared by every edit state menu item; any toggle refilters the routes.
        /// </summary>
        private void editStateFilterMenuItem_CheckedChanged(object sender, RoutedEventArgs e)
        {
            UpdatePointRouteList();
        }

        /// <summary>
        /// A new fraction refilters the tours, which in turn refreshes the routes.
        /// </summary>
        private void cmbFraction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTourList();
        }

        /// <summary>
        /// Reruns the tour filter when a search is started in the tour name box.
        /// </summary>
        private void txtTourNameFilter_SearchStart()
        {
            this.UpdateTourList();
        }

        /// <summary>
        /// Reruns the route filter when a search is started in the route name box.
        /// </summary>
        private void txtRouteNameFilter_SearchStart()
        {
            this.UpdatePointRouteList();
        }
        /// <summary>
        /// Toggling the release filter refilters the routes.
        /// </summary>
        private void buttonFilterReleased_Click(object sender, RoutedEventArgs e)
        {
            UpdatePointRouteList();
        }


        private void buttonDeleteSelectedRoutes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The dialog offers only Yes and No, so anything but No proceeds with the delete.
                if (MessageBox.Show("Sind Sie sicher, dass Sie die ausgewählten Routen wirklich löschen wollen? Diese Aktion kann nicht rückgängig gemacht werden!", "Routen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
                // Iterates the displayed, filtered items, so only checked routes that pass the
                // current filter are deleted, each by its id.
                foreach (var route in listRoutes.Items.Cast<PointRouteLoadItem>().Where(t => t.IsChecked == true))
                {
                    Impl.Instance.Resources.Delete<PointRoute>(route.Id);
                }
                // The full item list is fetched again after deleting so the removed routes
                // disappear, then the current filter is reapplied; this runs on the UI thread.
                allPointRoutes = resources.GetPointRouteLoadItems();
                UpdatePointRouteList();
            }
            catch(Exception exc)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Aufzeichnungen", exc);
            }
        }

        /// <summary>
        /// Toggling archived tours requeries and refilters the tour list, which also refreshes the
        /// routes.
        /// </summary>
        private void cbShowArchivedTours_Click(object sender, RoutedEventArgs e)
        {
            UpdateTourList();
        }
        #endregion
    }
}
