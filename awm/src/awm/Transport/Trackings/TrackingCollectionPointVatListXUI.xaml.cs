/*
 * Lets the user distribute collection points onto one tracking from a CSV container list, through
 * a TrackingCollectionPointVatEquipment controller that is created once and reused for every run.
 * Clicking execute collects all input errors first. If there are none, it copies the inputs into
 * the controller, validates, disables the inputs and starts the run with ExecuteAsThread. The
 * Finished and Aborted handlers go back through the Dispatcher, re-enable the inputs and list any
 * problem notes. Selecting a note highlights it on the map and jumps there, and closing the window
 * removes that highlight.
 */
using zalnetec.awm.Analysis;
using zalnetec.awm.Configuration;
using zalnetec.awm.Maps;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Transport.Trackings
{
	/// <summary>
	/// Interaction logic for TrackingCollectionPointVatListXUI.xaml
	/// </summary>
	public partial class TrackingCollectionPointVatListXUI : Window
	{
		readonly ResourceManager resources;
		readonly IMapHost mapHost;
		/// <summary>
		/// Reused across runs: every execute overwrites its properties, and its event subscriptions
		/// from the constructor stay for the window's lifetime.
		/// </summary>
		readonly TrackingCollectionPointVatEquipment controller;

		/// <summary>   
		/// Erstellt das neue Fenster
		/// </summary>
		public TrackingCollectionPointVatListXUI(ResourceManager resources, Tracking tracking, IMapHost mapHost)
		{
			InitializeComponent();

			this.resources = resources;
			this.mapHost = mapHost;

			this.txtTrackingName.Content = tracking.Name;
			this.cbIgnoreFirstLine.IsChecked = true;
			// Pre-filled from configuration; the user may overwrite it before each run.
			this.txtMaxDistanceToWaypoints.Text = PrisatraLibraryConfiguration.Instance.Search.MaxDistanceReferenceToCollectionPoint.ToString();

			controller = new TrackingCollectionPointVatEquipment(Impl.Instance.Resources) { Tracking = tracking };
			// The run is started with ExecuteAsThread, so both handlers route their UI work
			// through the Dispatcher instead of touching controls directly.
			controller.Finished += new Zalnetec.Library.Controllers.DataEventHandler<string>(controller_Finished);
			controller.Aborted += new Zalnetec.Library.Controllers.DataEventHandler<Exception>(controller_Aborted);

			// The status bar takes its progress output from the controller.
			this.statusBar.VerboseImplementation = controller;
		}

		void controller_Aborted(object sender, Exception data)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				// Inputs are re-enabled before the error dialog so the user can correct them and
				// retry.
				SetEnabled(true);
				ExceptionXUI.Show("Beim verteilen der Sammelstellen ist ein Fehler aufgetreten:", data);
			}));
		}

		void controller_Finished(object sender, string data)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (controller.Result.Problems.Count > 0)
				{
					// Clearing ItemsSource first forces a rebind even if Problems is the same
					// collection instance as the last run.
					this.listResults.ItemsSource = null;
					this.listResults.ItemsSource = controller.Result.Problems;
					this.tabs.SelectedIndex = 1;
				}

				// The message box blocks here, so the inputs stay disabled until the user
				// acknowledges it.
				MessageBox.Show(data, "Sammelstellen verteilt", MessageBoxButton.OK, MessageBoxImage.Information);

				SetEnabled(true);
			}));
		}

		private void SetEnabled(bool enabled)
		{
			// Uses Dispatcher.Invoke itself, so it works from any thread; when called on the UI
			// thread it runs directly.
			this.Dispatcher.Invoke(new Action(() =>
			{
				buttonExecute.IsEnabled = enabled;
				txtMaxDistanceToWaypoints.IsEnabled = enabled;
				txtFile.IsEnabled = enabled;
				cbDeleteExistingCollectionPoints.IsEnabled = enabled;
				cbIgnoreFirstLine.IsEnabled = enabled;
			}));
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				ErrorService.Clear(this);
				listResults.ItemsSource = null;
				// ItemsSource must be null before Items.Clear, because WPF throws when Items is
				// modified while ItemsSource is in use.
				listResults.Items.Clear();

				int distancValue;
				// Errors are collected instead of thrown, so both fields can be flagged at once.
				// For example, "abc" fails TryParse, the field is marked, and the controller keeps
				// its previous distance.
				if (String.IsNullOrEmpty(txtMaxDistanceToWaypoints.Text) || !int.TryParse(txtMaxDistanceToWaypoints.Text, out distancValue))
				{
					ErrorService.Add(this, txtMaxDistanceToWaypoints, "Sie müssen einen ganzzahliten positiven Wert eingeben");
				}
				else
				{
					controller.MaxDistanceToTracking = distancValue;
				}

				if (!String.IsNullOrEmpty(txtFile.Text))
				{
					controller.File = txtFile.Text;
				}
				else
				{
					ErrorService.Add(this, txtFile, "Sie müssen eine Behälterliste angeben");
				}

				controller.CollectionPoints = resources.GetAll<CollectionPoint>();
				controller.IgnoreFirstLine = cbIgnoreFirstLine.IsChecked.GetValueOrDefault();
				controller.DeleteExistingCollectionPoints = cbDeleteExistingCollectionPoints.IsChecked.GetValueOrDefault();

				// Validate runs before SetEnabled(false), so if it throws, the catch reports it
				// and the inputs stay enabled.
				if (!ErrorService.HasErrors(this))
				{
					controller.Validate();
					SetEnabled(false);
					controller.ExecuteAsThread();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausführen der Sammelstellenausstattung", ex);
			}
		}

		private void UpdateRendering()
		{
			var problem = listResults.SelectedItem as Geographic.Notes.Note;
			Impl.Instance.RenderingService.SetHighlightedPoints<Geographic.Notes.Note>(this, new Geographic.Notes.Note[] { problem }, System.Drawing.Color.Red, null, null);

			// With nothing selected the cast yields null and no jump happens.
			if (problem != null)
			{
				mapHost.JumpToPlace(problem.Position);
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Highlights are keyed by this window, so only the ones set here are removed.
			Impl.Instance.RenderingService.ClearHighlightedPoints(this);
		}

		private void listResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateRendering();
		}

		private void txtFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var dialog = new Microsoft.Win32.OpenFileDialog();

				dialog.Filter = "CSV-Datei|*.csv";
				dialog.Multiselect = false;

				// The path is taken only when the dialog is confirmed; cancelling leaves the text
				// unchanged.
				if (dialog.ShowDialog().GetValueOrDefault())
				{
					txtFile.Text = dialog.FileName;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Ausführen der Sammelstellenausstattung", ex);
			}
		}
	}
}
