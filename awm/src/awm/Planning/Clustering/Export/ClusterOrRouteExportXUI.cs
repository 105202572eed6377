/*
 * A WPF window that lets the user edit an export configuration and save one cluster as an Excel
 * workbook. The window binds to the configuration object, so edits go straight into it. Exporting
 * opens a save dialog and passes the cluster, the chosen path and the configuration to
 * ArcRouteClusterExcelExporter.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using zalnetec.awm.Planning.Clustering;
using Forms = System.Windows.Forms;

namespace zalnetec.awm.Planning.Clustering.Export
{
    /// <summary>
    /// Interaction logic for ClusterOrRouteExportXUI.xaml
    /// </summary>
    public partial class ClusterOrRouteExportXUI : Window
    {
        private ArcRouteClusterExporterConfiguration configuration;
        private Cluster cluster;

        public ClusterOrRouteExportXUI(Cluster cluster, ArcRouteClusterExporterConfiguration config = null)
        {
            InitializeComponent();
            // The combo box lists the descriptions of the ClusterOrRoute enum values.
            this.cmbClusterOrRoute.ItemsSource = EnumExtensions.GetDescriptions(typeof(ArcRouteClusterExporterConfiguration.ClusterOrRoute));
            this.configuration = config;
            // When no configuration is passed, a new default one is used, so the binding always
            // has a target.
            if (this.configuration == null)
            {
                this.configuration = new ArcRouteClusterExporterConfiguration();
            }
            DataContext = this.configuration;
            this.cluster = cluster;
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dlg = new Forms.SaveFileDialog();
                // The cluster name is made filename-safe and suggested with the .xlsx extension;
                // cancelling the dialog exports nothing.
                dlg.FileName = ((IdNameObject)this.cluster).Name.ToValidFilename() + ".xlsx";
                dlg.Filter = "XLSX-Datei|*.xlsx";
                if (dlg.ShowDialog() == Forms.DialogResult.OK)
                {
                    ArcRouteClusterExcelExporter exporter = new ArcRouteClusterExcelExporter();
                    exporter.Write(this.cluster, dlg.FileName, this.configuration);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or the export is shown in an error window instead of
                // leaving the event handler.
                ExceptionXUI.Show("Fehler beim Exportieren", ex);
            }
        }
    }
}
