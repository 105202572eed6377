/*
 * Builds a new point route by chaining existing ones. The user moves routes from listPointRoutes
 * into listMerged with add and remove and orders them with up and down. The execute handler asks
 * for a name, appends the routes in listMerged order to a new route, and sets each point's Route
 * to it. It then registers the route with the resource manager. Each handler shows its errors
 * through ExceptionXUI.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaction logic for PointRouteMergeXUI.xaml
    /// </summary>
	public partial class PointRouteMergeXUI
	{
		private ResourceManager resources;

		public PointRouteMergeXUI(ResourceManager resources)
		{
			InitializeComponent();
			this.resources = resources;
			this.listPointRoutes.ItemsSource = resources.GetAll<PointRoute>();
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (listMerged.Items.Count == 0)
				{
					// Thrown so that the catch below shows it as an error message.
					throw new UserErrorException("Sie müssen mindestens eine Route zum Nachfahren in die Zusammenstellung übernehmen!");
				}
				var nameXUI = new zalnetec.awm.Visuals.SimpleTextInputXUI(
					"Name der neuen Route zum Nachfahren", false);
				if (nameXUI.ShowDialog().GetValueOrDefault())
				{
					// Routes are appended in listMerged order, top entry first.
					var sortedRoutes = new List<PointRoute>();
					foreach (PointRoute route in listMerged.Items)
					{
						sortedRoutes.Add(route);
					}
					var newRoute = new PointRoute
					{
						Name = nameXUI.Value
					};
					newRoute.Add(sortedRoutes.First());
					sortedRoutes.RemoveAt(0);
					foreach (var route in sortedRoutes)
					{
						newRoute.Add(route);
					}
					// Sets the Route of each point in the merged route to the merged route.
					foreach (PointRoutePoint p in newRoute)
					{
						p.Route = newRoute;
					}
					resources.Add(newRoute);
					Close();
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verbinden der Route zum Nachfahren", ex);
			}
		}

		private void buttonMoveUp_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var item = listMerged.SelectedItem;
				var index = listMerged.SelectedIndex;
				// Index 0 and -1 (nothing selected) are left alone; for index 2 the item is
				// removed and put back at 1, and stays selected.
				if (index > 0)
				{
					listMerged.Items.RemoveAt(index);
					listMerged.Items.Insert(index - 1, item);					
					listMerged.SelectedItem = item;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void buttonMoveDown_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var item = listMerged.SelectedItem;
				var index = listMerged.SelectedIndex;
				// Does nothing when nothing is selected or the last entry is selected.
				if (index >= 0 && index <listMerged.Items.Count - 1)
				{
					listMerged.Items.RemoveAt(index);
					listMerged.Items.Insert(index + 1, item);
					listMerged.SelectedItem = item;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Verschieben des Elements", ex);
			}
		}

		private void buttonAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(listPointRoutes.SelectedItem != null)
				{
					// The same route may be added more than once; each entry is appended again on
					// merge.
					listMerged.Items.Add(listPointRoutes.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Hinzufügen der Route zum Nachfahren", ex);
			}
		}

		private void buttonRemove_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (listMerged.SelectedItem != null)
				{
					listMerged.Items.Remove(listMerged.SelectedItem);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Löschen des Eintrags", ex);
			}
		}
	}
}
