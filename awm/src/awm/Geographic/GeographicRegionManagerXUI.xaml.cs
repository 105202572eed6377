/*
 * Lists the geographic regions held in the shared resource layer, filters them by group and search
 * text, and lets the user create, edit, save, delete, recolor, import and export them. Initialize
 * must be called exactly once with the map host before the control is used. It subscribes to the
 * region layer's change events, hides buttons and menu items the user's access rights do not
 * allow, and fills the group combo box and the region list. Layer changes, group selection and
 * search-text edits all lead to UpdateGroupList and UpdateRegionList, which rebuild the
 * ItemsSource of the combo box and the list on the UI thread. Map actions build an edit or select
 * tool and hand it to the map host, and the tool's events come back into handlers here that name,
 * save or select regions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Geographic.Regions.Serialization;
using zalnetec.awm.Gis.OpenStreetMaps;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Tools.Geographic.Regions;
using zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps;
using zalnetec.awm.Visuals;
using Microsoft.Win32;
using Newtonsoft.Json;
using OpenStreetMaps.Services;
using Zennetia.SyraLor;
using Color = System.Windows.Media.Color;

namespace zalnetec.awm.Geographic
{
    public partial class GeographicRegionManagerXUI : UserControl, IHotKeyHandler
    {
        /// <summary>
        /// Taken from the control's resources in Initialize. Its DataContext is set to this control
        /// so bindings inside the menu resolve against the render flag properties. It stays null
        /// until Initialize runs.
        /// </summary>
        private ContextMenu renderOptionsMenu = null;

        /// <summary>
        /// Guards Initialize against a second call, which would subscribe the layer handlers again
        /// and run every refresh twice.
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// Map on which tools are activated and whose view is zoomed. It is assigned only in
        /// Initialize.
        /// </summary>
        IMapHost mapHost;

        /// <summary>
        /// The render flags are copied into the rendering configuration only when
        /// cbRenderingOption_Clicked runs, not when a property is set. Three of them default to
        /// true, while RenderNames starts false.
        /// </summary>
        public bool FillRegions { get; set; } = true;
        public bool RenderEdges { get; set; } = true;
        public bool RenderPoints { get; set; } = true;

        /// <summary>
        /// Only builds the XAML tree. Layer subscriptions, access checks and the first list fill
        /// wait for Initialize.
        /// </summary>
        public GeographicRegionManagerXUI()
        {            
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here. The map host and the layer events are wired first, then the
        /// access-based visibility is applied, and the two lists are filled last, so the first fill
        /// already sees the current layer contents. A second call throws before anything is
        /// changed.
        /// </summary>
        public void Initialize(IMapHost mapHost)
        {
            if(isInitialized)
            {
                throw new Exception("The GeographicRegionManagerXUI may only be initialized once");
            }

            this.mapHost = mapHost;

            // ItemsChanged rebuilds both lists. ItemPropertyChanged only refreshes the group
            // names, and only when a region's Group property changes.
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemsChanged += GeographicRegionLayer_ItemsChanged;
            Impl.Instance.Resources.GetILayer<GeographicRegion>().ItemPropertyChanged += GeographicRegionLayer_ItemPropertyChanged;

            // Each button is shown only when the named permission check passes. Buttons without a
            // check, such as import or search, stay visible.
            UacVisualHelper.SetVisibility(buttonNew, Impl.Instance.IsUacAllowed("Regions.Create"));
            UacVisualHelper.SetVisibility(buttonSaveAll, Impl.Instance.IsUacAllowed("Regions.Change"));
            UacVisualHelper.SetVisibility(buttonOsm, Impl.Instance.IsUacAllowed("Regions.OpenStreetMaps"));
            UacVisualHelper.SetVisibility(buttonDeleteSelected, Impl.Instance.IsUacAllowed("Regions.Delete"));

            // A context menu stored in Resources is not part of the control's own tree, so its
            // items are looked up by name inside the menu itself.
            ContextMenu contextMenu = this.Resources["ItemContextMenu"] as ContextMenu;
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemEdit") as MenuItem, Impl.Instance.IsUacAllowed("Regions.Change"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemSave") as MenuItem, Impl.Instance.IsUacAllowed("Regions.Change"));
            UacVisualHelper.SetVisibility(LogicalTreeHelper.FindLogicalNode(contextMenu, "menuItemDelete") as MenuItem, Impl.Instance.IsUacAllowed("Regions.Delete"));

            isInitialized = true;
            renderOptionsMenu = this.Resources["RenderOptionsContextMenu"] as ContextMenu;
            renderOptionsMenu.DataContext = this;

            // The group list is filled before the region list. Nothing is selected in the combo
            // box yet, so the first region list is unfiltered by group.
            UpdateGroupList();

            UpdateRegionList();
        }

        public bool RenderNames { get; set; }

        /// <summary>
        /// A region was added to or removed from the layer. Groups can appear or vanish as a
        /// result, so the group names are rebuilt along with the filtered region list.
        /// </summary>
        private void GeographicRegionLayer_ItemsChanged(ILayer layer)
        {
            UpdateGroupList();
            UpdateRegionList();
        }

        /// <summary>
        /// A Group change can add or drop a group name. Other property changes, such as color or
        /// name, leave both lists as they are.
        /// </summary>
        private void GeographicRegionLayer_ItemPropertyChanged(LayerObject o, string propertyName)
        {
            if(propertyName.Equals("Group"))
            {
                UpdateGroupList();
            }
        }
        
        /// <summary>
        /// Dispatcher.Invoke runs the body synchronously on the control's UI thread, so the combo
        /// box is touched correctly whichever thread raises the layer event.
        /// </summary>
        private void UpdateGroupList()
        {
            this.Dispatcher.Invoke(delegate
            {                
                List<string> groupNames = new List<string>();
                // The leading empty string is the "no group filter" entry. Union drops duplicates,
                // so regions with an empty Group do not add a second blank entry, and Sort puts
                // the blank first. For example, groups "Ost", "", "Nord", "Ost" give ["", "Nord",
                // "Ost"].
                groupNames.Add(string.Empty);
                groupNames = groupNames.Union(Impl.Instance.Resources.GetAll<GeographicRegion>().Select(c => c.Group).Distinct()).ToList();
                groupNames.Sort();

                cmbGroupName.ItemsSource = groupNames;
            });
        }

        /// <summary>
        /// Public so other code can force a refresh. The group filter and the text filter are
        /// applied one after the other, and failures are shown in a dialog instead of being passed
        /// to the caller.
        /// </summary>
        public void UpdateRegionList()
        {            
            this.Dispatcher.Invoke(delegate
            {
                try
                {
                    IEnumerable<GeographicRegion> regions = Impl.Instance.Resources.GetAll<GeographicRegion>();

                    // The blank group entry adds no group filter. Any other selection keeps only
                    // regions whose Group equals it exactly, case-sensitive, after both sides have
                    // "ß" replaced by "ss".
                    if (!string.IsNullOrEmpty(cmbGroupName.SelectedItem.ToStringIfNotNull()))
                    {
                        string groupName = cmbGroupName.SelectedItem.ToStringIfNotNull();
                        regions = regions.Where(c => c.Group.Replace("ß", "ss").Equals(groupName.Replace("ß", "ss")));
                    }

                    if (!string.IsNullOrEmpty(txtSearch.Text))
                    {
                        // The search text is lowered and trimmed once. Each region's Name and
                        // Group are lowered and have "ß" mapped to "ss" before the substring test.
                        // For example, "Strasse" matches a region named "Hauptstraße", because
                        // "hauptstraße" becomes "hauptstrasse".
                        string textFilter = txtSearch.Text.ToLower().Trim();
                        regions = regions.Where(r => r.Name.ToLower().Replace("ß", "ss").Contains(textFilter.Replace("ß", "ss")) || r.Group.ToLower().Replace("ß", "ss").Contains(textFilter.Replace("ß", "ss")));
                    }
                    
                    // ToList runs the deferred Where chain right away, so any exception from the
                    // filter lambdas is raised inside this try block and not later during list
                    // rendering.
                    list.ItemsSource = regions.ToList();
                }
                catch(Exception ex)
                {
                    ExceptionXUI.Show("Fehler beim Filtern der Regionsliste", ex);
                }
            });
        }        
        
        /// <summary>
        /// Starts drawing a new region on the map. The edit tool is created with drawing enabled,
        /// its hint is shown, and it is activated on the map host. Its Finished event then leads to
        /// naming and saving the drawn region.
        /// </summary>
        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {                
                DrawRegionTool tool = new DrawRegionTool();               

                EditRegionToolArcGis editTool = new EditRegionToolArcGis("Region erstellen", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius)
                {
                    IsDrawEnabled = true
                };                
               
                editTool.ShowHint();

                mapHost.ActivateMapTool(editTool, this);

                tool.Finished += buttonNew_MouseUp_Finished;
                // The Finished handler casts its sender to EditRegionToolArcGis and reads its
                // Region property.
                editTool.Finished += buttonNew_MouseUp_Finished;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Region erstellen'", ex);
            }
        }

        /// <summary>
        /// Marks the tool's region active and re-renders it first, so the drawn shape stays visible
        /// while the naming dialog is open.
        /// </summary>
        private void buttonNew_MouseUp_Finished(object sender, object data)
        {
            EditRegionToolArcGis editTool = (EditRegionToolArcGis)sender;
            editTool.Region.IsActive = true;
            Impl.Instance.RenderingService.UpdateLayerItem(editTool.Region, true);

            // The naming loop runs only when the tool reports a GeographicRegion as its result.
            if(data is GeographicRegion region)
            {
                // The loop repeats until a name is accepted or the dialog is cancelled. An empty
                // name re-opens the dialog without a message. A name that already exists shows a
                // warning and then re-opens it.
                while(true)
                {
                    SimpleTextInputXUI inputUi = new SimpleTextInputXUI("Name eingeben");
                    if (inputUi.ShowDialog() == true)
                    {
                        if (!string.IsNullOrEmpty(inputUi.Value))
                        {
                            // Uniqueness is checked against the database by the entered name
                            // before the name is assigned and the region is saved.
                            if (!Impl.Instance.Resources.ExistsInDatabase<GeographicRegion>(inputUi.Value))
                            {
                                region.Name = inputUi.Value;
                                Impl.Instance.Resources.Save(region);
                                return;
                            }
                            else
                            {
                                MessageBox.Show("Eine Region mit dem Namen '" + inputUi.Value + "' existiert bereits.\r\nBitte wählen Sie einen anderen Namen!", "Region existiert bereits", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                    }
                    else
                    {
                        // On cancel, the drawn region is deactivated and removed from rendering.
                        // Nothing is saved.
                        editTool.Region.IsActive = false;
                        Impl.Instance.RenderingService.RemoveLayerItem(editTool.Region);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates the list's current ItemsSource, so only the regions that pass the active group
        /// and search filters are saved. If one save throws, the loop stops there, and the regions
        /// saved before it stay saved.
        /// </summary>
        private void buttonSaveAll_MouseUp(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (GeographicRegion region in list.ItemsSource)
                {
                    Impl.Instance.Resources.Save(region);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern aller Regionen", ex);
            }
        }
        private void buttonSelectAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Activates only the regions currently shown in the filtered list.
                Impl.Instance.Resources.GetILayer<GeographicRegion>().Activate(list.ItemsSource);
            }
            catch(Exception ex)
            { 
                ExceptionXUI.Show("Fehler beim Abwählen aller Regionen", ex);
            }
        }

        private void buttonSelectNone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Deactivates the region layer's items without passing a selection.
                Impl.Instance.Resources.GetILayer<GeographicRegion>().Deactivate();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen aller Regionen", ex);
            }
        }

        private void buttonDeleteSelected_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The confirmation text depends on the number of selected regions. Yes is the
                // default button. Nothing is deleted unless Yes is chosen.
                if (list.SelectedItems.Count > 0)
                {
                    if (list.SelectedItems.Count == 1)
                    {
                        if (MessageBox.Show("Möchten Sie die ausgewählte Regionen wirklich löschen?", "Region löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show("Möchten Sie die " + list.SelectedItems.Count + " ausgewählten Regionen wirklich löschen?", "Regionen löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }

                    // Copies the selection into a typed list before deleting. The delete therefore
                    // works on a fixed set, even though the layer's change event rebuilds the list
                    // and its live SelectedItems collection.
                    List<GeographicRegion> selectedRegions = new List<GeographicRegion>();
                    foreach (object o in list.SelectedItems)
                    {
                        selectedRegions.Add((GeographicRegion)o);
                    }

                    Impl.Instance.Resources.Delete<GeographicRegion>(selectedRegions);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der ausgewählten Regionen", ex);
            }
        }

        private void buttonImport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the import menu directly below the import button.
            ContextMenu contextMenu = this.Resources["RegionImportMenu"] as ContextMenu;   
            contextMenu.PlacementTarget = buttonImport;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }

        private void buttonOsm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The OSM window is opened without blocking, so this control stays usable while it is
            // open.
            GeographicRegionOsmXUI xui = new GeographicRegionOsmXUI();
            xui.Show();
        }

        private void menuItemEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    // Opens the selected region in the edit tool with selecting, creating, moving
                    // and deleting enabled. Without a selection, nothing happens.
                    EditRegionToolArcGis editRegionTool = new EditRegionToolArcGis("Region bearbeiten", Impl.Instance.RenderingService, PrisatraLibraryConfiguration.Instance.Search.ClickRadius, list.SelectedItem as GeographicRegion)
                    {
                        IsSelectEnabled = true,
                        IsCreateEnabled = true,
                        IsMoveEnabled = true,
                        IsDeleteEnabled = true
                    };                    
                    editRegionTool.ShowHint();
                    mapHost.ActivateMapTool(editRegionTool, this);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Region", ex);
            }
        }
        private void menuItemSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    // Saves only the single selected region.
                    Impl.Instance.Resources.Save(list.SelectedItem as GeographicRegion);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Region", ex);
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation dialog is shown only when a region is selected, because &&
                // short-circuits.
                if (list.SelectedItem != null && MessageBox.Show("Sind Sie sicher, dass Sie die ausgewählte Region löschen möchten?", "Region löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    GeographicRegion region = list.SelectedItem as GeographicRegion;
                    Impl.Instance.Resources.Delete(region);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Region", ex);
            }
        }

        private void menuItemShowOptimal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (list.SelectedItem != null)
                {
                    // Zooms the map to the selected region's bounding box. F3 does the same
                    // through HandleHotKey.
                    mapHost.BestViewForBounds((list.SelectedItem as GeographicRegion).GetBoundingBox());
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Region", ex);
            }
        }

        /// <summary>
        /// Left clicks only. The clicked rectangle's Tag carries its region. The row is selected
        /// first, and then the color chooser opens preset to the region's current color.
        /// </summary>
        private void colorBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    GeographicRegion region = (sender as System.Windows.Shapes.Rectangle).Tag as GeographicRegion;
                    if(region != null)
                    {
                        list.SelectedItem = region;
                        Zalnetec.Library.Visuals.ColorChooser.ColorChooser colorChooser = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser();
                        colorChooser.Color = region.Color;

                        if(colorChooser.ShowDialog(System.Windows.Window.GetWindow(this)) == System.Windows.Forms.DialogResult.OK)
                        {
                            // Rebuilds the region color from the chooser's alpha and RGB, and
                            // writes it back only when the dialog returns OK.
                            region.Color = System.Drawing.Color.FromArgb(colorChooser.Color.A, colorChooser.Color);
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ändern der Farbe einer Region", ex);
            }
        }

        /// <summary>
        /// F3 zooms to the selected region. Other keys, and F3 with nothing selected, are ignored.
        /// </summary>
        public void HandleHotKey(Key key)
        {
            if(list.SelectedItem != null)
            {
                if (key == Key.F3)
                {
                    mapHost.BestViewForBounds((list.SelectedItem as GeographicRegion).GetBoundingBox());
                }
            }
        }

        private void buttonSearchRelationId_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Reads an OSM file, which can yield several regions. The name dialog is prefilled with
        /// the file name without its extension.
        /// </summary>
        private void menuItemImportOsmFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "OSM-Datei|*.osm";

                if(ofd.ShowDialog().Value)
                { 
                    OSMRelationImporter osmRelationImporter = new OSMRelationImporter();

                    List<GeographicRegion> regions = osmRelationImporter.ReadArea(ofd.FileName);

                    if(regions.Count > 0)
                    {
                        SimpleTextInputXUI ui = new SimpleTextInputXUI("Name der Region eingeben");
                        ui.Value = Path.GetFileNameWithoutExtension(ofd.FileName);

                        if (ui.ShowDialog().Value)
                        {
                            for (int i = 0; i < regions.Count; i++)
                            {
                                // A single region gets the entered name as is. Several regions are
                                // numbered from zero, so entering "Bayern" for two regions gives
                                // "Bayern(0)" and "Bayern(1)".
                                string name = regions.Count > 1 ? string.Format("{0}({1})", ui.Value, i) : ui.Value;
                                regions[i].Name = name;
                                Impl.Instance.Resources.Add(regions[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Einlesen der OSM-Datei", ex);
            }
        }
        
        /// <summary>
        /// Every region read from the chosen KML file is added in one AddMany call.
        /// </summary>
        private void menuItemImportKmlFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Kml-Datei (*.kml)|*.kml";
                openFileDialog.Multiselect = false;
                if (openFileDialog.ShowDialog().GetValueOrDefault(false))
                {
                    KmlRegionSerializer kmlRegionSerializer = new KmlRegionSerializer();
                    var regions = kmlRegionSerializer.Read(openFileDialog.FileName);
                    Impl.Instance.Resources.AddMany(regions);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren einer oder mehrerer Regionen aus einer KML Datei", ex);
            }
        }

        private void menuItemOsmSearchRelationId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SimpleTextInputXUI ui = new SimpleTextInputXUI("Suchbegriff eingeben");
                if (ui.ShowDialog().GetValueOrDefault())
                {
                    // The search term is URL-escaped, and a null value becomes an empty query,
                    // before the OpenStreetMap search page is opened through the shell.
                    System.Diagnostics.Process.Start("http://www.openstreetmap.org/search?query=" + Uri.EscapeDataString(ui.Value ?? string.Empty));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen des angegebenen Begriffs bei openstreetmap.org", ex);
            }
        }

        /// <summary>
        /// Asks for a numeric OSM relation ID. Text that does not parse as a long, such as "abc",
        /// only shows a warning. A valid ID leads to a name prompt, then to fetching the regions,
        /// which are all added and counted in a message.
        /// </summary>
        private void menuItemOsmGetRelation_Click(object sender, RoutedEventArgs e)
        {
            long relationId = 0;

            try
            {
                SimpleTextInputXUI ui = new SimpleTextInputXUI("OSM Relation-ID eingeben");
                if (ui.ShowDialog().Value)
                {
                    if (long.TryParse(ui.Value, out relationId))
                    {
                        SimpleTextInputXUI nameUi = new SimpleTextInputXUI("Name der Region");
                        if (nameUi.ShowDialog().GetValueOrDefault())
                        {
                            IReadOnlyCollection<GeographicRegion> regions = new OSMRequester().GetRegionFromRelation(relationId, nameUi.Value);
                            
                            if (regions.Count > 0)
                            {
                                Impl.Instance.Resources.AddMany(regions);
                                MessageBox.Show(string.Format("Es wurden {0} Regionen erstellt!", regions.Count));
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Die eigegebene Zeichenfolge ist keine gültige OSM Relation ID!", "Relation ID ungültig", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (WebException wEx)
            {
                // A WebException without a response, for example a failed connection, gives null
                // here. That compares unequal to NotFound and falls through to the generic error
                // dialog.
                if((wEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    MessageBox.Show("Die angegebene Relation ID ist dem OSM Server nicht bekannt!", "Relation ID ungültig", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    ExceptionXUI.Show("Fehler beim Einlesen der OSM-Datei", wEx);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Einlesen der OSM-Datei", ex);
            }
        }

        /// <summary>
        /// An async void event handler. GetRelationId runs synchronously on the UI thread, while
        /// the conversion is awaited. Because the whole body sits inside the try block, exceptions
        /// thrown after the await are still caught and shown.
        /// </summary>
        private async void menuItemOsmDownloadRegion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SimpleTextInputXUI ui = new SimpleTextInputXUI("Name der Region");
                if (ui.ShowDialog().GetValueOrDefault())
                {
                    OsmRequest requester = new OsmRequest(Impl.UserAgent);
                    long relationId = requester.GetRelationId(ui.Value);

                    OsmRelationToGeographicRegionConverter converter = new OsmRelationToGeographicRegionConverter();
                    var result = await converter.Convert(relationId);
                    // The entered name is set on the converted result, which is added only when
                    // its Count is positive.
                    result.Name = ui.Value;
                    if(result.Count > 0)
                    {
                        Impl.Instance.Resources.Add(result);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Herunterladen einer Region von OpenStreetMap", ex);
            }
        }

        /// <summary>
        /// Looks up the relation ID for the entered name and only shows it in a message. Nothing is
        /// added to the resources.
        /// </summary>
        private void menuItemOsmGetRelationId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SimpleTextInputXUI ui = new SimpleTextInputXUI("Name der Region");
                if (ui.ShowDialog().GetValueOrDefault())
                {
                    OsmRequest requester = new OsmRequest(Impl.UserAgent);
                    long relationId = requester.GetRelationId(ui.Value);
                    MessageBox.Show(string.Format("Der Regionscode für die Region {0} lautet {1}", ui.Value, relationId));
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ermitteln des Regionscodes", ex);
            }
        }

        /// <summary>
        /// Changing the group re-filters the region list with the current search text.
        /// </summary>
        private void cmbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateRegionList();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Gruppe", ex);
            }
        }

        private void menuItemExportRegionAsFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GeographicRegion region = list.SelectedItem as GeographicRegion;

                if (region != null)
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.FileName = region.Name;
                    sfd.Filter = "txt-Datei|*.txt";
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        RegionFileSerializer regionFileSerializer = new RegionFileSerializer();
                        // RegionFileSerializer.Write takes the region first and the file name
                        // second, which is the reverse of the KML serializer's Write.
                        regionFileSerializer.Write(region, sfd.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Region als Datei", ex);
            }
        }

        private void menuItemExportRegionAsKmlFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GeographicRegion region = list.SelectedItem as GeographicRegion;

                if (region != null)
                {
                    // The save dialog is prefilled with the region's name. Writing happens only
                    // when the dialog is confirmed.
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.FileName = region.Name;
                    sfd.Filter = "kml-Datei|*.kml";
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        KmlRegionSerializer kmlRegionSerializer = new KmlRegionSerializer();
                        kmlRegionSerializer.Write(sfd.FileName, region);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Region als Datei", ex);
            }
        }

        /// <summary>
        /// Reads exactly one region from the chosen text file and adds it to the resources.
        /// </summary>
        private void menuItemImportRegionFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "txt-Datei|*.txt";
                if (ofd.ShowDialog().GetValueOrDefault())
                {
                    RegionFileSerializer regionFileSerializer = new RegionFileSerializer();
                    GeographicRegion region = regionFileSerializer.Read(ofd.FileName);
                    Impl.Instance.Resources.Add(region);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Importieren einer Region aus einer Datei", ex);
            }
        }

        /// <summary>
        /// Errors here are only logged, with no dialog. For example, renderOptionsMenu is null
        /// until Initialize has run.
        /// </summary>
        private void buttonRenderOptions_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {                
                renderOptionsMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                renderOptionsMenu.PlacementTarget = buttonRenderOptions;
                renderOptionsMenu.IsOpen = true;
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        private void cbRenderingOption_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // All four flags are written to the shared rendering configuration. Only the
                // regions currently shown in the filtered list are passed for re-rendering, so
                // hidden regions keep their previous rendering until they are updated again.
                Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.FillRegions = FillRegions;
                Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.RenderEdges = RenderEdges;
                Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.RenderNames = RenderNames;
                Impl.Instance.RenderingService.RenderGeographicRegionConfiguration.RenderPoints = RenderPoints;
                Impl.Instance.RenderingService.UpdateLayerItems(list.Items.Cast<GeographicRegion>().ToList(), true);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
            }
        }

        /// <summary>
        /// Every text change re-filters, so the list follows each keystroke.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                UpdateRegionList();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Suchen in der Regionsliste", ex);
            }
        }

        private void buttonSearch_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The select tool may only pick from the regions currently listed, so the group
                // and search filters also limit what can be clicked on the map.
                SelectRegionToolArcGis selectRegionToolArc = new SelectRegionToolArcGis(Impl.Instance.RenderingService)
                {
                    IsSelectEnabled = true,
                    Candidates = ((IEnumerable)list.ItemsSource).Cast<GeographicRegion>().ToList()
                };

                selectRegionToolArc.ShowHint();

                selectRegionToolArc.Selected += HandleRegionsSelected;

                mapHost.ActivateMapTool(selectRegionToolArc, this);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Regionen auswählen'", ex);
            }
        }

        /// <summary>
        /// No hit does nothing. A single hit is selected directly. Several hits open a chooser
        /// dialog, and cancelling it selects nothing.
        /// </summary>
        private void HandleRegionsSelected(object sender, ICollection<GeographicRegion> selectedRegions)
        {
            if(selectedRegions.Count == 0)
            {
                return;
            }

            GeographicRegion regionToSelect = null;

            if(selectedRegions.Count == 1)
            {
                regionToSelect = selectedRegions.First();
            }
            else
            {
                SelectRegionXUI selectRegionXUI = new SelectRegionXUI(selectedRegions);

                if(selectRegionXUI.ShowDialog() == true)
                {
                    regionToSelect = selectRegionXUI.SelectedRegion;
                }
            }

            // Selects the chosen region in the list, scrolls it into view and marks it active.
            if(regionToSelect != null)
            {
                list.SelectedItem = regionToSelect;
                list.ScrollIntoView(regionToSelect);
                regionToSelect.IsActive = true;
            }
        }

        private void menuItemExportRegionAsJsonLatLonArray_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Maps each coordinate to a Lat and Lon pair and copies the Json.NET array to the
                // clipboard, for example [{"Lat":48.1,"Lon":11.5}].
                if(list.SelectedItem is GeographicRegion region)
                {
                    List<LatLonJson> latLons = new List<LatLonJson>();

                    foreach(var bp in region.GetCoordinates())
                    {
                        latLons.Add(new LatLonJson { Lat = bp.Lat, Lon = bp.Lon});
                    }

                    Clipboard.SetText(JsonConvert.SerializeObject(latLons));

                    MessageBox.Show("Die Serialisierung wurde in die Zwischenablage kopiert!");
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }            
        }

        /// <summary>
        /// A private transfer type, so the JSON contains exactly the properties Lat and Lon
        /// whatever the coordinate type holds.
        /// </summary>
        private class LatLonJson
        { 
            public double Lat { get; set; }
            public double Lon { get; set; }
        }
    }
}
