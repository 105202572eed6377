/*
 * Dialog that removes chipped collection points from a cluster. The user picks fractions and one
 * or more chip-number rules, and pressing execute removes every point whose vats of those
 * fractions all meet each chosen rule. Points that fail any rule stay in the cluster.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using System.Windows.Input;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
	/// <summary>
	/// Interaction logic for RemoveChippedCollectionPointsOptionsXUI.xaml
	/// </summary>
	public partial class RemoveChippedCollectionPointsOptionsXUI : Window
	{
		Cluster cluster;

		public bool RequireChipNumber
		{
			get { return cbRequireChipNumber.IsChecked.GetValueOrDefault(); }
		}

		public bool RequireAlternativeChipNumber
		{
			get { return cbRequireAlternativeChipNumber.IsChecked.GetValueOrDefault(); }
		}

		/// <summary>
		/// Looser rule: a vat passes when either of its two chip numbers is filled in.
		/// </summary>
		public bool RequireChipNumberOrAlternativeChipNumber
		{
			get { return cbRequireChipNumberOrAlternativeChipNumber.IsChecked.GetValueOrDefault(); }
		}

		public RemoveChippedCollectionPointsOptionsXUI(IEnumerable<zalnetec.awm.Waste.Fraction> fractions, Cluster cluster)
		{
			this.InitializeComponent();

			this.cmbFractions.ItemsSource = fractions;
			this.cluster = cluster;
		}

		private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				List<zalnetec.awm.Waste.Fraction> selectedFractions = this.cmbFractions.GetCheckedItems<zalnetec.awm.Waste.Fraction>();
				// Both guards return without closing the dialog, so the user can correct the
				// selection.
				if (!selectedFractions.Any())
				{
					MessageBox.Show("Bitte wählen Sie mindestens eine Fraktion aus.", "Keine Fraktion ausgewählt", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				if (!this.RequireChipNumber && !this.RequireAlternativeChipNumber && !this.RequireChipNumberOrAlternativeChipNumber)
				{
					MessageBox.Show("Bitte wählen Sie aus, wie bechippte Sammelstellen gefiltert werden sollen.", "Keinen Chipnummernfilter ausgewählt", MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				List<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> removablePoints = new List<zalnetec.awm.Waste.CollectionPoints.CollectionPoint>();
				// Iterates a copy, so the cluster is changed only once, by the single Remove call
				// after the loop.
				foreach (zalnetec.awm.Waste.CollectionPoints.CollectionPoint point in this.cluster.CollectionPoints.ToList())
				{
					if (this.RequireChipNumber)
					{
						// Each continue keeps the point in the cluster. A point is collected for
						// removal only when none of the enabled rules finds a selected-fraction
						// vat with a blank (null or whitespace) chip field. A point with no vats
						// of the selected fractions passes every rule, so it is removed too.
						if (point.Vats.Where(x => selectedFractions.Contains(x.Fraction)).Any(x => string.IsNullOrWhiteSpace(x.Chipnumber)))
						{
							continue;
						}
					}
					
					if (this.RequireAlternativeChipNumber)
					{
						if (point.Vats.Where(x => selectedFractions.Contains(x.Fraction)).Any(x => string.IsNullOrWhiteSpace(x.ChipnumberAlternative)))
						{
							continue;
						}
					}

					if(this.RequireChipNumberOrAlternativeChipNumber)
					{
						if (point.Vats.Where(x => selectedFractions.Contains(x.Fraction)).Any(x => string.IsNullOrWhiteSpace(x.Chipnumber) && string.IsNullOrWhiteSpace(x.ChipnumberAlternative)))
						{
							continue;
						}
					}

					removablePoints.Add(point);
				}

				this.cluster.Remove(removablePoints);

				// Setting DialogResult tells a ShowDialog caller that points were removed; an
				// exception instead leaves the dialog open and shows the error.
				this.DialogResult = true;
				this.Close();
			}
			catch (Exception exception)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Entfernen der bechippten Sammelstellen", exception);
			}
		}

		private void buttonDeselect_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.cmbFractions.SetAllItems(false);
		}
	}
}
