/*
 * A WPF user control that edits one Tour object, bound through its DataContext, and shows the
 * colour of each tracking block type beside its field. The constructor paints the colour labels,
 * and Initialize must then be called to fill the combo boxes from the shared resource layers and
 * to subscribe to changes in the vehicle and dump location layers. Those change events refill the
 * affected combo boxes on the UI thread. IsReadOnly locks the editable fields, and the button
 * handler writes one average speed into the Tour's per-block speeds.
 */
using zalnetec.awm.Analysis.Trackings.Blocks;
using zalnetec.awm.Vehicles;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.DumpLocations;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace zalnetec.awm.Planning.Tours
{
	/// <summary>
	/// Interaktionslogik für TourXUI.xaml
	/// </summary>
	public partial class TourXUI : UserControl
	{
		public TourXUI()
		{
			InitializeComponent();

			// Each block type's colour is copied channel by channel (alpha, red, green, blue) into
			// a WPF colour, so each label matches its block type.
			this.colorLabelApproach.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.Approach.Color.A, TrackingBlockType.Approach.Color.R, TrackingBlockType.Approach.Color.G, TrackingBlockType.Approach.Color.B));
			this.colorLabelCollection.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.Collection.Color.A, TrackingBlockType.Collection.Color.R, TrackingBlockType.Collection.Color.G, TrackingBlockType.Collection.Color.B));
			this.colorLabelConnection.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.Connection.Color.A, TrackingBlockType.Connection.Color.R, TrackingBlockType.Connection.Color.G, TrackingBlockType.Connection.Color.B));
			this.colorLabelDumpDriving.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.DumpDriving.Color.A, TrackingBlockType.DumpDriving.Color.R, TrackingBlockType.DumpDriving.Color.G, TrackingBlockType.DumpDriving.Color.B));
			this.colorLabelDump.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.Dump.Color.A, TrackingBlockType.Dump.Color.R, TrackingBlockType.Dump.Color.G, TrackingBlockType.Dump.Color.B));
			this.colorLabelReturn.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(TrackingBlockType.Return.Color.A, TrackingBlockType.Return.Color.R, TrackingBlockType.Return.Color.G, TrackingBlockType.Return.Color.B));
		}

		private bool isReadOnly = false;

		/// <summary>
		/// Setzt oder liefert ob das Formular für das Tour-Objekt nur lesbare Daten enthält.
		/// </summary>
		public bool IsReadOnly
		{
			get { return this.isReadOnly; }
			set
			{
				// Text boxes stay focusable but cannot be edited, while combo boxes are disabled
				// outright. The loaders, type and successor combo boxes are not touched here.
				this.isReadOnly = value;

				this.txtName.IsReadOnly = this.isReadOnly;
				this.txtRegion.IsReadOnly = this.isReadOnly;
				this.txtRhythm.IsReadOnly = this.isReadOnly;
				this.txtFirstFractionLargeVatVolume.IsReadOnly = this.isReadOnly;
				this.txtFirstFractionSmallVatVolume.IsReadOnly = this.isReadOnly;
				this.txtSecondFractionLargeVatVolume.IsReadOnly = this.isReadOnly;
				this.txtSecondFractionSmallVatVolume.IsReadOnly = this.isReadOnly;
				this.cmbDayOfWeek.IsEnabled = !this.isReadOnly;
				this.cmbFirstFraction.IsEnabled = !this.isReadOnly;
				this.cmbSecondFraction.IsEnabled = !this.isReadOnly;
				this.cmbBegin.IsEnabled = !this.isReadOnly;
				this.cmbEnd.IsEnabled = !this.isReadOnly;
				this.cmbDump.IsEnabled = !this.isReadOnly;
			}
		}

		public void Initialize()
		{
			// Dispatcher.Invoke runs the block on the control's UI thread and blocks the caller
			// until it has finished. This lets Initialize be called from any thread.
			this.Dispatcher.Invoke(() =>
			{
				this.cmbDayOfWeek.ItemsSource = Zalnetec.Library.Data.DayOfWeekHelper.GetNames(false);
				this.cmbFirstFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Fraction>(null);
				this.cmbSecondFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<zalnetec.awm.Waste.Fraction>(null);
				this.cmbLoaders.ItemsSource = Enum.GetValues(typeof(zalnetec.awm.Simulations.Crews.Loaders));
				this.cmbBegin.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>(null);
				this.cmbEnd.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>(null);
				this.cmbDump.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<DumpLocation>(null);
				this.cmbType.ItemsSource = EnumExtensions.GetDescriptions(typeof(TourType));
				// Archived and deleted tours are left out of the successor list.
				this.cmbSuccessor.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Tour>(t=> !t.IsArchived && !t.IsDeleted);

				// After these subscriptions, any change to either layer rebuilds the matching
				// lists.
				Impl.Instance.Resources.GetILayer<VehicleLocation>().ItemsChanged += this.VehicleLocationLayer_ItemsChanged;
				Impl.Instance.Resources.GetILayer<DumpLocation>().ItemsChanged += this.DumpLocationLayer_ItemsChanged;
			});
		}

		private void VehicleLocationLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
		{
			// The layer event may be raised on another thread, so the refresh is sent to the UI
			// thread. Both begin and end lists are rebuilt because they share the vehicle location
			// layer.
			this.Dispatcher.Invoke(() =>
			{
				this.cmbBegin.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>(null);
				this.cmbEnd.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<VehicleLocation>(null);
			});
		}

		private void DumpLocationLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
		{
			this.Dispatcher.Invoke(() =>
			{
				this.cmbDump.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<DumpLocation>(null);
			});
		}

		public Tour Tour
		{
			get { return this.DataContext as Tour; }
			set
			{
				this.DataContext = value;
				// Assigning null disables the whole form, and HasTour then returns false.
				this.IsEnabled = this.DataContext is Tour;
			}
		}

		public bool HasTour
		{
			get { return this.Tour != null; }
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			(sender as TextBox).SelectAll();
		}

		private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			(sender as TextBox).SelectAll();
		}

		private void buttonSetAvgSpeedForAllBlocks_Click(object sender, RoutedEventArgs e)
		{
			// With no tour bound, the click does nothing.
			if (this.Tour != null)
			{
				double speed = 0;
				// Parsing uses the invariant culture, so "12.5" is read as 12.5. A comma is taken
				// as the decimal separator, so "12,5" is read as 12.5 as well.
				if (double.TryParse(this.txtAvgSpeedForAllBlocks.Text.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out speed))
				{
					if (MessageBox.Show("Möchten Sie " + speed.ToGermanString(2) + " km/h als Durchschnittsgeschwindigkeit für alle Blocktypen setzen?", "Durchschnittsgeschwindigkeit übernehmen?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						this.Tour.AvgSpeedApproach = speed;
						this.Tour.AvgSpeedCollection = speed;
						this.Tour.AvgSpeedConnection = speed;
						this.Tour.AvgSpeedDumpDriving = speed;
						this.Tour.AvgSpeedDump = speed;
						this.Tour.AvgSpeedReturn = speed;
						// The no-collection speed is set to 0 rather than to the entered value.
						// For example, "12,5" confirmed with Yes sets the six block speeds to 12.5
						// and this one to 0.
						this.Tour.AvgSpeedNoCollection = 0;
					}
				}
				else
				{
					// On a parse failure, only this message is shown and the tour is left
					// unchanged.
					MessageBox.Show("Der angegebene Wert für die Durchschnittsgeschwindigkeit für alle Blöcke ist keine gültige Dezimalzahl!", "Wert nicht gültig", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private void startDatePicker_Opened(object sender, RoutedEventArgs e)
		{
			try
			{
				// DateTime.MinValue marks an unset start date. In that case the calendar opens on
				// the current date instead of year 1. If no tour is bound, reading StartDate
				// throws, and the catch block reports the error.
				if (this.Tour.StartDate == DateTime.MinValue)
				{
					this.startDatePicker.DisplayDate = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				ExceptionXUI.Show("Fehler beim Öffnen des Datums-Dialogs", ex);
			}
		}
	}
}
