using log4net;
using Zalnetec.Library.Visuals;
using System;
using System.Linq;
using Zalnetec.ResultObjects;
using System.Windows;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Offers to reset a bin's emptying weight from the configured BinValues after its volume
    /// changed.
    /// </summary>
    public class CollectionVatVolumeChangedHandler
    {
        public void HandleVatVolumeChanged(CollectionVat vat)
        {
            try
            {
                // Takes the first entry with matching volume and fraction whose City is empty or
                // equals the collection point's city; a city-specific entry wins over a
                // city-less one. Reads
                // vat.CollectionPoint.Address.City, and a failure there is caught below.
                var volumeValues = Impl.Instance.Resources.GetAll<BinValues>().Where(x => x.Volume == vat.Volume && x.Fraction == vat.Fraction && (string.IsNullOrEmpty(x.City) || (!string.IsNullOrEmpty(x.City) && x.City == vat.CollectionPoint.Address.City))).OrderBy(x => string.IsNullOrEmpty(x.City)).FirstOrDefault();
                if (volumeValues != null)
                {
                    var result = MessageBox.Show("Wollen Sie das Entleergewicht für diesen Behälter anpassen?", "Entleergewicht anpassen", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // The weight changes only if the user confirms; with no matching entry
                        // nothing is asked.
                        vat.Weight = volumeValues.Weight;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
