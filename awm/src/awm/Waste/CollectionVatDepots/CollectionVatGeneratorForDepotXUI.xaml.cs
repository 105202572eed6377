/*
 * Generates a number of new vats, all with one volume, for the depot given at construction.
 * Execute parses the count and the volume from the text boxes, creates each vat and records a move
 * into the depot. It then saves the depot once, so all the new vats are persisted together.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.CollectionVats;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVatDepots
{
  /// <summary>
  /// Interaktionslogik für CollectionVatGeneratorForDepotXUI.xaml
  /// </summary>
  public partial class CollectionVatGeneratorForDepotXUI : Window
  {
    private readonly CollectionVatDepot depot;

    public CollectionVatGeneratorForDepotXUI(CollectionVatDepot depot)
    {
      this.InitializeComponent();
      this.depot = depot;
    }

    private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        int counter = this.txtCount.Text.ToInt();
        int volume = this.txtVolume.Text.ToInt();

        // A count of zero or less creates no vats, yet the depot is still saved.
        for (int i = 0; i < counter; i++)
        {
          CollectionVat vat = CollectionVatHelper.Create(null, null);

          vat.Volume = volume;

          if (!this.depot.Vats.Contains(vat))
          {
            vat.Movements.Add(CollectionVatHelper.Move(vat, depot));
          }
        }

        Impl.Instance.Resources.Save<CollectionVatDepot>(depot);
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Generieren von Behältern", exception);
      }
    }
  }
}
