/*
 * Option panel for the cluster details export, bound to a configuration object through its
 * DataContext. Its buttons tick or clear every checkbox in one grid column at a time: column 1 for
 * collection-point options and column 2 for arc options.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Export.ClusterDetailsExport
{
    public partial class ClusterDetailsExportConfigurationXUI : System.Windows.Controls.UserControl
	{
		public ClusterDetailsExportConfiguration Configuration
		{
			get { return this.DataContext as ClusterDetailsExportConfiguration; }
			set { this.DataContext = value; }
		}

		public ClusterDetailsExportConfigurationXUI()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Only direct visual children of the layout grid are inspected, so a checkbox nested
		/// inside another panel is not changed. Setting IsChecked here updates the configuration
		/// only through the checkbox's own binding.
		/// </summary>
		private void SetSelected(int column, bool value)
		{
			for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(layout); i++)
			{
				System.Windows.DependencyObject element = System.Windows.Media.VisualTreeHelper.GetChild(layout, i);
				if (element is System.Windows.Controls.CheckBox && System.Windows.Controls.Grid.GetColumn(element as System.Windows.Controls.CheckBox) == column)
				{
					(element as System.Windows.Controls.CheckBox).IsChecked = value;
				}
			}
		}

		private void buttonSelectAllCollectionPointOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.SetSelected(1, true);
		}

		private void buttonSelectNoCollectionPointOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.SetSelected(1, false);
		}

		private void buttonSelectAllArcOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.SetSelected(2, true);
		}

		private void buttonSelectNoArcOptions_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.SetSelected(2, false);
		}
	}
}
