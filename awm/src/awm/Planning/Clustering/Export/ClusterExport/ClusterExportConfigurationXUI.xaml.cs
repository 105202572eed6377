/*
 * A settings panel for cluster export that exposes its ClusterExportConfiguration through
 * DataContext. Pairs of mouse-up handlers tick or clear every checkbox in one grid column of the
 * panel named layout, with one column per option group.
 */
using System.Windows.Controls;
namespace zalnetec.awm.Planning.Clustering.Export.ClusterExport
{
	public partial class ClusterExportConfigurationXUI : UserControl
	{
		public ClusterExportConfigurationXUI()
		{
			InitializeComponent();
		}


		/// <summary>
		/// The configuration is stored only as DataContext, so the getter returns null when
		/// DataContext is empty or holds another type.
		/// </summary>
		public ClusterExportConfiguration Configuration
		{
			get
			{
				return DataContext as ClusterExportConfiguration;
			}
			set
			{
				DataContext = value;
			}
		}

		/// <summary>
		/// Only the direct visual children of layout are scanned, so checkboxes nested in an inner
		/// panel are not reached. A checkbox without Grid.Column counts as column 0.
		/// </summary>
		private void SetSelected(int column, bool value)
		{
			for (int index = 0; index < System.Windows.Media.VisualTreeHelper.GetChildrenCount(layout); index++)
			{
				System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(layout, index);
				if (child is CheckBox && Grid.GetColumn(child as CheckBox) == column)
				{
					(child as CheckBox).IsChecked = value;
				}
			}
		}
		/// <summary>
		/// Columns 1 to 4 match the tour, vehicle, bin and Cp checkbox columns in the XAML grid.
		/// Moving a checkbox to another column changes which buttons affect it.
		/// </summary>
		private void buttonSelectAllTourOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(1, true);
		}
		private void buttonSelectNoTourOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(1, false);
		}
		private void buttonSelectAllVehicleOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(2, true);
		}
		private void buttonSelectNoVehicleOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(2, false);
		}
		private void buttonSelectAllBinOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(3, true);
		}
		private void buttonSelectNoBinOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(3, false);
		}
		private void buttonSelectAllCpOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(4, true);
		}
		private void buttonSelectNoCpOptions_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			SetSelected(4, false);
		}

	}
}
