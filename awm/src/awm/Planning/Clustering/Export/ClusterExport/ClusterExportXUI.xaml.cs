/*
 * Window that edits a cluster export configuration through an embedded configuration control and
 * exports the given clusters to an .xlsx file the user chooses. The same configuration object is
 * both the DataContext and the control's Configuration, and the select buttons change it in place.
 * Save stores the result of Clone() in the global library configuration and persists the remote
 * settings. Each handler catches its errors and shows them in a dialog.
 */
using zalnetec.awm.Configuration;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterExport
{
    /// <summary>
    /// Interaction logic for ClusterExportXUI.xaml
    /// </summary>
    public partial class ClusterExportXUI : Window
    {
        #region Fields

        private IReadOnlyCollection<Cluster> clusters;        

        #endregion

        /// <summary>
        /// The clusters are kept only for the export, while the configuration passed in is edited
        /// directly by the window.
        /// </summary>
        public ClusterExportXUI(IReadOnlyCollection<Cluster> clusters, ClusterExportConfiguration configuration)
        {
            InitializeComponent();
            configurationXUI.Configuration = configuration;
            this.DataContext = configuration;
            this.clusters = clusters;
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.FileName = "Planungsdaten.xlsx";
                sfd.Filter = "XLSX-Datei|*.xlsx";
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var exporter = new ClusterExporter();
                    exporter.Write(sfd.FileName, clusters, configurationXUI.Configuration);
                    // Opens the written file with the program associated with .xlsx. A failure
                    // here lands in the same catch and is reported as an export error.
                    System.Diagnostics.Process.Start(sfd.FileName);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Exportieren", ex);
            }
            return;
        }

        private void buttonSelectAllOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                configurationXUI.Configuration.SelectAll();
                var configuration = configurationXUI.Configuration;
                // After the flags change in place, the control's Configuration is set to null and
                // back, so it gets a fresh assignment and shows the new values.
                configurationXUI.Configuration = null;
                configurationXUI.Configuration = configuration;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonSelectNoOptions_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                configurationXUI.Configuration.SelectNone();
                var configuration = configurationXUI.Configuration;
                configurationXUI.Configuration = null;
                configurationXUI.Configuration = configuration;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stores the result of Clone() instead of the instance bound to the window, then
                // SaveRemoteSettings persists the settings.
                PrisatraLibraryConfiguration.Instance.Clustering.ClusterExportConfiguration = configurationXUI.Configuration.Clone();
                Impl.Instance.SaveRemoteSettings();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Einstellungen", ex);
            }
        }
    }
}
