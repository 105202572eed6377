/*
 * Edits one BinServiceInfo through data binding: SetSelectedObject sets the DataContext, enables
 * or disables the inputs by the editable flag and decides which of the divergent-start and season
 * buttons to show from the object's current values. Handlers that change the divergent start or
 * the season call SetSelectedObject again, so the buttons always match the object afterwards.
 * Seasons are edited in a modal SeasonXUI dialog. The tariff combo box follows the tariff layer:
 * added or removed tariffs replace its items, changed tariffs only re-render them, both through
 * the control's dispatcher.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;
using System;
using System.Windows.Controls;
using Zalnetec.Library.Extensions;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
	/// <summary>
	/// Interaktionslogik für BinServiceInfoXUI.xaml
	/// </summary>
	public partial class BinServiceInfoXUI : UserControl
	{
		/// <summary>
		/// Both fields hold the last arguments given to SetSelectedObject, so the event handlers
		/// can re-run it with the same object and edit mode.
		/// </summary>
		private BinServiceInfo selectedObject;
		private bool editable;

		public BinServiceInfoXUI()
		{
			InitializeComponent();

			cmbSelectedServiceInfoType.ItemsSource = Zalnetec.Library.Extensions.EnumExtensions.GetDescriptions(typeof(BinServiceType));
			cmbSelectedServiceInfoWeekday.ItemsSource = DayOfWeekHelper.GetNames(true);

			// Loaded once here; CollectionTariff_ItemsChanged replaces this list whenever the
			// tariff layer's items change.
			cmbTariff.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Management.CollectionTariff>();

			Impl.Instance.Resources.GetILayer<Management.CollectionTariff>().ItemsChanged += CollectionTariff_ItemsChanged;
			Impl.Instance.Resources.GetILayer<Management.CollectionTariff>().ItemPropertyChanged += CollectionTariff_ItemPropertyChanged;
		}

		/// <summary>
		/// A null item is accepted: the inputs still follow editable, but all three buttons stay
		/// collapsed because the checks below need a selected object.
		/// </summary>
		public void SetSelectedObject(BinServiceInfo item, bool editable)
		{
			this.selectedObject = item;
			this.editable = editable;

			this.DataContext = item;

			txtSelectedServiceInfoExternalId.IsEnabled = editable;
			cmbSelectedServiceInfoType.IsEnabled = editable;
			txtSelectedServiceInfoCollectionsPerYear.IsEnabled = editable;
			txtSelectedServiceInfoName.IsEnabled = editable;
			txtSelectedServiceInfoSequence.IsEnabled = editable;
			cmbSelectedServiceInfoWeekday.IsEnabled = editable;
			cmbTariff.IsEnabled = editable;
			txtDescription.IsEnabled = editable;

			// The date pickers get IsHitTestVisible instead of IsEnabled, so they ignore mouse
			// input in read-only mode without being greyed out.
			dpValidFrom.IsHitTestVisible = editable;
			dpValidUntil.IsHitTestVisible = editable;
			dpDivergentStart.IsHitTestVisible = editable;

			// alle buttons unsichtbar schalten
			this.buttonRemoveDivergentStart.Visibility = System.Windows.Visibility.Collapsed;
			this.buttonNewSeason.Visibility = System.Windows.Visibility.Collapsed;
			this.buttonRemoveSeason.Visibility = System.Windows.Visibility.Collapsed;

			this.txtSelectedBinServiceSeason.IsHitTestVisible = editable;

			// Buttons appear only in edit mode with an object set; all three were collapsed above,
			// so a call with editable false hides every one of them.
			if (editable && this.selectedObject != null)
			{
				if (this.selectedObject.DivergentStart.HasValue)
				{
					this.buttonRemoveDivergentStart.Visibility = System.Windows.Visibility.Visible;
				}

				// "New season" shows only when both ends are null; if just one end is set, e.g.
				// SeasonStart without SeasonEnd, the remove button shows instead.
				if (selectedObject.SeasonStart == null && selectedObject.SeasonEnd == null)
				{
					this.buttonNewSeason.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					this.buttonRemoveSeason.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		private void txtSelectedBinServiceSeason_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				this.ShowSeasonDialog();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void buttonRemoveDivergentStart_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (this.selectedObject != null)
				{
					var result = System.Windows.MessageBox.Show("Sind Sie sicher, dass Sie das abweichende Startdatum löschen wollen?", "Abweichendes Startdatum löschen?", System.Windows.MessageBoxButton.YesNo);

					if (result == System.Windows.MessageBoxResult.Yes)
					{
						// Setting the property through the binding target raises the
						// DivergentStart change, which updates the date picker and, through its
						// SelectedDateChanged handler, hides this button again.
						this.selectedObject.DivergentStart = null;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void dpDivergentStart_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			try
			{
				// Picking or clearing a date re-runs the visibility logic, so the remove button
				// appears as soon as a divergent start exists.
				SetSelectedObject(this.selectedObject, editable);
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void ShowSeasonDialog()
		{
			if (this.selectedObject != null)
			{
				// The dialog gets the object itself and ShowDialog blocks until it closes; only
				// then are the buttons re-evaluated, because the season may have been added or
				// changed.
				var st = new SeasonXUI() { BinServiceInfo = this.selectedObject };
				st.ShowDialog();

				SetSelectedObject(this.selectedObject, editable);
			}
		}

		private void buttonRemoveSeason_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var result = System.Windows.MessageBox.Show("Sind Sie sicher, dass Sie die Saison löschen wollen?", "Saison löschen?", System.Windows.MessageBoxButton.YesNo);

				if (result == System.Windows.MessageBoxResult.Yes)
				{
					// Both ends are cleared together; each setter raises a SeasonText change, so
					// the displayed season text falls back to its "no season" wording.
					this.selectedObject.SeasonStart = null;
					this.selectedObject.SeasonEnd = null;

					SetSelectedObject(this.selectedObject, editable);
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void buttonNewSeason_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				this.ShowSeasonDialog();
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler", ex);
			}
		}

		private void CollectionTariff_ItemsChanged(ILayer sender)
		{
			Dispatcher.Invoke(() =>
			{
				// A fresh list is fetched rather than edited, so added and removed tariffs both
				// show; Invoke runs this on the control's dispatcher and waits for it.
				cmbTariff.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Management.CollectionTariff>();
			});
		}

		private void CollectionTariff_ItemPropertyChanged(LayerObject o, string propertyName)
		{
			Dispatcher.Invoke(() =>
			{
				// Only the item display is refreshed here, so a renamed tariff shows its new text
				// while the source list and selection stay as they are.
				cmbTariff.Items.Refresh();
			});
		}
	}
}
