/*
 * Collects an ordered list of arc routes and vehicle locations from two source lists and merges
 * them into one new named arc route. Double-clicking a source entry appends it to listMerged,
 * which is filled through its Items collection rather than an ItemsSource. The move buttons
 * reorder listMerged, and double-clicking one of its entries removes it. On execute, the user is
 * asked for a name, the entries are copied in order into the controller, and the route it builds
 * is stored in the resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Visuals;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Transport.ArcRoutes
{
	/// <summary>
	/// Interaction logic for ArcRouteCreationXUI.xaml
	/// </summary>
	public partial class ArcRouteCreationXUI : Window
	{
		/// <summary>
		/// Created once per window and reused on every execute, so its Items are cleared before
		/// each run.
		/// </summary>
		private ArcRouteCreation controller;

		public ArcRouteCreationXUI(ResourceManager resources, RoadNetwork roadNetwork)
		{
			this.InitializeComponent();
			this.controller = new ArcRouteCreation(roadNetwork);
			this.resources = resources;
			this.listLocations.ItemsSource = resources.GetAll<VehicleLocation>();
			this.listRoutes.ItemsSource = resources.GetAll<ArcRoute>();
		}

		private ResourceManager resources;

		private void listRoutes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (this.listRoutes.SelectedItem != null)
				{
					// Nothing checks for duplicates, so the same route can be appended several
					// times.
					this.listMerged.Items.Add(this.listRoutes.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Hinzufügen der Route", ex);
			}
		}

		private void listLocations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (this.listLocations.SelectedItem != null)
				{
					this.listMerged.Items.Add(this.listLocations.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Hinzufügen des Standortes", ex);
			}
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// At least two entries are needed, because a single route or location leaves
				// nothing to merge.
				if (this.listMerged.Items.Count < 2)
				{
					MessageBox.Show("Wählen Sie mindestens zwei Routen oder Standorte aus die Sie zu einer neuen Route zusammenfügen möchten! Standorte und Routen wählen Sie durch Doppelklick aus den rechten Listen aus.", "Keine Elemente ausgewählt", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				SimpleTextInputXUI window = new SimpleTextInputXUI("Name der Route", false);
				// ShowDialog returns a nullable bool, so cancelling or closing the prompt yields
				// false or null and nothing is built.
				if (window.ShowDialog() != true)
				{
					return;
				}
				controller.Name = window.Value;
				// Clearing first keeps entries from an earlier run out of the new route; the loop
				// keeps listMerged's top-to-bottom order.
				controller.Items.Clear();
				foreach (var item in this.listMerged.Items)
				{
					controller.Items.Add(item);
				}
				this.controller.Execute();
				this.resources.Add(this.controller.Route);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Erstellen der neuen Route", ex);
			}
		}

		private void buttonMoveUp_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var selectedItem = this.listMerged.SelectedItem;
				var selectedIndex = this.listMerged.SelectedIndex;
				// An index of 0 (already at the top) or -1 (no selection) leaves the list
				// unchanged.
				if (selectedIndex > 0)
				{
					// Removing the item clears the selection, so it is reselected after the
					// insert; for example, an item at index 2 ends up at index 1.
					this.listMerged.Items.RemoveAt(selectedIndex);
					this.listMerged.Items.Insert(selectedIndex - 1, selectedItem);
					this.listMerged.SelectedItem = selectedItem;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void buttonMoveDown_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var selectedItem = this.listMerged.SelectedItem;
				var selectedIndex = this.listMerged.SelectedIndex;
				// For example, with 3 entries, index 1 moves to 2, while index 2 (the last) and -1
				// (no selection) are skipped.
				if (selectedIndex >= 0 && selectedIndex < this.listMerged.Items.Count - 1)
				{
					this.listMerged.Items.RemoveAt(selectedIndex);
					this.listMerged.Items.Insert(selectedIndex + 1, selectedItem);
					this.listMerged.SelectedItem = selectedItem;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void listMerged_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (this.listMerged.SelectedItem != null)
				{
					this.listMerged.Items.Remove(this.listMerged.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen des Eintrags", ex);
			}
		}
	}
}
