/*
 * Dialog that lets the user pick clusterings of a scenario and export them to an Excel file
 * mapping addresses to tours. All clusterings start checked. The export button asks for a target
 * file, hooks the exporter's Finished event and the status bar, and passes the checked ClusterSet
 * items to ClusterAddressTourMappingExporter.Write. When Finished fires, its message is shown and
 * the window closes.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Export;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Export
{
    /// <summary>
    /// Interaction logic for ClusterAddressTourMappingExportXUI.xaml
    /// </summary>
    public partial class ClusterAddressTourMappingExportXUI : Window
    {
        /// <summary>
        /// Kept only to offer the scenario's name as the default file name.
        /// </summary>
        private Scenario scenario;

        public ClusterAddressTourMappingExportXUI(Scenario scenario)
        {
            InitializeComponent();
            this.scenario = scenario;
            this.listClusterings.ItemsSource = scenario.Clusterings;
            this.listClusterings.SetAllItems(true);
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Excel-Datei|*.xlsx";
                saveFileDialog.FileName = scenario.Name;

                if (saveFileDialog.ShowDialog() == true)
                {
                    ClusterAddressTourMappingExporter exporter = new ClusterAddressTourMappingExporter();
                    // The handler and status bar are attached before Write, so nothing the
                    // exporter reports during Write is missed.
                    exporter.Finished += exporter_Finished;
                    this.statusbar.VerboseImplementation = exporter;

                    // An exception from the dialog or from Write itself is shown by ExceptionXUI,
                    // and the window stays open.
                    exporter.Write(listClusterings.GetCheckedItems<ClusterSet>(), saveFileDialog.FileName);
                }
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren der Adressen mit Tourzuordnung", ex);
            }
        }

        private void exporter_Finished(object sender, string data)
        {
            // Invoke runs the message box and Close on the window's own thread, which WPF requires
            // if Finished is raised from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(data);
                this.Close();
            }));
        }

        private void buttonSelectAll_Click(object sender, MouseButtonEventArgs e)
        {
            this.listClusterings.SetAllItems(true);
        }

        private void buttonSelectNone_Click(object sender, MouseButtonEventArgs e)
        {
            this.listClusterings.SetAllItems(false);
        }
        
    }
}
