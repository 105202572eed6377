/*
 * A window that imports a road network from a file, stores it under a name the user typed and adds
 * it to Impl.Instance.Resources. The file path is picked with a dialog opened by double-clicking
 * the path field. The import runs synchronously in the click handler, and the importer's progress
 * and messages are forwarded to the status bar. After any import attempt, successful or not, the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using Zalnetec.Library;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Ionic.Zip;

namespace zalnetec.awm.Transport.RoadNetworks
{
    /// <summary>
    /// Interaction logic for RoadNetworkImportXUI.xaml
    /// </summary>
    public partial class RoadNetworkImportXUI : Window
    {
        public RoadNetworkImportXUI()
        {
            this.InitializeComponent();
        }

        private void buttonImport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // If a check fails, a message is shown and the window stays open so the input can be
            // corrected.
            if (string.IsNullOrWhiteSpace(txtFile.Text) || !File.Exists(txtFile.Text))
            {
                MessageBox.Show("Wählen Sie eine Datei aus", "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show("Geben Sie einen Namen ein", "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A fixed value passed to the importer; the user cannot change it in this window.
            double intersectionSearchRadius = 0.5;
            try
            {
                // The window is not re-enabled afterwards because the finally block closes it.
                this.IsEnabled = false;
                RoadNetwork network = null;
                RoadNetworkImporter import = new RoadNetworkImporter();
                import.ProgressChanged += importer_ProgressChanged;
                import.MessageAnnounced += importer_MessageAnnounced;
                // The resource collection is passed in as well as receiving the finished network
                // afterwards.
                network = import.Import(txtFile.Text, txtName.Text, Impl.Instance.Resources, intersectionSearchRadius);
                Impl.Instance.Resources.Add(network);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Es ist ein Fehler beim Importieren aufgetreten:\n\n" + ex.ToString(), "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // This runs after success and also after the error message is dismissed.
                this.Close();
            }
        }

        void importer_MessageAnnounced(object sender, string data)
        {
            verboseStatusBar.DisplayMessage(data, false);
        }

        void importer_ProgressChanged(object sender, int data)
        {
            verboseStatusBar.DisplayProgress(data);
        }

        private void txtFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            // ShowDialog returns a nullable bool, so both false and null leave the path unchanged.
            if (true == open.ShowDialog())
            {
                txtFile.Text = open.FileName;
            }
        }
    }
}
