/*
 * Lists every dump location in a WPF panel and lets the user create, move, edit, release, delete,
 * save and export them, partly through map tools and partly through context-menu commands on the
 * list. Initialize must run once before any map-related handler, because it stores the map host,
 * subscribes to the dump-location layer so the list rebuilds on every layer change, and shows or
 * hides buttons by permission. Each map tool activated here raises events such as Created,
 * Selected, Moved and DeleteRequested that come back into handlers of this class. Those handlers
 * open DumpLocationXUI dialogs and persist changes through Impl.Instance.Resources. The three
 * render flags are read from the rendering service at construction, bound from a context menu and
 * written back when changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;

using Microsoft.Win32;

using zalnetec.awm.Data;
using zalnetec.awm.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Waste.DumpLocations;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.ArcGis.MapTools.Geographic.DumpLocations;
using zalnetec.awm.ArcGis.MapTools.Geographic;

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// DumpLocationManagerXUI.xaml
    /// </summary>
    public partial class DumpLocationManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Guards against a second Initialize call; it is set only after every setup step has
        /// completed.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Null until Initialize runs; every handler that activates a map tool, jumps or zooms
        /// dereferences it, so those must not run earlier.
        /// </summary>
        private IMapHost mapHost;

        /// <summary>
        /// The three render flags start from the rendering service's dump-location configuration
        /// when the control is constructed. The render-options context menu binds to them, and
        /// RenderOptions_Changed copies them back.
        /// </summary>
        public bool RenderName { get; set; } = Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderName;
        public bool RenderLocation { get; set; } = Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderLocation;
        public bool RenderRegion { get; set; } = Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderRegion;
        
        /// <summary>
        /// Builds the XAML tree and fills both combo boxes with the descriptions of the
        /// UnknownBoolean enum, so they offer the same set of choices.
        /// </summary>
        public DumpLocationManagerXUI()
        {
            this.InitializeComponent();

            this.cmbHasParkingLot.ItemsSource = Zalnetec.Library.Extensions.EnumExtensions.GetDescriptions(typeof(Zalnetec.Library.UnknownBoolean));
            this.cmbIsSelfService.ItemsSource = Zalnetec.Library.Extensions.EnumExtensions.GetDescriptions(typeof(Zalnetec.Library.UnknownBoolean));
        }

        public void Initialize(IMapHost mapHost)
        {
            // A repeated call throws instead of subscribing to ItemsChanged a second time and
            // replacing the map host.
            if (this.isInitialized)
            {
                throw new Exception("Initialize may only be called once");
            }

            this.mapHost = mapHost;

            // From here on, any change in the dump-location layer, from any source, rebuilds the
            // list through UpdateDumpLocations.
            Impl.Instance.Resources.GetILayer<DumpLocation>().ItemsChanged += this.DumpLocationLayer_ItemsChanged;

            // Each button appears only when its permission key is allowed; moving and saving all
            // share the same change permission.
            this.buttonNew.SetVisibility(Impl.Instance.IsUacAllowed("dumpLocations.Create"));
            this.buttonMove.SetVisibility(Impl.Instance.IsUacAllowed("dumpLocations.Change"));
            this.buttonSaveAll.SetVisibility(Impl.Instance.IsUacAllowed("dumpLocations.Change"));
            (LogicalTreeHelper.FindLogicalNode(this.Resources["ItemContextMenu"] as ContextMenu, "menuItemDelete") as MenuItem).SetVisibility(Impl.Instance.IsUacAllowed("dumpLocations.Delete"));


            // A context menu kept in resources does not inherit the control's DataContext, so it
            // is set explicitly to make the render-flag bindings resolve against this control.
            var rightClickContextMenu = this.Resources["RenderOptionsContextMenu"] as ContextMenu;
            rightClickContextMenu.DataContext = this;

            // Fills the list once, because ItemsChanged fires only on later changes.
            this.UpdateDumpLocations();

            this.isInitialized = true;
        }

        /// <summary>
        /// Acts only when the selected item really is a DumpLocation; the flag is cleared and saved
        /// right away, with no confirmation.
        /// </summary>
        private void menuItemSetNotReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem is DumpLocation d)
                {
                    d.IsReleased = false;
                    Impl.Instance.Resources.Save(d);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Sperren der Tour", ex);
            }
        }

        /// <summary>
        /// Counterpart of menuItemSetNotReleased_Click: it sets the release flag and saves
        /// immediately.
        /// </summary>
        private void menuItemSetReleased_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem is DumpLocation d)
                {
                    d.IsReleased = true;
                    Impl.Instance.Resources.Save(d);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Freigeben der Tour", ex);
            }
        }

        /// <summary>
        /// Layer callback; it just rebuilds the list, and thread marshalling happens inside
        /// UpdateDumpLocations.
        /// </summary>
        void DumpLocationLayer_ItemsChanged(ILayer layer)
        {
            this.UpdateDumpLocations();
        }

        /// <summary>
        /// Public so callers can force a refresh; the layer's ItemsChanged event also ends up here.
        /// </summary>
        public void UpdateDumpLocations()
        {
            // Invoke runs the rebuild synchronously on the UI thread, so the method may be called
            // from any thread.
            this.Dispatcher.Invoke(() =>
            {
                // Clearing ItemsSource first forces the ListBox to rebind even if GetAll hands
                // back the same collection instance, because assigning an unchanged reference to a
                // dependency property does nothing.
                this.listDumpLocations.ItemsSource = null;
                this.listDumpLocations.ItemsSource = Impl.Instance.Resources.GetAll<DumpLocation>(null);
                // Regenerates the item containers so that changed properties of the existing
                // objects show up too.
                this.listDumpLocations.Items.Refresh();
            });
        }

        /// <summary>
        /// Starts a create-only map tool with an empty selection; each location placed on the map
        /// comes back through Created into HandleCreated, which opens the detail dialog.
        /// </summary>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditDumpLocationToolArcGis("Entladestellen erstellen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsCreateEnabled = true,
                    SelectedObjects = new LinkedList<DumpLocation>()
                };

                // Only Created is wired, because this tool has selecting, moving and deleting left
                // off.
                tool.Created += this.HandleCreated;
                
                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Entladestellen erstellen'.", ex);
            }
        }

        /// <summary>
        /// Starts a tool that can only select and drag, with only the active dump locations offered
        /// as candidates; Moved leads to HandleMoved.
        /// </summary>
        private void buttonMove_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditDumpLocationToolArcGis("Entladestellen verschieben", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsSelectEnabled = true,
                    IsMoveEnabled = true,
                    Candidates = Impl.Instance.Resources.GetAllActive<DumpLocation>(),
                    ListenOnLayer = true
                };

                tool.Moved += this.HandleMoved;
                
                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Entladestellen verschieben'", ex);
            }

        }

        /// <summary>
        /// Checks only the first moved location. For example, if two locations are moved and the
        /// first has no region, no warning appears even when the second has one. The moved position
        /// itself is not saved here.
        /// </summary>
        private void HandleMoved(object sender, ICollection<DumpLocation> movedDumpLocations)
        {
            try
            {
                var firstLocation = movedDumpLocations.FirstOrDefault();
                // A location with a region gets a warning that the region may no longer fit the
                // new position; nothing is changed automatically.
                if (firstLocation != null && firstLocation.Region != null)
                {
                    MessageBox.Show("Die Entladestelle verfügt über eine Region, bitte prüfen Sie ob die Region noch gültig ist und passen Sie die Region ggf. an!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen einer Meldung nach dem Verschieben einer Entladestelle!", ex);
            }
        }
        /// <summary>
        /// Starts the full editing tool with selecting, creating, moving and deleting enabled. All
        /// four events are wired so the list selection, the creation dialog, the region warning and
        /// the delete confirmation all follow the map.
        /// </summary>
        private void buttonEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditDumpLocationToolArcGis("Entladestellen bearbeiten", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsSelectEnabled = true,
                    IsCreateEnabled = true,
                    IsMoveEnabled = true,
                    IsDeleteEnabled = true,
                    Candidates = Impl.Instance.Resources.GetAllActive<DumpLocation>(),
                    ListenOnLayer = true
                };

                tool.Created += this.HandleCreated;
                tool.Selected += this.HandleSelected;
                tool.Moved += this.HandleMoved;
                tool.DeleteRequested += this.HandleDeleteRequested;
                
                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen des Werkzeugs 'Entladestellen bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Opens the render-options menu on a plain click; no placement is set, so WPF's default
        /// context-menu placement applies.
        /// </summary>
        private void buttonRenderOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.buttonRenderOptions.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Copies all three bound flags back into the shared rendering configuration, then
        /// re-renders every item currently in the list so the change shows at once.
        /// </summary>
        private void RenderOptions_Changed(object sender, RoutedEventArgs e)
        {
            try
            {
                Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderName = this.RenderName;
                Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderLocation = this.RenderLocation;
                Impl.Instance.RenderingService.RenderDumpLocationConfiguration.RenderRegion = this.RenderRegion;
                // The cast expects every list item to be a DumpLocation, which holds as long as
                // ItemsSource comes from UpdateDumpLocations.
                Impl.Instance.RenderingService.UpdateLayerItems(this.listDumpLocations.Items.Cast<DumpLocation>().ToList(), true);
            }
            catch (Exception ex)
            {
                // Failures here are only logged, not shown, so a broken render toggle fails
                // silently for the user.
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Mirrors the map selection into the list: the first selected location is scrolled into
        /// view and becomes the list selection.
        /// </summary>
        private void HandleSelected(object sender, ICollection<DumpLocation> selectedDumpLocations)
        {
            try
            {
                var selectedDumpLocation = selectedDumpLocations.FirstOrDefault();
                if (selectedDumpLocation != null)
                {
                    this.listDumpLocations.ScrollIntoView(selectedDumpLocation);
                }

                // Runs even when nothing was selected, so an empty map selection clears the list
                // selection as well.
                this.listDumpLocations.SelectedItem = selectedDumpLocation;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Entladestelle", ex);
            }
        }

        /// <summary>
        /// Opens a non-modal detail dialog for a newly placed location, so the map stays usable
        /// while it is open.
        /// </summary>
        private void HandleCreated(object sender, DumpLocation location)
        {
            try
            {
                var ui = new DumpLocationXUI
                {
                    Location = location
                };

                // The callback returns true only when the save succeeded; a failure is shown and
                // returns false.
                ui.ButtonSaveClicked += () =>
                {
                    try
                    {
                        Impl.Instance.Resources.Save(ui.Location);
                        // The active flag is set only after Save returned without throwing.
                        ui.Location.IsActive = true;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionXUI.Show("Fehler beim Speichern der Entladestelle", ex);
                        return false;
                    }
                };

                // When the dialog closes, the tool's selection is reset to a new empty list. This
                // relies on the sender being the edit tool that raised Created.
                ui.Closed += (_, _1) =>
                {
                    ((EditDumpLocationToolArcGis)sender).SelectedObjects = new LinkedList<DumpLocation>();
                };

                ui.Show();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Öffnen des Dialogs 'Entladestelle'", ex);
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed and Delete completed; answering No or any
        /// exception yields false, which the raising tool receives as the result of its request.
        /// </summary>
        private bool HandleDeleteRequested(object sender, DumpLocation location)
        {
            try
            {
                // The location's ToString output is placed on its own line in the confirmation
                // text.
                if (MessageBox.Show($"Sind Sie sicher, dass Sie die Entladestelle\r\n{location}\r\nlöschen möchten?",
                                    "Entladestelle löschen",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Impl.Instance.Resources.Delete(location);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show($"Fehler beim Löschen der Entladestelle '{location}'", ex);
            }

            return false;
        }

        /// <summary>
        /// Saves the whole dump-location layer in one call, passing the resource store to it.
        /// </summary>
        private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.GetILayer<DumpLocation>().SaveAll(Impl.Instance.Resources);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern aller Entladestellen", ex);
            }
        }

        /// <summary>
        /// Opens the export menu directly below the button; the actual export runs from its menu
        /// item in menuItemExportExcel_Click.
        /// </summary>
        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cm = this.buttonExport.ContextMenu;
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                cm.PlacementTarget = this.buttonExport;
                cm.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Entladestellen", ex);
            }
        }

        /// <summary>
        /// Activating or deactivating the layer shows or hides all dump locations on the map; the
        /// list itself is not filtered.
        /// </summary>
        private void buttonShowAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<DumpLocation>().Activate();
        }

        private void buttonShowNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Impl.Instance.Resources.GetILayer<DumpLocation>().Deactivate();
        }

        /// <summary>
        /// Deleting from the list asks for confirmation first. After a successful delete, the
        /// layer's ItemsChanged event refreshes the list.
        /// </summary>
        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    var result = MessageBox.Show("Sind Sie sicher, dass Sie diese Entladestelle löschen möchten?", "Entladestelle löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        Impl.Instance.Resources.Delete((DumpLocation)this.listDumpLocations.SelectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Entladestelle", ex);
            }
        }

        /// <summary>
        /// Opens the detail dialog modally for the selected location; a save persists it at once,
        /// and the dialog shares the selected object itself.
        /// </summary>
        private void menuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    var ui = new DumpLocationXUI
                    {
                        Location = (DumpLocation)this.listDumpLocations.SelectedItem
                    };

                    ui.ButtonSaveClicked += () =>
                    {
                        try
                        {
                            Impl.Instance.Resources.Save(ui.Location);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionXUI.Show("Fehler beim Speichern der Entladestelle", ex);
                            return false;
                        }
                    };

                    ui.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Bearbeiten der Entladestelle", ex);
            }
        }

        /// <summary>
        /// Moves the map to the selected location's Position, with no zoom fitting; F3 in
        /// HandleHotKey fits the whole bounding box instead.
        /// </summary>
        private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    this.mapHost.JumpToPlace(((DumpLocation)this.listDumpLocations.SelectedItem).Position);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Springen zur Position der Entladestelle", ex);
            }
        }

        /// <summary>
        /// Saves just the selected location, for example after a region edit, which is not saved on
        /// its own.
        /// </summary>
        private void menuItemSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    Impl.Instance.Resources.Save((DumpLocation)this.listDumpLocations.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Entladestelle", ex);
            }
        }

        /// <summary>
        /// Opens the region tool on the selected location's current region; freehand drawing is
        /// enabled only when no region exists yet.
        /// </summary>
        private void menuItemEditRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    var dumpLocation = (DumpLocation)this.listDumpLocations.SelectedItem;
                    var tool = new EditRegionToolArcGis("Region bearbeiten", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, dumpLocation.Region)
                    {
                        IsSelectEnabled = true,
                        IsCreateEnabled = true,
                        IsMoveEnabled = true,
                        IsDeleteEnabled = true,
                        IsDrawEnabled = dumpLocation.Region == null
                    };

                    // Any result that is not a GeographicRegion, including null, clears the
                    // location's region because of the as-cast. A real region is renamed after the
                    // location.
                    tool.Finished += (_, data) =>
                    {
                        if (data is GeographicRegion geographicRegion)
                        {
                            geographicRegion.Name = dumpLocation.Name;
                        }

                        // This only assigns the region in memory; it is persisted later through
                        // Save or Save all.
                        dumpLocation.Region = data as GeographicRegion;
                    };

                    this.mapHost.ActivateMapTool(tool, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Bearbeiten der hinterlegten Region", ex);
            }
        }

        /// <summary>
        /// Removes the region in memory only; the location must be saved afterwards to make this
        /// permanent.
        /// </summary>
        private void menuItemDeleteRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.listDumpLocations.SelectedItem != null)
                {
                    ((DumpLocation)this.listDumpLocations.SelectedItem).Region = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Region für die Entladestelle", ex);
            }
        }

        /// <summary>
        /// Only F3 is handled, and only while a list item is selected; it fits the map view to that
        /// location's bounding box. All other keys are ignored.
        /// </summary>
        public void HandleHotKey(System.Windows.Input.Key key)
        {
            if (this.listDumpLocations.SelectedItem != null)
            {
                if (key == System.Windows.Input.Key.F3)
                {
                    this.mapHost.BestViewForBounds(((DumpLocation)this.listDumpLocations.SelectedItem).GetBoundingBox());
                }
            }
        }

        /// <summary>
        /// Starts a select-only tool in which clicking a location opens its detail dialog straight
        /// away through HandleSelectedWithDirectEdit.
        /// </summary>
        private void buttonClickEdit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tool = new EditDumpLocationToolArcGis("Entladestellen direkt bearbeiten", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsSelectEnabled = true,
                    Candidates = Impl.Instance.Resources.GetAllActive<DumpLocation>(),
                    ListenOnLayer = true
                };

                tool.Selected += this.HandleSelectedWithDirectEdit;

                this.mapHost.ActivateMapTool(tool, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Entladestellen direkt bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Takes only the first selected location, scrolls to it and edits it in a modal dialog.
        /// The list selection is updated after the dialog closes, and it is cleared when nothing
        /// was hit.
        /// </summary>
        private void HandleSelectedWithDirectEdit(object sender, ICollection<DumpLocation> selectedDumpLocations)
        {
            try
            {
                var location = selectedDumpLocations.FirstOrDefault();
                if (location != null)
                {
                    this.listDumpLocations.ScrollIntoView(location);
                    var ui = new DumpLocationXUI
                    {
                        Location = location
                    };

                    ui.ButtonSaveClicked += () =>
                    {
                        try
                        {
                            Impl.Instance.Resources.Save(ui.Location);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionXUI.Show("Fehler beim Speichern der Entladestelle", ex);
                            return false;
                        }
                    };

                    ui.ShowDialog();
                }

                this.listDumpLocations.SelectedItem = location;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen des Dialogs 'Standort bearbeiten'", ex);
            }
        }

        /// <summary>
        /// Exports only the locations selected in the list, not the whole list; with no selection,
        /// an empty list is passed to the exporter.
        /// </summary>
        private void menuItemExportExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new SaveFileDialog()
                {
                    Filter = "Excel-Datei|*.xlsx",
                    FileName = "Entladestellen.xlsx"
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // and null as "do nothing".
                if (dlg.ShowDialog() == true)
                {
                    var exporter = new DumpLocationExporter();
                    exporter.Write(this.listDumpLocations.SelectedItems.Cast<DumpLocation>().ToList(), dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Entladestellen", ex);
            }
        }

    }
}
