/*
 * Drives the vehicle management view: a filterable vehicle list next to a detail editor,
 * vehicleUI, that shows the selected vehicle. UpdateList rebuilds the list from the resource store
 * when the vehicle layer reports changes, when the search or archive filter changes, and after
 * saves and imports. Handlers for new, duplicate, save, delete, release, lock, archive, import and
 * export act on the list selection. Buttons and menu items are shown according to the user's
 * permissions, and the handlers report exceptions through ExceptionXUI.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Interaction logic for VehicleManagementXUI.xaml
    /// </summary>
    public partial class VehicleManagementXUI : UserControl
    {
        /// <summary>
        /// The list is filled here at construction and filled again on every Loaded event.
        /// </summary>
        public VehicleManagementXUI()
        {
            InitializeComponent();
            //Ereignis initialisieren
            Loaded += (s, e) =>
            {
                // Removing the handler before adding it keeps exactly one subscription when the
                // control is loaded more than once, so a layer change triggers only one refresh.
                Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged -= VehicleLayer_ItemsChanged;
                Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged += VehicleLayer_ItemsChanged;
                Initialize();
            };
            // Detaching on unload stops layer changes from refreshing a control that is no longer
            // shown.
            Unloaded += (s, e) => Impl.Instance.Resources.GetILayer<Vehicle>().ItemsChanged -= VehicleLayer_ItemsChanged;
            UacVisualHelper.SetVisibility(buttonNew, Impl.Instance.IsUacAllowed("Vehicles.Create"));
            UacVisualHelper.SetVisibility(buttonSaveAll, Impl.Instance.IsUacAllowed("Vehicles.Change"));
            UacVisualHelper.SetVisibility(buttonImport, Impl.Instance.IsUacAllowed("Vehicles.Import"));
            UacVisualHelper.SetVisibility(buttonExport, Impl.Instance.IsUacAllowed("Vehicles.Access"));

            // Without change rights the detail editor is read-only, in line with the hidden Save
            // All button.
            vehicleUI.IsReadOnly = !Impl.Instance.IsUacAllowed("Vehicles.Change");

            // The menu items are addressed by name inside the context menu taken from this
            // control's resources.
            var contextMenu = this.Resources["contextMenu"] as ContextMenu;
            UacVisualHelper.SetVisibility(contextMenu, "menuItemDuplicate", Impl.Instance.IsUacAllowed("Vehicles.Create"));
            UacVisualHelper.SetVisibility(contextMenu, "menuItemDelete", Impl.Instance.IsUacAllowed("Vehicles.Delete"));

            //Einmal aktualisieren
            Initialize();
            vehicleUI.Initialize();
        }

        /// <summary>
        /// Rebuilds the list from all vehicles, filtered first by the search text and then, unless
        /// archived vehicles are shown, by IsArchived. The previous selection is set again
        /// afterwards and takes effect only if that vehicle is still in the new list.
        /// </summary>
        private void UpdateList()
        {
            try
            {
                // Dispatcher.Invoke runs the rebuild synchronously on the control's UI thread,
                // whichever thread calls UpdateList.
                this.Dispatcher.Invoke(() =>
                {
                    //Aktuelles Fahrzeug merken
                    var selectedVehicleBefore = listVehicles.SelectedItem;
                    //Liste neu erstellen
                    listVehicles.SelectionChanged -= listVehicles_SelectionChanged;

                    // ItemsSource is cleared before Items.Clear, because WPF does not allow Items
                    // to be changed while an ItemsSource is set. With the selection handler
                    // detached, this clearing does not push an empty selection into the editor.
                    listVehicles.ItemsSource = null;
                    listVehicles.Items.Clear();
                    var vehicles = Impl.Instance.Resources.GetAll<Vehicle>();

                    // Both sides are lower-cased and "ß" becomes "ss", so "Strasse" finds
                    // "Straße"; a null Name, Plate or Description counts as empty.
                    var searchText = txtSearch.Text.ToLower();
                    // A blank or whitespace-only search keeps all vehicles; a non-blank search
                    // yields a ToList snapshot.
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        vehicles = vehicles.Where(v => (v.Name ?? "").ToLower().Replace("ß", "ss").Contains(searchText.Replace("ß", "ss"))
                        || (v.Plate ?? "").ToLower().Replace("ß", "ss").Contains(searchText.Replace("ß", "ss"))
                        || (v.Description ?? "").ToLower().Replace("ß", "ss").Contains(searchText.Replace("ß", "ss"))).ToList();
                    }

                    // An unset checkbox state (null) counts as unchecked, so archived vehicles are
                    // hidden by default.
                    if (!cbShowArchivedVehicles.IsChecked.GetValueOrDefault())
                    {
                        listVehicles.ItemsSource = vehicles.Where(x => !x.IsArchived).ToList();
                    }
                    else
                    {
                        //Liste mit Fahrzeugen befüllen
                        listVehicles.ItemsSource = vehicles;
                    }

                    //Event wieder aktivieren
                    listVehicles.SelectionChanged += listVehicles_SelectionChanged;

                    //Bei vorhandenem Eintrag die Auswahl wieder herstellen
                    listVehicles.SelectedItem = selectedVehicleBefore;
                });
            }
            catch (Exception ex)
            {
                // Errors during the rebuild are shown to the user rather than passed back to the
                // caller or the event source.
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Refreshes the list on the UI thread each time the vehicle layer reports changed items,
        /// for as long as the control is loaded.
        /// </summary>
        private void VehicleLayer_ItemsChanged(ILayer layer)
        {
            this.Dispatcher.Invoke(Initialize);
        }

        /// <summary>
        /// UpdateList dispatches itself as well, so both nested Invoke calls end up on the UI
        /// thread.
        /// </summary>
        private void Initialize()
        {
            this.Dispatcher.Invoke(() =>
            {
                UpdateList();
            });
        }

        /// <summary>
        /// The editor is reset to null before the new value is set, so it passes through an empty
        /// state on every selection change. A selection that is not a Vehicle leaves it empty.
        /// </summary>
        private void listVehicles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                vehicleUI.SelectedObject = null;
                vehicleUI.SelectedObject = listVehicles.SelectedItem as Vehicle;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Creates a vehicle named "Neues Fahrzeug" whose hourly vehicle, driver and loader costs
        /// are copied from the fleet configuration, adds it to the resources, then selects it and
        /// scrolls to it.
        /// </summary>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var newVehicle = new Vehicle();
                newVehicle.Name = "Neues Fahrzeug";
                //Fahrzeugparameter aus der Konfiguration kopieren
                newVehicle.CostsVehiclePerHour = PrisatraLibraryConfiguration.Instance.VehicleFleet.CostsVehiclePerHour;
                newVehicle.CostsDriverPerHour = PrisatraLibraryConfiguration.Instance.VehicleFleet.CostsDriverPerHour;
                newVehicle.CostsLoaderPerHour = PrisatraLibraryConfiguration.Instance.VehicleFleet.CostsLoaderPerHour;
                Impl.Instance.Resources.Add(newVehicle);
                listVehicles.SelectedItem = newVehicle;
                listVehicles.ScrollIntoView(newVehicle);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines neuen Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// Saves only the object open in the detail editor, then rebuilds the list so that changed
        /// names or flags appear.
        /// </summary>
        private void menuItemSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (vehicleUI.HasSelectedObject)
                {
                    Impl.Instance.Resources.Save(vehicleUI.SelectedObject);
                    Initialize();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Fahrzeugs", ex);
            }
        }

        private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The edited vehicle is saved on its own before SaveAll, and the list is rebuilt
                // afterwards.
                if (vehicleUI.HasSelectedObject)
                {
                    Impl.Instance.Resources.Save(vehicleUI.SelectedObject);
                }
                Impl.Instance.Resources.SaveAll<Vehicle>();
                Initialize();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Fahrzeuge", ex);
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vehicleToDelete = listVehicles.SelectedItem as Vehicle;
                if (vehicleToDelete != null)
                {
                    // The dialog defaults to No, so only an explicit Yes deletes.
                    if (MessageBox.Show("Sind Sie sicher, dass Sie das Fahrzeug " + vehicleToDelete.Name + " löschen wollen?" + Environment.NewLine +
                    "Diese Aktion kann nicht rückgängig gemacht werden.", "Fahrzeug löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // The editor is emptied before the delete so that it does not keep showing
                        // the removed vehicle.
                        vehicleUI.SelectedObject = null;
                        Impl.Instance.Resources.Delete(vehicleToDelete);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen des Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// Reads vehicles from an .xlsx or .csv file the user picks and imports them while the wait
        /// indicator is shown.
        /// </summary>
        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    App.MainDesktop.waitXUI.DoWait("Fahrzeugliste wird importiert...", () =>
                    {
                        var serializer = new VehicleSerializer();
                        var vehicles = serializer.Read(dialog.FileName);
                        ImportVehicles(vehicles);
                    });
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren der Fahrzeugliste", ex);
            }
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Export writes only the selected vehicles, so an empty selection is refused with
                // a user error.
                if (listVehicles.SelectedItems.Count == 0)
                    throw new UserErrorException("Sie müssen mindestens ein Fahrzeug auswählen!");

                var dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.FileName = "Fahrzeugliste.xlsx";
                dialog.Filter = "Excel-Datei|*.xlsx|CSV-Datei|*.csv";
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var serializer = new VehicleSerializer();
                    serializer.Write(dialog.FileName, listVehicles.SelectedItems.Cast<Vehicle>().ToList());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Fahrzeugliste", ex);
            }
        }

        /// <summary>
        /// Saves the imported vehicles in file order. A name that already exists brings up a
        /// Yes/No/Cancel prompt: Yes deletes the stored vehicle and saves the imported one, No
        /// skips it, and Cancel stops the rest. For example, importing A, B and C where B exists: A
        /// is saved, then B's prompt appears, and Cancel leaves A saved and C not imported.
        /// </summary>
        private void ImportVehicles(List<Vehicle> vehicles)
        {
            foreach (var vehicle in vehicles)
            {
                var existingVehicle = Impl.Instance.Resources.Get<Vehicle>(vehicle.Name);
                if (existingVehicle != null)
                {
                    //Check, ob es das Fahrzeug bereits gibt
                    //In diesem Fall wird der Nutzer gefragt, was passieren soll
                    switch (MessageBox.Show("Ein Fahrzeug mit dem Namen '" + existingVehicle.Name + "' existiert bereits in der Datenbank." + Environment.NewLine +
                        "Wollen Sie dieses Fahrzeug überschreiben?", "Fahrzeug existiert bereits", MessageBoxButton.YesNoCancel))
                    {
                        case MessageBoxResult.Cancel:
                            // Cancel returns early and skips the refresh at the end of the method,
                            // so the list is refreshed here instead.
                            Initialize();
                            return;
                        case MessageBoxResult.No:
                            continue;
                        case MessageBoxResult.Yes:
                            // The stored vehicle is deleted before the imported one is saved, so
                            // the two are never kept side by side under one name.
                            Impl.Instance.Resources.Delete(existingVehicle);
                            break;
                    }
                }
                //Fahrzeug in Datenbank speichern
                Impl.Instance.Resources.Save(vehicle);
            }
            Initialize();
        }

        /// <summary>
        /// Adds a copy made by the Vehicle copy constructor, then selects it and scrolls to it.
        /// </summary>
        private void menuItemDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vehicle = listVehicles.SelectedItem as Vehicle;
                if (vehicle != null)
                {
                    var newVehicle = new Vehicle(vehicle);
                    Impl.Instance.Resources.Add(newVehicle);
                    listVehicles.SelectedItem = newVehicle;
                    listVehicles.ScrollIntoView(newVehicle);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren des Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// The menu acts on a single vehicle, so with several vehicles selected it closes again at
        /// once and the user is told why.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listVehicles.SelectedItems.Count > 1)
                {
                    (sender as ContextMenu).IsOpen = false;
                    throw new UserErrorException("Für das Kontextmenü darf nur ein Fahrzeug ausgewählt werden!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// Locking is refused while any released tour has this vehicle as its default vehicle; the
        /// error lists those tours by name and the vehicle stays released. Otherwise IsReleased is
        /// cleared and the vehicle is saved.
        /// </summary>
        private void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Vehicle selectedVehicle = listVehicles.SelectedItem as Vehicle;
                if (selectedVehicle != null)
                {
                    var allTours = Impl.Instance.Resources.GetAll<Tour>()
                        .Where(t => t.DefaultVehicle == selectedVehicle && t.IsReleased).ToList();

                    if (allTours.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Durch das Sperren dieses Fahrzeugs werden folgende Touren nicht mehr korrekt synchronisiert.");
                        foreach (var tour in allTours)
                        {
                            sb.AppendLine("* " + tour.Name);
                        }
                        sb.AppendLine("Der Vorgang kann nicht abgeschlossen werden!");
                        throw new UserErrorException(sb.ToString());
                    }

                    selectedVehicle.IsReleased = false;
                    Impl.Instance.Resources.Save(selectedVehicle);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Sperren des Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// Releasing has no preconditions: the flag is set and the vehicle is saved at once.
        /// </summary>
        private void menuItemSetReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vehicle = listVehicles.SelectedItem as Vehicle;
                if (vehicle != null)
                {
                    vehicle.IsReleased = true;
                    Impl.Instance.Resources.Save(vehicle);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Freigeben des Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// Filters the list again for the new checkbox state; the selection is kept if that vehicle
        /// is still listed.
        /// </summary>
        private void cbShowArchivedVehicles_Click(object sender, RoutedEventArgs e)
        {
            UpdateList();
        }

        /// <summary>
        /// Flips IsArchived on the selected vehicle and filters the list again without calling
        /// Save. While archived vehicles are hidden, archiving makes the vehicle drop out of the
        /// list.
        /// </summary>
        private void menuItemSetArchived_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var vehicle = listVehicles.SelectedItem as Vehicle;
                if (vehicle != null)
                {
                    vehicle.IsArchived = !vehicle.IsArchived;
                }
                UpdateList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ändern des Archivierungsstatus des Fahrzeugs", ex);
            }
        }

        /// <summary>
        /// Applies the current search text by rebuilding the list.
        /// </summary>
        private void txtSearch_SearchStart()
        {
            UpdateList();
        }
    }
}
