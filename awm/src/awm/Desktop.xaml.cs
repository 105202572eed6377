/*
 * Builds and runs the application's main window, which swaps one module view into a content area
 * and marks the matching menu label as selected. The constructor wires the window, and Initialize
 * must then be called so that it can check permissions, create the map, collection and
 * configuration views and open the start view from configuration. The collection view is built on
 * the map view's map, so the map view has to exist first. Closing the window can offer to save
 * unsaved layer objects, closes every other window and shuts the application down. It also keeps a
 * row of badges for other logged-in users and offers a one-off waypoint conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using System.Diagnostics;
using Zalnetec.Library.Visuals;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Controllers;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Configuration;


namespace zalnetec.awm
{
    /// <summary>
    /// Interaction logic for Desktop.xaml
    /// </summary>
    public partial class Desktop : Window
    {
        /// <summary>
        /// Created in Initialize; the collection view is initialised with this view's map, so these
        /// two views share one map instance.
        /// </summary>
        private Maps.MapManagementXUI mapManagementUI;
        /// <summary>
        /// Stays null until the resources button is first pressed, then is kept and reused.
        /// </summary>
        private ResourceManagementXUI resourceManagementUI;
        /// <summary>
        /// Created in Initialize, or again on the municipal button if it is still null.
        /// </summary>
        private zalnetec.awm.Waste.CollectionManagementXUI collectionManagementUI;
        private zalnetec.awm.Configuration.ConfigurationXUI configurationUI;

        public Desktop()
        {
            InitializeComponent();

            // The button text is the word "Version" followed by the executing assembly's four-part
            // version; Window_Loaded compares the same string with the stored one.
            buttonWhatsNew.Content = string.Format("Version {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // The preview event is used so that every key release reaches the active module's
            // hotkey handler, even when a child control already handled it.
            PreviewKeyUp += Desktop_PreviewKeyUp;
        }

        private void ApplyUac()
        {
            // The same ".change" check also decides whether closing the window offers the save
            // dialog.
            UacVisualHelper.SetVisibility(buttonShowDirtyObjects, Impl.Instance.AreAnyUacsAllowedLike(".change"));
        }

        void Instance_OtherLoggedInUsersChanged(object sender, List<string> otherLoggedInUsers)
        {
            // Invoke runs the rebuild on the window's dispatcher thread, whichever thread raised
            // the event, because the grid may only be changed there.
            Dispatcher.Invoke(()=>{
            try
            {
                // Clearing both columns and children first means each event fully replaces the
                // previous badges rather than adding to them.
                otherLoggedInUsersPanel.ColumnDefinitions.Clear();
                otherLoggedInUsersPanel.Children.Clear();
                // The leading star column takes up all leftover width, which pushes the
                // fixed-width badge columns to the right edge.
                otherLoggedInUsersPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });

                if (otherLoggedInUsers != null)
                {
                    foreach (String user in otherLoggedInUsers)
                    {
                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(30, GridUnitType.Pixel);
                        otherLoggedInUsersPanel.ColumnDefinitions.Add(colDef);

                        Ellipse elli = new Ellipse();
                        otherLoggedInUsersPanel.Children.Add(elli);
                        elli.Width = 25;
                        elli.Height = 25;
                        elli.Fill = new SolidColorBrush(System.Windows.Media.Colors.White);
                        // Count - 1 is the index of the column added just above, so each user's
                        // ellipse and label share their own 30-pixel column.
                        elli.SetValue(Grid.ColumnProperty, otherLoggedInUsersPanel.ColumnDefinitions.Count - 1);

                        Label label = new Label();
                        otherLoggedInUsersPanel.Children.Add(label);
                        if (!String.IsNullOrEmpty(user))
                        {
                            // The badge shows the first letter in upper case plus the second in
                            // lower case. For example "mueller" gives "Mu", while a one-letter
                            // name such as "a" gives just "A".
                            string content = user.First().ToString().ToUpper();
                            if (user.Length > 1)
                            {
                                content += user[1].ToString().ToLower();
                            }

                            label.Content = content;
                            label.ToolTip = user;
                        }
                        else
                        {
                            // A null or empty name still gets a badge, with a question mark and a
                            // fixed tooltip, so the badge count always equals the list length.
                            label.Content = "?";
                            label.ToolTip = "Unbekannter Benutzer";
                        }

                        label.HorizontalAlignment = HorizontalAlignment.Center;
                        label.Foreground = Brushes.Black;
                        label.FontWeight = FontWeights.Bold;
                        label.SetValue(Grid.ColumnProperty, otherLoggedInUsersPanel.ColumnDefinitions.Count - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed rebuild can leave a partly filled panel.
                this.GetLogger().Error(ex);
            }

            });            
        }

        private void Desktop_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Keys are forwarded only when the current module implements IHotKeyHandler; otherwise
            // they are ignored here.
            if (content.Content is Visuals.IHotKeyHandler)
            {
                // WPF reports F10 as Key.System with the real key in SystemKey, because F10 is the
                // menu-activation key. It is mapped back to F10 here so handlers can match it like
                // any other key.
                Key hotKey = e.Key == Key.System && e.SystemKey == Key.F10 ? Key.F10 : e.Key;
                (content.Content as Visuals.IHotKeyHandler).HandleHotKey(hotKey);
            }
        }

        public void Initialize()
        {
            
            // The whole setup runs through the dispatcher. Exceptions inside it, such as the
            // missing-session one, reach the caller of Initialize.
            Dispatcher.Invoke(() => {
                if (Impl.Instance == null)
                {
                    throw new Exception("Ungültiges Sessionobjekt");
                }

                // Each call subscribes the handler again, so Initialize is meant to run once per
                // window.
                Impl.Instance.OtherLoggedInUsersChanged += new DataEventHandler<List<string>>(Instance_OtherLoggedInUsersChanged);

                UacVisualHelper.SetVisibility(buttonMaps, Impl.Instance.IsUacAllowed("Maps.Access"));
                UacVisualHelper.SetVisibility(buttonResources, Impl.Instance.AreAnyUacsAllowed("Fractions.Access", "Vehicles.Access", "Tours.Access"));
                UacVisualHelper.SetVisibility(buttonSettings, Impl.Instance.IsUacAllowed("Configuration.Access"));
                // The municipal button is shown with either permission, but the container start
                // environment below needs CollectionPoints.Access in particular.
                UacVisualHelper.SetVisibility(buttonMunicipal, Impl.Instance.IsUacAllowed("CollectionPoints.Access") || Impl.Instance.IsUacAllowed("Bins.Access"));

                mapManagementUI = new Maps.MapManagementXUI();
                collectionManagementUI = new Waste.CollectionManagementXUI();
                // This needs mapManagementUI to be built first, since its map is passed in here.
                collectionManagementUI.Initialize(mapManagementUI.map);
                configurationUI = new ConfigurationXUI();
                // This runs after all three views exist, because every branch of the start-up
                // switch can switch to one of them.
                PrepareStartupEnvironment();
                
                // ApplyUac is separate from the checks above because it only affects the
                // dirty-objects button.
                ApplyUac();

            });
        }

        private void PrepareStartupEnvironment()
        {
            try 
            {
                // The default map view is prepared before the switch, so every start environment
                // begins from it, including the one that then adds fleet monitoring.
                mapManagementUI.PrepareDefaultView();

                switch (PrisatraLibraryConfiguration.Instance.StartupEnvironment) 
                {
                    case StartupEnvironment.ContainerManagement:
                        if(Impl.Instance.IsUacAllowed("CollectionPoints.Access"))
                        {
                            SetContent(collectionManagementUI, buttonMunicipal);
                        }
                        else
                        {
                            // The thrown exception is caught just below, which turns the missing
                            // permission into an error dialog followed by the map view.
                            throw new InvalidOperationException("Sie haben keine Berechtigung für das Modul 'Sammelstellenverwaltung'");
                        }
                        break;
                    case StartupEnvironment.FleetMonitoring:
                        SetContent(mapManagementUI, buttonMaps);
                        mapManagementUI.PrepareFleetMonitoringView();
                        break;
                    case StartupEnvironment.Trackings:
                        SetContent(mapManagementUI, buttonMaps);
                        break;
                    default:
                        SetContent(mapManagementUI, buttonMaps);
                        mapManagementUI.PrepareDefaultView();
                        break;
                }

            }
            catch (InvalidOperationException ex) 
            {
                ExceptionXUI.Show("Fehler beim Vorbereiten der Arbeitsumgebung", ex);
                SetContent(mapManagementUI, buttonMaps);
            }
        }

        private void SetContent(UserControl control, Label currentSelectedMenuItem)
        {
            content.Content = control;
            // Every Label in the menu is first reset to the normal style, so only the label passed
            // in ends up highlighted. Children that are not labels keep their style.
            foreach (UIElement child in menu.Children)
            {
                if (child is Label)
                {
                    (child as Label).Style = this.Resources["MainMenuItemStyle"] as Style;
                }
            }
            currentSelectedMenuItem.Style = this.Resources["MainMenuItemSelectedStyle"] as Style;
        }

        private void buttonMaps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetContent(mapManagementUI, buttonMaps);
            }
            catch (Exception ex)
            {
                this.GetLogger().Error(ex);
                MessageBox.Show("Fehler beim Laden der Kartenansicht:\r\n" + ex.Message);
            }
        }        

        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetContent(configurationUI, buttonSettings);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden der Einstellungsverwaltung", ex);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // This flag is captured by the dispatcher lambda. It stays true unless the save
                // dialog returns false or null.
                bool doClose = true;

                // With no session object, nothing is checked, e.Cancel stays false and the window
                // simply closes.
                if(Impl.Instance !=null)
                {
                    try
                    {
                        Dictionary<Type, List<LayerObject>> dirtyObjects = Impl.Instance.Resources.GetDirtyLayerObjects();
                
                        // The handler already runs on the UI thread, so Invoke executes this at
                        // once and e.Cancel is set before the closing event finishes.
                        Dispatcher.Invoke(() =>
                        {
                            if (dirtyObjects.Count > 0 && Impl.Instance.AreAnyUacsAllowedLike(".change"))
                            {
                                Visuals.SaveDirtyObjectsXUI savedirtyObjects = new Visuals.SaveDirtyObjectsXUI(dirtyObjects);

                                // Closing goes ahead only if the save dialog returns true;
                                // cancelling it or closing it without a result keeps the window
                                // open.
                                doClose = savedirtyObjects.ShowDialog().GetValueOrDefault();
                            }

                            // If the window is not loaded, the close is cancelled as well, even
                            // when there was nothing to save.
                            if (this.IsLoaded && doClose)
                            {
                                Vehicles.VehicleWatchdog.Instance.StopTimer();

                                //Alle anderen Fenster schließen
                                foreach (Window window in Application.Current.Windows)
                                {
                                    if (window != this)
                                        window.Close();
                                }

                                // The handler is removed before Shutdown, because Shutdown closes
                                // this window again and would otherwise re-enter this method and
                                // the save check.
                                Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);
                                Application.Current.Shutdown();
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // If an exception occurs before e.Cancel is set, it is only logged and the
                        // window closes without saving.
                        this.GetLogger().Error("Fehler beim Ermitteln der nicht gespeicherten Änderungen beim Schließen der Anwendung", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Beim Ermitteln der nicht gespeicherten Änderungen ist ein Fehler aufgetreten!", ex);
            }
        }

        private void buttonWhatsNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This opens the change-history page with the system's default handler for the
                // address.
                Process.Start("https://wiki.vendor.example/index.php/%C3%84nderungshistorie_(awm_desktop)");
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden des Changelogs", ex);
            }
        }

        private void buttonGetHelp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HelpService.LaunchInstantHelp();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Starten des Live-Supports", ex);
            }
        }

        private void buttonShowDirtyObjects_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The dirty-object lookup runs inside DoWait, and only the dialog or message box
                // is sent back through the dispatcher.
                waitXUI.DoWait("Nicht gespeicherte Änderungen werden ermittelt...", () =>
                {
                    try
                    {
                        Dictionary<Type, List<LayerObject>> dirtyObjects = Impl.Instance.Resources.GetDirtyLayerObjects();
                        Dispatcher.Invoke(() =>
                        {
                            if (dirtyObjects.Count > 0)
                            {
                                Visuals.SaveDirtyObjectsXUI savedirtyObjects = new Visuals.SaveDirtyObjectsXUI(dirtyObjects);
                                // Unlike the dialog shown on close, this one hides its close
                                // button, so it is left through the dialog's own actions.
                                savedirtyObjects.IsCloseButtonVisible = false;

                                savedirtyObjects.ShowDialog();
                            }
                            else
                                MessageBox.Show("Alle Objekte sind gespeichert!", "Speicherstatus", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        });

                    }
                    catch (Exception ex)
                    {
                        this.GetLogger().Error("Fehler beim Anzeigen aller nicht gespeicherten Objekte", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Objekte", ex);
            }
            return;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // When the window loses activation, it asks for keyboard focus again so that its key
            // handling keeps working.
            this.Focus();
        }        

        private void buttonResources_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The view is built and initialised on first use only. Later clicks reuse the same
                // instance with its state.
                if (resourceManagementUI == null)
                {
                    resourceManagementUI = new ResourceManagementXUI();
                    resourceManagementUI.Initialize();
                }
                SetContent(resourceManagementUI, buttonResources);
            }
            catch (Exception ex) 
            {
                ExceptionXUI.Show("Fehler beim Laden der Stammdatenverwaltung", ex);
            }
        }

        private void buttonMunicipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Normally this already exists from Initialize. Rebuilding it needs
                // mapManagementUI to have been created.
                if (collectionManagementUI == null)
                {
                    collectionManagementUI = new Waste.CollectionManagementXUI();
                    collectionManagementUI.Initialize(mapManagementUI.map);
                }
                SetContent(collectionManagementUI, buttonMunicipal);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Laden der Behälterverwaltung", ex);
            }
        }

        public void ShowVatManagement(CollectionVat vat)
        {
            // Null event arguments are passed because the handler does not use them. Its own
            // try/catch shows any load error, and ShowVat still runs afterwards.
            buttonMunicipal_MouseDown(this, null);
            collectionManagementUI.ShowVat(vat);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // The dialog appears only when the stored version differs from the running
                // assembly's version. Saving the new value afterwards means it appears once per
                // new version.
                if (PrisatraConfiguration.Instance.Version != version)
                {
                    WhatsNewXUI dlg = new WhatsNewXUI() { Owner = this };
                    dlg.ShowDialog();

                    PrisatraConfiguration.Instance.Version = version;
                    PrisatraConfiguration.Instance.Save();
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, so it neither blocks the window nor updates the
                // stored version.
                this.GetLogger().Error(ex);
            }
        }

        private void menuItemConvertWaypointsFromPositionToLatLon_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int start = 0;

                Visuals.SimpleTextInputXUI input = new Visuals.SimpleTextInputXUI("Von welcher ID starten?", false);
                // If the dialog is cancelled, the conversion does not run.
                if (input.ShowDialog().GetValueOrDefault())
                {
                    // The entered text becomes the first waypoint id to convert, through the ToInt
                    // extension.
                    start = input.Value.ToInt();
                }
                else
                {
                    return;
                }
                
                using(var cmd = Impl.Instance.Database.GetConnection(true).CreateCommand())
                {
                    int max = 0;

                    cmd.CommandText = "SELECT max(id) FROM waypoint;";
                    // The largest waypoint id sets where the batched updates stop.
                    max = (int)cmd.ExecuteScalar();
                    
                    int step = 10000;
                    // The ids are updated in ranges of 10000. For example, start 0 and max 25000
                    // give ranges 0–10000, 10000–20000 and 20000–30000. Because BETWEEN includes
                    // both ends, each boundary id is updated twice, and no update runs if max is
                    // not above start.
                    for (int i = start; i < max; i = i + step)
                    {
                        // Latitude is taken from the upper 32 bits of position and longitude from
                        // the lower 32 bits. For each, the lowest four bits are masked off, the
                        // result is divided by the constant and 180 is subtracted.
                        cmd.CommandText = string.Format("UPDATE waypoint SET latitude = (((position >> 32 & 4294967295) & 4294967280) / 11930464.0 - 180.0), longitude = (((position & 4294967295) & 4294967280) / 11930464.0 - 180.0) WHERE id IS NOT NULL AND id BETWEEN {0} AND {1};", i, i + step);
                        cmd.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Wegpunkte", ex);
            }
        }

        
    }
}
