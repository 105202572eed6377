/*
 * Window that exports cluster details to an XLSX file using the embedded option panel's
 * configuration. It can also select or clear all options, or save a copy of the current options
 * into the application settings.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Diagnostics;
using Zalnetec.Library.Visuals;
using System.Windows.Forms;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport
{
	public partial class ClusterDetailsExportXUI : System.Windows.Window
	{
		IEnumerable<Cluster> clusters;

		public ClusterDetailsExportXUI(IEnumerable<Cluster> clusters, ClusterDetailsExportConfiguration configuration)
		{
			this.InitializeComponent();

			configurationXUI.Configuration = configuration;
			this.DataContext = configuration;

			this.clusters = clusters;
		}

		private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.FileName = "Planungsdetails.xlsx";
				dialog.Filter = "XLSX-Datei|*.xlsx";
				// Cancelling the save dialog exports nothing.
				if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					var exporter = new ClusterDetailsExporter();
					exporter.Write(dialog.FileName, clusters, configurationXUI.Configuration);
					// Opens the written file with whatever program the system associates with
					// .xlsx.
					Process.Start(dialog.FileName);
				}
			}
			catch (Exception exception)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Exportieren", exception);
			}
		}

		private void buttonSelectAllOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				configurationXUI.Configuration.SelectAll();
				// Setting the DataContext to null and back makes the panel's bindings read the
				// values that SelectAll changed on the object.
				var buffer = configurationXUI.Configuration;
				configurationXUI.Configuration = null;
				configurationXUI.Configuration = buffer;
			}
			catch(Exception exception)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exception);
			}
		}

		private void buttonSelectNoOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				configurationXUI.Configuration.SelectNone();
				var buffer = configurationXUI.Configuration;
				configurationXUI.Configuration = null;
				configurationXUI.Configuration = buffer;
			}
			catch (Exception exception)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler", exception);
			}
		}

		private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// A clone is stored, so later edits in this window do not alter the saved settings
				// until Save is pressed again.
				zalnetec.awm.Configuration.PrisatraLibraryConfiguration.Instance.Clustering.ClusterDetailsExportConfiguration = configurationXUI.Configuration.Clone();
				zalnetec.awm.Impl.Instance.SaveRemoteSettings();
			}
			catch (Exception exception)
			{
				ExceptionXUI.Show("Fehler beim Speichern der Einstellungen", exception);
			}
		}
	}
}
