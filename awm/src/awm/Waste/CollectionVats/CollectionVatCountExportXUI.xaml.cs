/*
 * Exports a given set of bins as a bin count list to an Excel or CSV file, optionally grouped by a
 * property picked in a combo box. The export handler asks for a file name, disables the window,
 * hooks the serializer's Aborted and Finished events to re-enable it, links the status bar to the
 * serializer and calls Write.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Waste.CollectionVats.Serialization;

namespace zalnetec.awm.Waste.CollectionVats
{
	/// <summary>
	/// Interaktionslogik für CollectionVatCountExportXUI.xaml
	/// </summary>
	public partial class CollectionVatCountExportXUI : Window
	{
		private IReadOnlyCollection<CollectionVat> vats;

		public CollectionVatCountExportXUI(IReadOnlyCollection<CollectionVat> vats, bool allowGrouping = true)
		{
			InitializeComponent();

			this.vats = vats;
			// The combo box holds the enum's description strings, not its values; the export
			// handler maps the chosen text back to a GroupProperty, so the two must match.
			cmbGroupProperty.ItemsSource = Zalnetec.Library.Extensions.EnumExtensions.GetDescriptions(typeof(zalnetec.awm.Waste.CollectionVats.Serialization.CollectionVatCountSerializer.GroupProperty));
			cmbGroupProperty.SelectedItem = zalnetec.awm.Waste.CollectionVats.Serialization.CollectionVatCountSerializer.GroupProperty.None.GetDescription();

			// With grouping disallowed the combo box stays on the None description set above.
			cmbGroupProperty.IsEnabled = allowGrouping;
		}

		private void buttonExport_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
				saveFileDialog.Filter = "Excel-Datei (*.xlsx)|*.xlsx|CSV-Datei (*.csv)|*.csv";
				saveFileDialog.FileName = "Behälterbestand";

				if (saveFileDialog.ShowDialog().GetValueOrDefault())
				{
					// The window stays disabled until the serializer raises Finished or Aborted,
					// which keeps a second export from starting meanwhile.
					this.IsEnabled = false;

					var serializer = new CollectionVatCountSerializer();
					serializer.Aborted += this.serializer_Aborted;
					serializer.Finished += this.serializer_Finished;

					// Hands the serializer to the status bar so it can show the serializer's
					// messages during the export.
					statusbar.VerboseImplementation = serializer;

					var group = (zalnetec.awm.Waste.CollectionVats.Serialization.CollectionVatCountSerializer.GroupProperty)(object)Zalnetec.Library.Extensions.EnumExtensions.
						GetEnumValueForDescription(typeof(zalnetec.awm.Waste.CollectionVats.Serialization.CollectionVatCountSerializer.GroupProperty), cmbGroupProperty.SelectedItem.ToString());

					serializer.Write(this.vats, group, saveFileDialog.FileName);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Exportieren der Behälterbestandsliste", ex);
			}
		}

		private void serializer_Finished(object sender, string data)
		{
			// The re-enable runs through the window's dispatcher, which keeps it on the UI thread
			// whichever thread raises the serializer's event.
			Dispatcher.Invoke(() =>
			{
				this.IsEnabled = true;
			});
		}

		private void serializer_Aborted(object sender, Exception data)
		{
			Dispatcher.Invoke(() =>
			{
				this.IsEnabled = true;
			});

		}
	}
}
