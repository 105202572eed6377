/*
 * Code-behind for the tour management view: a filterable list of tours beside an editor (tourUI)
 * bound to the selected tour. Permission checks in the constructor hide create, import, export,
 * delete and save actions and make the editor read-only. Every change to the tour or fraction
 * layers, and every change to the search, fraction or archive filters, ends in UpdateTourList.
 * That method rebuilds the list on the UI thread and restores the previous selection, which
 * re-binds the editor. Import reads an Excel or CSV file, asks about each name clash, saves the
 * new tours and only then deletes the replaced ones.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using zalnetec.awm.Waste;
using Zalnetec.Library.Logging;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Visuals;
using System.Linq;
using Zalnetec.Library.Extensions;
using Zalnetec.Library;
using zalnetec.awm.Vehicles;
using System.Windows.Threading;
using Microsoft.Win32;

namespace zalnetec.awm.Planning.Tours
{
    public partial class TourManagementXUI : UserControl
    {
        public TourManagementXUI()
        {
            InitializeComponent();

            // These layer events keep the list and the fraction choices current when tours or
            // fractions are added, changed or removed elsewhere.
            Impl.Instance.Resources.GetILayer<Tour>().ItemsChanged += TourLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;

            // Each control is shown only when the user holds the matching permission string.
            // Without Tours.Change the editor is read-only and Save All is hidden.
            buttonNew.SetVisibility(Impl.Instance.IsUacAllowed("Tours.Create"));
            buttonImport.SetVisibility(Impl.Instance.IsUacAllowed("Tours.Import"));
            buttonExport.SetVisibility(Impl.Instance.IsUacAllowed("Tours.Export"));
            ContextMenu menu = Resources["contextMenu"] as ContextMenu;
            menu.SetVisibility("menuItemDuplicate", Impl.Instance.IsUacAllowed("Tours.Create"));
            menu.SetVisibility("menuItemDelete", Impl.Instance.IsUacAllowed("Tours.Delete"));
            buttonSaveAll.SetVisibility(Impl.Instance.IsUacAllowed("Tours.Change"));
            tourUI.IsReadOnly = !Impl.Instance.IsUacAllowed("Tours.Change");

            cmbFractionFilter.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            cmbFractionFilter.SelectedIndex = -1;
        }

        private void TourLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer layer)
        {
            UpdateTourList();
        }

        /// <summary>
        /// The editor is re-initialised here as well as the filter combo, since fraction choices
        /// inside it can change too.
        /// </summary>
        private void FractionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer layer)
        {
            tourUI.Initialize();
            cmbFractionFilter.ItemsSource = Impl.Instance.Resources.GetAllWithNull<Fraction>();
        }

        /// <summary>
        /// The SelectionChanged handler is attached here before the first list fill. Selecting a
        /// row therefore binds the editor.
        /// </summary>
        public void Initialize()
        {
            this.GetLogger().Info("TourManagementXUI/Initialize");
            tourUI.Initialize();

            listTours.SelectionChanged += listTours_SelectionChanged;

            UpdateTourList();
        }

        private void listTours_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The cast gives null for anything that is not a Tour, which clears the editor.
                tourUI.Tour = listTours.SelectedItem as Tour;
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim aktualisieren der Tourliste", ex); }
        }

        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.GetLogger().Info("TourManagementXUI/New");
                Tour tour = new Tour();
                tour.Name = "Neue Tour";
                // After Add, setting SelectedItem raises SelectionChanged, so the editor shows the
                // new tour straight away.
                Impl.Instance.Resources.Add(tour);
                listTours.SelectedItem = tour;

                listTours.ScrollIntoView(tour);
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Erstellen einer Tour", ex); }
        }

        private void menuItemSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (tourUI.HasTour)
                {
                    this.GetLogger().InfoFormat("TourManagementXUI/Save {0}", tourUI.Tour);
                    // The list is refreshed after saving because name or sequence edits can change
                    // the sort order and filter results.
                    Impl.Instance.Resources.Save(tourUI.Tour);
                    UpdateTourList();
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Speichern der Tour", ex); }
        }

        private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (tourUI.HasTour)
                {
                    this.GetLogger().Info("TourManagementXUI/SaveAll");
                    // The edited tour is saved on its own first, then every tour is saved by
                    // SaveAll.
                    Impl.Instance.Resources.Save(tourUI.Tour);
                }
                Impl.Instance.Resources.SaveAll<Tour>();
                UpdateTourList();
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Speichern der Tour", ex); }
        }

        private void menuItemDuplicate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (tourUI.HasTour)
                {
                    this.GetLogger().InfoFormat("TourManagementXUI/Duplicate {0}", tourUI.Tour);
                    // The copy is added and selected in the same way as a new tour, so the editor
                    // switches to the duplicate.
                    Tour tour = Tour.Copy(tourUI.Tour);
                    Impl.Instance.Resources.Add(tour);
                    listTours.SelectedItem = tour;

                    listTours.ScrollIntoView(tour);
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Kopieren der Tour", ex); }
        }

        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                if (dialog.ShowDialog() == true)
                {
                    // Reading the file and importing run inside the wait overlay. Exceptions
                    // thrown by ImportTours, such as the duplicate-name error, reach the catch
                    // below only if DoWait lets them through.
                    App.MainDesktop.waitXUI.DoWait("Tourenliste wird importiert...", () =>
                    {
                        TourSerializer serializer = new TourSerializer(Impl.Instance.Resources, false);
                        List<Tour> loadedTours = serializer.Read(dialog.FileName);
                        ImportTours(loadedTours);
                    });
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Importieren der Tourenliste", ex); }
        }

        private void ImportTours(List<Tour> tours)
        {
            // Names are compared for exact equality through Distinct. For example, two rows named
            // "A1" give one distinct name for two tours, so the import stops before any prompt or
            // save.
            List<string> tourNames = tours.Select(x => x.Name).Distinct().ToList();
            // Tours are removed from this copy rather than from tours, because removing from the
            // list being enumerated by the foreach would throw.
            List<Tour> toursToImport = new List<Tour>(tours);
            List<Tour> toursToReplace = new List<Tour>();

            if (tourNames.Count != tours.Count)
            {
                throw new UserErrorException("Die Tourenliste enthält mehrere Touren mit dem selben Namen.\r\nBitte überprüfen Sie ihre Tourenliste und entfernen Sie die Duplikate.");
            }

            foreach (Tour tour in tours)
            {
                Tour existingTour = Impl.Instance.Resources.Get<Tour>(tour.Name);
                if (existingTour != null)
                {
                    switch (MessageBox.Show("Eine Tour mit dem Namen '" + existingTour.Name + "' existiert bereits in der Datenbank.\r\nWollen Sie diese Tour überschreiben?",
                        "Tour existiert bereits",
                        MessageBoxButton.YesNoCancel))
                    {
                        case MessageBoxResult.Yes:
                            // The existing tour is only marked here and deleted after the new
                            // tours have been saved.
                            toursToReplace.Add(existingTour);
                            break;
                        case MessageBoxResult.No:
                            // No keeps the existing tour and drops only the incoming one. continue
                            // skips the dispatcher call below.
                            toursToImport.Remove(tour);
                            continue;
                        // Cancel stops the import entirely; nothing is deleted and nothing is
                        // saved.
                        case MessageBoxResult.Cancel:
                            UpdateTourList();
                            return;
                    }
                }
                // An empty Invoke at Normal priority returns only after the dispatcher reaches it.
                // Queued higher-priority work, such as rendering, can run first between two
                // prompts.
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Normal);
            }

            // Because deletion follows SaveMany, an exception while saving means the replaced
            // tours are never deleted.
            Impl.Instance.Resources.SaveMany(toursToImport);
            foreach (Tour existingTour in toursToReplace)
            {
                Impl.Instance.Resources.Delete(existingTour);
            }
            UpdateTourList();
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only selected rows are exported, so an empty selection is rejected with a
                // user-facing message.
                if (listTours.SelectedItems.Count == 0)
                {
                    throw new UserErrorException("Sie müssen mindestens eine Tour auswählen!");
                }

                SaveFileDialog dialog = new SaveFileDialog();
                dialog.FileName = "Tourenliste";
                dialog.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                if (dialog.ShowDialog() == true)
                {
                    TourSerializer serializer = new TourSerializer();
                    serializer.Write(dialog.FileName, listTours.SelectedItems.Cast<Tour>().ToList());
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Exportieren der Tourenliste", ex); }
        }

        private void buttonSetProperty_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (listTours.SelectedItems.Count <= 0)
                {
                    MessageBox.Show("Selektieren Sie zuerst die Regeltouren für die Sie die Eigenschaften setzen möchten und öffnen Sie anschließend den Dialog!", "Keine Touren ausgewählt", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The selection is copied into a list. The dialog therefore works on the tours
                // selected at this moment, even if the selection changes later.
                List<Tour> tours = new List<Tour>();
                foreach (Tour tour in listTours.SelectedItems)
                {
                    tours.Add(tour);
                }

                TourSetPropertyXUI tourSetPropertyXUI = new TourSetPropertyXUI(tours);
                tourSetPropertyXUI.Show();
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler", ex); }
        }

        private void menuItemImportTourFromCsvExcel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void cmbFilterByRegions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTourList();
        }

        private void txtSearch_SearchStart()
        {
            UpdateTourList();
        }

        /// <summary>
        /// Rebuilds the list from all non-deleted tours, narrowed in turn by fraction, search text
        /// and archive state, and sorted by Sequence and then Name. It can be called from any
        /// thread, because the work is marshalled through Dispatcher.Invoke.
        /// </summary>
        private void UpdateTourList()
        {
            object lastSelection = null;
            try
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        lastSelection = listTours.SelectedItem;
                        // The handler is detached while ItemsSource is replaced, so the selection
                        // change caused by the new source is not passed to the editor. The finally
                        // block attaches it again.
                        listTours.SelectionChanged -= listTours_SelectionChanged;
                        List<Tour> tours = Impl.Instance.Resources.GetAll<Tour>().Where(x => !x.IsDeleted).ToList();
                        Fraction filterFraction = cmbFractionFilter.SelectedItem as Fraction;
                        if (filterFraction != null)
                        {
                            // A tour passes when the filter fraction is either its first or its
                            // second fraction.
                            tours = tours.Where(t => t.FirstFraction == filterFraction || t.SecondFraction == filterFraction).ToList();
                        }

                        // Search is case-insensitive and treats "ß" as "ss" on both sides. For
                        // example, typing "Straße" matches a name "STRASSE", since both become
                        // "strasse".
                        string searchText = txtSearch.Text.ToLower().Replace("ß", "ss");
                        if (!string.IsNullOrWhiteSpace(searchText))
                        {
                            // Every field is null-guarded, so tours with missing values still
                            // take part.
                            tours = tours.Where(tour => tour.Name.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(searchText) ||
                            tour.ExternalId.ToStringIfNotNull().Replace("ß", "ss").ToLower().Contains(searchText) ||
                            tour.ExternalName.ToStringIfNotNull().Replace("ß", "ss").ToLower().Contains(searchText) ||
                            tour.ExternalNumber.ToStringIfNotNull().Replace("ß", "ss").ToLower().Contains(searchText) ||
                            tour.Description.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(searchText) ||
                            tour.Region.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(searchText)).ToList();
                        }

                        if (cbShowArchivedTours.IsChecked == false)
                        {
                            tours = tours.Where(t => !t.IsArchived).ToList();
                        }

                        // A fresh list is assigned, so sorting and filtering never change the
                        // resource collection.
                        listTours.ItemsSource = tours.OrderBy(t => t.Sequence).ThenBy(t => t.Name).ToList();
                    }
                    catch (Exception ex)
                    { ExceptionXUI.Show("Fehler beim Aktualisieren der Tourenliste", ex); }
                });
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Filtern der Tourenliste", ex); }
            finally
            {
                // This runs even if filtering failed. The handler is attached again before the old
                // selection is set, so setting it raises SelectionChanged and re-binds the editor
                // to that tour.
                Dispatcher.Invoke(() =>
                {
                    listTours.SelectionChanged += listTours_SelectionChanged;
                    listTours.SelectedItem = lastSelection;
                });
            }
        }

        /// <summary>
        /// The context menu is shared through a Setter in the row style. It is found by the
        /// property name ContextMenu and closed when a click lands on the list.
        /// </summary>
        private void CloseOpenRowContextMenus()
        {
            foreach (SetterBase setter in listTours.RowStyle.Setters)
            {
                if (setter is Setter && (setter as Setter).Property.Name == "ContextMenu")
                {
                    ContextMenu cm = (setter as Setter).Value as ContextMenu;
                    if (cm.IsOpen)
                    {
                        cm.IsOpen = false;
                    }
                }
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Tour t = listTours.SelectedItem as Tour;

                // The confirmation defaults to No, and deletion happens only on an explicit Yes.
                if (t != null && System.Windows.MessageBox.Show("Sind Sie sicher, dass Sie die Tour " + t.Name + " löschen wollen?\r\nDiese Aktion kann nicht rückgängig gemacht werden.", "Tour löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    Impl.Instance.Resources.Delete(t);
                }

            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Löschen der ausgewählten Tour", ex); }
        }

        private void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Tour t = listTours.SelectedItem as Tour;
                if (t != null)
                {
                    t.IsReleased = false;
                    Impl.Instance.Resources.Save(t);
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Sperren der Tour", ex); }
        }

        private void menuItemSetReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Tour t = listTours.SelectedItem as Tour;
                if (t != null)
                {
                    // A tour cannot be released while its default vehicle is unreleased. The
                    // exception leaves IsReleased unchanged and is shown through the catch below.
                    if (t.DefaultVehicle != null && !t.DefaultVehicle.IsReleased)
                    {
                        throw new UserErrorException("Sie müssen zuerst das Fahrzeug '" + t.DefaultVehicle.Name + "' freigeben!");
                    }

                    t.IsReleased = true;
                    Impl.Instance.Resources.Save(t);
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Freigeben der Tour", ex); }
        }

        private void listTours_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CloseOpenRowContextMenus();
        }

        private void menuItemSetArchived_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Tour t = listTours.SelectedItem as Tour;
                if (t != null)
                {
                    // The toggle only changes the tour in memory and is not saved here. The
                    // refresh that follows hides the tour straight away when archived tours are
                    // not shown.
                    t.IsArchived = !t.IsArchived;
                }
                UpdateTourList();
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Ändern des Archivierungsstatus der Tour", ex); }
        }

        private void cbShowArchivedTours_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateTourList();
                // After archived tours are hidden, focus goes back to the list.
                if (cbShowArchivedTours.IsChecked == false)
                {
                    listTours.Focus();
                }
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Filtern der Tourenliste", ex); }
        }

        private void cmbFractionFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateTourList();
            }
            catch (Exception ex)
            { ExceptionXUI.Show("Fehler beim Filtern der Tourenliste anhand einer Fraktion", ex); }
        }
    }
}
