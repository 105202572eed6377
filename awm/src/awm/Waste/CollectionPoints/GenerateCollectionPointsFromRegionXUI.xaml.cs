/*
 * Lets the user pick or draw a map region, a country and a county, then runs a collection point
 * generator on a background thread and saves its results to a file. The region being shown is
 * tracked in currentRegion, and changing the region combo box moves the active flag from the old
 * region to the new one on the rendering layer. The window is disabled while generation runs, and
 * closing is refused until it is enabled again.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.ArcGis.MapTools.Geographic.Regions;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Maps;
using zalnetec.awm.Visuals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Zennetia.SyraLor;

namespace zalnetec.awm.Waste.CollectionPoints
{
	/// <summary>
	/// Interaktionslogik für GenerateCollectionPointsFromRegionXUI.xaml
	/// </summary>
	public partial class GenerateCollectionPointsFromRegionXUI : Window
	{
		/// <summary>
		/// Rebuilt on each refresh from the resources, with the self-drawn region, if any, placed
		/// first.
		/// </summary>
		private List<GeographicRegion> regions;
		/// <summary>
		/// The region marked active on the rendering layer; it is removed from the layer when the
		/// window closes.
		/// </summary>
		private GeographicRegion currentRegion = null;
		/// <summary>
		/// Kept so the drawn region stays in the list when the list is rebuilt.
		/// </summary>
		private GeographicRegion selfDrawnRegion = null;
		private readonly IMapHost mapHost = null;

		public GenerateCollectionPointsFromRegionXUI(IMapHost mapHost)
		{
			InitializeComponent();

			this.mapHost = mapHost;

			cmbCountry.ItemsSource = CountryNames.GetAllNames();
			UpdateRegionList();
		}

		private void UpdateRegionList()
		{
			regions = Impl.Instance.Resources.GetAll<GeographicRegion>();
			if (selfDrawnRegion != null)
				regions.Insert(0, selfDrawnRegion);

			cmbRegion.ItemsSource = regions;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			Impl.Instance.RenderingService.RemoveLayerItem(currentRegion);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing is blocked while the window is disabled, which is while generation runs.
			e.Cancel = !IsEnabled;
		}

		private void SetEnabled(bool enabled)
		{
			// Marshalled through the dispatcher so the worker thread's finally block can call it.
			Dispatcher.Invoke(new Action(() =>
			{
				this.IsEnabled = enabled;
			}));
		}

		private void buttonCreateRegion_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Setting SelectedItem to null below only raises SelectionChanged if something was
				// selected. So a previously drawn draft with no selection must be deactivated
				// here.
				if (cmbRegion.SelectedItem == null && currentRegion != null)
				{
					this.currentRegion.IsActive = false;
					Impl.Instance.RenderingService.UpdateLayerItem(this.currentRegion);
				}
				cmbRegion.SelectedItem = null;

				// Assigned after the selection is cleared, because the SelectionChanged handler
				// sets currentRegion to null.
				currentRegion = new GeographicRegion() { Name = "Selbst gezeichnete Region", IsActive = true };
				EditRegionToolArcGis tool = new EditRegionToolArcGis("Region erstellen", Impl.Instance.RenderingService, Configuration.PrisatraLibraryConfiguration.Instance.Search.ClickRadius, this.currentRegion) { IsDrawEnabled = true };
				tool.Finished += (senderTool, data) =>
				{
					try
					{
						selfDrawnRegion = data as GeographicRegion;
						UpdateRegionList();

						// Selecting the drawn region runs cmbRegion_SelectionChanged, which
						// deactivates the draft and activates this region.
						cmbRegion.SelectedItem = selfDrawnRegion;
					}
					catch (Exception ex)
					{
						ExceptionXUI.Show("Fehler beim Erstellen der Region", ex);
					}
				};

				mapHost.ActivateMapTool(tool, this);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Aktivieren des Werkzeugs 'Region zeichnen'", ex);
			}
		}

		private void buttonExecute_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (ValidateInput())
			{
				// All control values are read below on the UI thread, before the worker thread
				// starts.
				SetEnabled(false);

				CollectionPointGenerator generator = new CollectionPointGenerator();

				statusbar.VerboseImplementation = generator;
				generator.Region = cmbRegion.SelectedItem as GeographicRegion;
				generator.Country = CountryNames.ToCountry(cmbCountry.SelectedItem.ToString());
				generator.County = cmbCounty.SelectedItem as RegionData;
				// Cities are split on commas or semicolons with empty entries dropped, so
				// "Berlin;;Hamburg" gives ["Berlin", "Hamburg"].
				generator.Cities = txtCity.Text.Split(new[] { ',', ';' }, Zalnetec.Library.Extensions.StringSplitExtendedOptions.RemoveEmptyEntries).ToList();

				Thread thread = new Thread(delegate ()
				{
					try
					{
						generator.Execute();

						// The save dialog and message box must run on the UI thread.
						Dispatcher.Invoke(new Action(() =>
						{
							if (generator.CollectionPoints.Any())
							{
								Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog()
								{
									Filter = "CSV-Datei (*.csv)|*.csv|Excel-Datei (*.xlsx)|*.xlsx",
									Title = "Sammelstellenliste speichern",
									AddExtension = true,
									DefaultExt = "csv",
									FileName = txtCity.Text.ToStringIfNotEmpty("Sammelstellen.csv"),
								};
								if (sfd.ShowDialog() == true)
								{
									CollectionPointSerializer serializer = new CollectionPointSerializer(Impl.Instance.Resources);
									serializer.Write(generator.CollectionPoints, sfd.FileName);
								}
								// Re-enabled before closing, because Window_Closing cancels the
								// close while IsEnabled is false.
								IsEnabled = true;
								this.DoClose();
							}
							else
								MessageBox.Show("Es wurden keine Adressen gefunden!", "Problem", MessageBoxButton.OK, MessageBoxImage.Warning);

						}));
					}
					catch (Exception ex)
					{
						ExceptionXUI.Show("Fehler beim Generieren der Sammelstellen", ex);
					}
					finally
					{
						SetEnabled(true);
					}
				});
				thread.Start();
			}
		}

		/// <summary>
		/// Clears earlier errors and records every missing selection, not just the first one.
		/// Returns true only when none were added.
		/// </summary>
		private bool ValidateInput()
		{
			ErrorService.Clear(this);

			if (cmbRegion.SelectedItem == null)
				ErrorService.Add(this, cmbRegion, "Sie müssen eine Region auswählen.");

			if (cmbCountry.SelectedItem == null)
				ErrorService.Add(this, cmbCountry, "Sie müssen ein Land auswählen.");

			if (cmbCounty.SelectedItem == null)
				ErrorService.Add(this, cmbCounty, "Sie müssen ein Bundesland auswählen.");

			return !ErrorService.HasErrors(this);
		}

		private void cmbCountry_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				// The county list is refilled from the geocoder's regions for the chosen country,
				// and cleared when no country is selected.
				if (cmbCountry.SelectedItem != null)
				{
					DrillDownGeoCoder coder = new DrillDownGeoCoder(CountryNames.ToCountry(cmbCountry.SelectedItem.ToString()));
					var results = coder.GetRegions().Results;
					cmbCounty.ItemsSource = results;
				}
				else
					cmbCounty.ItemsSource = null;

			}
			catch (Exception ex)
			{
				MessageBox.Show($"Fehler beim Erstellen des GeoCoders für die ausgewählte Datenquelle.\r\n{ex}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void cmbRegion_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Only one region is active at a time. The old one is switched off and redrawn before
			// the new one is switched on.
			if (currentRegion != null)
			{
				this.currentRegion.IsActive = false;
				Impl.Instance.RenderingService.UpdateLayerItem(this.currentRegion);
			}
			currentRegion = cmbRegion.SelectedItem as GeographicRegion;
			if (currentRegion != null)
			{
				this.currentRegion.IsActive = true;
				Impl.Instance.RenderingService.UpdateLayerItem(this.currentRegion);
			}
		}
	}
}
