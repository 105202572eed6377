/*
 * Imports a GIP file as a road network. The form is checked first for an existing file and a name.
 * GipRoadNetworkFactory is then set up with the name and road width, and the file is read on the
 * UI thread. Conversion, filtered by the optional region from the combobox, runs on a background
 * thread. The window stays disabled from the start of the import until the conversion finishes or
 * fails on any path, and the used features are then listed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.Maps.Rendering;
using zalnetec.awm.Transport.RoadNetworks.Creation.GIP;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Window for importing a gip road network.
    /// </summary>
    public partial class RoadNetworkGIPImportXUI : Window
    {
        public RoadNetworkGIPImportXUI()
        {
            InitializeComponent();
            // fill combobox
            cmbFilterRegion.ItemsSource = Impl.Instance.Resources.GetAllWithNull<GeographicRegion>();            
        }
        private void buttonImport_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Both checks run before anything is disabled; a failing check only shows a hint.
            if (string.IsNullOrWhiteSpace(txtFile.Text) || !File.Exists(txtFile.Text))
            {
                MessageBox.Show("Wählen Sie eine Datei aus", "Fehler", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Geben Sie einen Namen ein", "Fehler", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                try
                {
                    // Re-enabled on every exit: the thread's success or failure branch, or the
                    // catch below for errors raised before the thread starts.
                    IsEnabled = false;
                    RoadNetwork imported = null;
                    // create factory for generating it
                    GipRoadNetworkFactory factory = new GipRoadNetworkFactory(Impl.Instance.Resources);
                    factory.Name = txtName.Text;
                    factory.RoadWidth = txtRoadWidth.Text.ToDouble();
                    // cast combobox item to region
                    GeographicRegion filterRegion = cmbFilterRegion.SelectedItem as GeographicRegion;

                    // read only once for statistics
                    GipRoadNetworkModel data = factory.Read(txtFile.Text);

                    // event handling --> statusbar visible
                    verboseStatusBar.VerboseImplementation = factory;
                    
                    new Thread(() =>
                    {
                        try
                        {                            
                            // convert gip to graph
                            List<GipFeature> usedFeatures = new List<GipFeature>();
                            // The list created above is replaced through the out parameter.
                            imported = factory.Convert(data, filterRegion, out usedFeatures);
                            // The list and IsEnabled belong to the UI thread, hence the
                            // dispatcher.
                            this.Dispatcher.Invoke(() =>
                            {
                                listFeatures.ItemsSource = usedFeatures;
                                this.IsEnabled = true;                                
                            });
                        }
                        catch (Exception ex)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ExceptionXUI.Show("Fehler", ex);
                                this.IsEnabled = true;
                            });
                        }
                    }).Start();
                    
                }
                catch (Exception ex)
                {
                    IsEnabled = true;
                    // Shows the full exception text, including the stack trace.
                    MessageBox.Show($"Es ist ein Fehler beim Importieren aufgetreten:\n\n" + ex.ToString(), "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Passes factory messages to the status bar, with false as the second argument.
        /// </summary>
        private void importer_MessageAnnounced(object sender, string data)
        {
            verboseStatusBar.DisplayMessage(data, false);
        }
        private void importer_ProgressChanged(object sender, int data)
        {
            verboseStatusBar.DisplayProgress(data);
        }
        /// <summary>
        /// Double-clicking the path box opens a file dialog; cancelling leaves the path unchanged.
        /// </summary>
        private void txtFile_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                txtFile.Text = dialog.FileName;
            }
        }        
    }
}
