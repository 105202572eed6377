/*
 * Search dialog for choosing one arc route by name. Setting Items stores the routes and filters
 * the list by the search box, and every edit of the box filters it again. OK closes the dialog
 * only while a route is selected.
 */
using zalnetec.awm.Transport.ArcRoutes;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
	/// <summary>
	/// Interaktionslogik für SelectRouteXUI.xaml
	/// </summary>
	public partial class SelectRouteXUI : Window
	{
		IEnumerable<ArcRouteProxy> itemsSource;

		public SelectRouteXUI(string defaultSearchTerm)
		{
			InitializeComponent();

			// This may raise TextChanged before Items is set; UpdateList does nothing while the
			// source is null.
			txtSearch.Text = defaultSearchTerm;
		}

		public IEnumerable<ArcRouteProxy> Items
		{
			set
			{
				this.itemsSource = value;
				this.UpdateList();
			}
		}

		private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if(this.list.SelectedItem != null)
			{
				this.DialogResult = true;
				this.Close();
			}
		}

		public ArcRouteProxy SelectedItem
		{
			get
			{
				return this.list.SelectedItem as ArcRouteProxy;
			}
			set
			{
				this.list.SelectedItem = value;
			}
		}

		private void UpdateList()
		{
			if (this.itemsSource != null) {
				// Case-sensitive substring match on the route name; an empty search text matches
				// every route.
				list.ItemsSource = this.itemsSource.Where(i => i.Name.Contains(txtSearch.Text)).ToList();
			}
		}

		private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			try {
				this.UpdateList();
			}
			catch (Exception exception)
			{
				ExceptionXUI.Show("Fehler", exception);
			}
		}
	}
}
