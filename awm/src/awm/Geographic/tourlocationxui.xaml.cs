/*
 * Window for editing one tour location, bound through DataContext, with geocoding of its address
 * and saving to the shared resource store.
 */
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Syralor;
using zalnetec.awm.Gis;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Geographic
{
	/// <summary>
	/// TourLocationXUI.xaml 的交互逻辑
	/// </summary>
	public partial class TourLocationXUI : Window
	{
		public TourLocationXUI()
		{
			InitializeComponent();
			cmbCountry.ItemsSource = Addresses.CountryNames.GetAllNames();
		}

		TourLocation location = null;

		public TourLocation Location
		{
			get { return location; }
			set
			{
				// A null location disables the whole window, so no control can act on a missing
				// location.
				location = value;
				this.IsEnabled = location != null;
				this.DataContext = location;
			}
		}

		private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			(sender as System.Windows.Controls.TextBox).SelectAll();
		}

		private void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(location != null)
				{
					Zennetia.SyraLor.LatLon latlon = new ZalnetecGeoCodingService(100).GeoCode(location.Address);
					// The position is replaced only by a result that passes IsReallyValid;
					// otherwise the old position stays.
					if(latlon.IsReallyValid())
						location.Position = latlon;
				}
			}
			catch(Exception ex)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Geokodieren der Adresse", ex);
			}
		}

		private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if(location != null)
				{
					// If Save throws, the catch runs instead of Close, so the window stays open
					// with the edits.
					Impl.Instance.Resources.Save(location);
					this.Close();
				}
			}
			catch(Exception ex)
			{
				Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Speichern des Tourstandortes", ex);
			}
		}
	}
}
