/*
 * A ComboBox whose Refresh re-reads the items and restores the selected index. Resetting 2 to -1
 * and back to 2 raises two SelectionChanged events, both marked handled, so later handlers and
 * ancestors that skip handled events never see them.
 */
using System.Windows.Controls;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Erweitert eine WPF Combobox
    /// </summary>
	public class XComboBox : ComboBox
	{
		private bool refreshMode;

		public XComboBox()
		{
			this.SelectionChanged += Combobox_SelectionChanged;
		}

		private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.refreshMode)
			{
				e.Handled = true;
			}
		}

		public void Refresh()
		{
			int selectedIndex = this.SelectedIndex;

			this.refreshMode = true;
			this.Items.Refresh();
			this.SelectedIndex = -1;
			this.SelectedIndex = selectedIndex;
			this.refreshMode = false;
		}
	}
}
