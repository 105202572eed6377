/*
 * Edits a single depot in a window whose bindings use that depot as DataContext. The constructor
 * fills the country choices, and setting VatDepot swaps the DataContext. Refresh geocodes the
 * depot's address into its position, and save persists the depot through the shared resources.
 */
using Zennetia.SyraLor;
using System;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Gis;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Syralor;

namespace zalnetec.awm.Waste.CollectionVatDepots
{
  /// <summary>
  /// Interaktionslogik für CollectionVatDepotXUI.xaml
  /// </summary>
  public partial class CollectionVatDepotXUI : Window
  {
    private CollectionVatDepot vatDepot;

    public CollectionVatDepotXUI()
    {
      InitializeComponent();
      this.cmbCountry.ItemsSource = CountryNames.GetAllNames();
    }

    public CollectionVatDepot VatDepot
    {
      get { return vatDepot; }
      set
      {
        this.vatDepot = value;
        this.DataContext = this.vatDepot;
      }
    }

    private void buttonRefresh_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (this.vatDepot != null)
        {
          var geoCodingService = new ZalnetecGeoCodingService(100);
          LatLon latLon = geoCodingService.GeoCode(this.vatDepot.Address);

          // The position is only replaced when the geocoded result passes IsReallyValid; otherwise
          // the old position stays.
          if(latLon.IsReallyValid())
          {
            this.vatDepot.Position = latLon;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Geokodieren des Behälterlagers", ex);
      }
    }

    private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Saves without closing the window or setting a dialog result.
        Impl.Instance.Resources.Save<CollectionVatDepot>(this.VatDepot);
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Speichern des Behälterlagers", exception);
      }
    }
  }
}
