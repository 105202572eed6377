/*
 * Dialog that lists the given regions and hands the user's pick back through SelectedRegion once
 * it closes with DialogResult true.
 */
using zalnetec.awm.Geographic.Regions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Geographic
{
	public partial class SelectRegionXUI : Window
	{
		public SelectRegionXUI(IEnumerable<GeographicRegion> regions)
		{
			InitializeComponent();
			list.ItemsSource = regions;
		}

		public GeographicRegion SelectedRegion
		{
			get { return list.SelectedItem as GeographicRegion; }
		}

		private void buttonSelect_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Clicking with nothing selected leaves the dialog open.
			if(list.SelectedItem != null)
			{
				DialogResult = true;
				Close();
			}
		}
	}
}
