/*
 * Moves a fixed set of collection vats either to a depot or to a collection point, or deletes
 * them. The constructor copies the vats, fills the depot combo box and the collection point list,
 * and pre-fills street and house number from the first vat's address. Edits to the filter text
 * boxes rebuild the list on the dispatcher. The move button works out a date and a single
 * destination, creates one movement per vat and saves them. The delete button asks for
 * confirmation and deletes each vat. Both actions close the window only when they succeed and
 * report errors through ExceptionXUI.
 */
using Zalnetec.Library;
using Zalnetec.Library.Data;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Configuration;
using zalnetec.awm.Database;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVatDepots;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace zalnetec.awm.Waste.CollectionVats
{
  /// <summary>
  /// Interaction logic for CollectionVatMoveXUI.xaml
  /// </summary>
  public partial class CollectionVatMoveXUI : Window
  {
    /// <summary>
    /// Holds a list copied in the constructor, so the later Count() and foreach calls see a fixed
    /// snapshot rather than the caller's collection.
    /// </summary>
    private IEnumerable<CollectionVat> vatsToMove;


    public CollectionVatMoveXUI(IReadOnlyCollection<CollectionVat> vats)
    {
      InitializeComponent();

      vatsToMove = vats.ToList();

      txtVats.Text = string.Join(",", vats.Select((v) => v.ToString()));

      // The rebuild is queued at Background priority, so it runs after the constructor ends and
      // already sees the street and house number set below.
      this.UpdateCollectionPoints();

      this.datePickerMoveDate.DisplayDate = DateTime.Now.Date;
      // Uses the same dd.MM.yyyy format that buttonMove_MouseUp parses exactly, so changing one
      // format means changing the other.
      this.datePickerMoveDate.Text = this.datePickerMoveDate.DisplayDate.ToString("dd.MM.yyyy");

      this.cmbVatDepot.ItemsSource = Impl.Instance.Resources.GetAll<CollectionVatDepot>();

      // If there are no vats, or the first vat has no collection point or address, the chain
      // yields null and that filter stays empty.
      this.txtStreet.Text = vats.FirstOrDefault()?.CollectionPoint?.Address?.Street;
      this.txtHousenumber.Text = vats.FirstOrDefault()?.CollectionPoint?.Address?.Housenumber;

      UpdateColumnVisibility();
    }

    private void UpdateColumnVisibility()
    {
      this.columnId.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowId);
      this.columnName.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowName);
      this.columnStreet.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowStreet);
      this.columnHousenumber.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowHousenumber);
      this.columnZipcode.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowZipcode);
      this.columnCity.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowCity);
      this.columnType.SetVisibility(PrisatraLibraryConfiguration.Instance.CollectionPoints.ListView.ShowType);
    }

    public void UpdateCollectionPoints()
    {
      // Each call queues its own rebuild, and the text box values are read when the rebuild runs
      // rather than when it is queued.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        // The filters apply only in collection point mode. Otherwise the full list is shown, and a
        // null IsChecked counts as unchecked.
        if (this.cbMoveVatToCollectionpoint.IsChecked ?? false)
        {
          this.list.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPoint>()
          .Where(
            p =>
            {
              bool isCityMatching = true;
              if (!string.IsNullOrEmpty(txtCity.Text))
              {
                // This is a case-insensitive substring match. A city "Neustadt" matches the filter
                // "stadt", and an empty filter matches everything.
                isCityMatching = p.Address.City.ToLower().Contains(txtCity.Text.ToLower());
              }

              bool isStreetMatching = true;
              if (!string.IsNullOrEmpty(this.txtStreet.Text))
              {
                isStreetMatching = p.Address.Street.ToLower().Contains(this.txtStreet.Text.ToLower());
              }

              bool isHousenumberMatching = true;
              if (!string.IsNullOrEmpty(this.txtHousenumber.Text))
              {
                isHousenumberMatching = p.Address.Housenumber.ToLower().Contains(this.txtHousenumber.Text.ToLower());
              }

              bool isQueryMatching = true;
              if (!string.IsNullOrEmpty(this.txtSearchQuery.Text))
              {
                string searchQuery = this.txtSearchQuery.Text.ToLower();
                // The query matches if any one of these six fields contains it, and it is then
                // ANDed with the city, street and house number results.
                isQueryMatching = p.Name.ToLower().Contains(searchQuery) ||
                  p.Address.FullAddress.ToLower().Contains(searchQuery) ||
                  p.Comment.ToLower().Contains(searchQuery) ||
                  p.Group.ToLower().Contains(searchQuery) ||
                  p.OwnerName.ToLower().Contains(searchQuery) ||
                  p.TourNames.ToLower().Contains(searchQuery);
              }

              return isCityMatching && isStreetMatching && isHousenumberMatching && isQueryMatching;
            })
            .ToList();
        }
        else
        {
          this.list.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPoint>();
        }
      }),
      DispatcherPriority.Background);
    }

    private void FilterTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      this.UpdateCollectionPoints();
    }

    private void buttonMove_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        CollectionVatDepot destinationDepot = null;
        CollectionPoint destinationPoint = null;

        // The move time starts as now, so an empty picker text means an immediate move.
        DateTime moveDate = System.DateTime.Now;

        // A failed TryParseExact leaves moveDate at default(DateTime), so the value is set back to
        // now.
        if (!string.IsNullOrEmpty(this.datePickerMoveDate.Text) && !DateTime.TryParseExact(this.datePickerMoveDate.Text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out moveDate))
        {
          moveDate = System.DateTime.Now;
        }

        // A move dated today gets the current time of day, for example 14:30:12. Any other date
        // keeps the time 00:00:00.
        if (moveDate.Date == System.DateTime.Now.Date)
        {
          moveDate = new DateTime(moveDate.Year, moveDate.Month, moveDate.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);
        }

        if (this.cbMoveVatToDepot.IsChecked ?? false)
        {
          if (this.cmbVatDepot.SelectedItem != null)
          {
            destinationDepot = this.cmbVatDepot.SelectedItem as CollectionVatDepot;
          }
          else
          {
            // This only shows a message. Both destinations stay null, so nothing is moved and the
            // window stays open.
            MessageBox.Show("Wählen Sie ein Behälterlager aus in welches Sie diesen Behälter verschieben möchten und führen Sie anschließend die Zuweisung erneut durch.",
              "Kein Behälterlager ausgewählt!",
              MessageBoxButton.OK,
              MessageBoxImage.Exclamation);
          }
        }
        else
        {
          // This branch also runs when neither checkbox is checked, so a collection point must be
          // selected. The thrown error is caught below and shown by ExceptionXUI.
          if (!(this.list.SelectedItem is CollectionPoint))
          {
            throw new UserErrorException("Wählen Sie bitte eine Sammelstelle aus!");
          }
          destinationPoint = this.list.SelectedItem as CollectionPoint;
        }

        // At most one destination is set here, because the depot and point branches are exclusive.
        if (destinationDepot != null || destinationPoint != null)
        {
          var movements = new List<CollectionVatMovement>();
          if (destinationDepot != null)
          {
            foreach (var vat in this.vatsToMove)
            {
              movements.Add(CollectionVatHelper.Move(vat, destinationDepot, null, moveDate));
            }
            // The target is saved once after all vats are moved, then the movements are saved in
            // one call. The cast assumes the database is an PrisatraDatabaseFacade.
            Impl.Instance.Resources.Save(destinationDepot);
          }
          else
          {
            foreach (var vat in this.vatsToMove)
            {
              movements.Add(CollectionVatHelper.Move(vat, null, destinationPoint, moveDate));
            }
            Impl.Instance.Resources.Save(destinationPoint);
          }
          (Impl.Instance.Resources.Database as PrisatraDatabaseFacade).SaveMovements(movements);

          // The window closes only after every save has succeeded. An exception leaves it open
          // with the error shown.
          this.DoClose();
        }
      }
      catch (Exception ex)
      {
        Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Verschieben des Behälters", ex);
      }
    }

    private void buttonDelete_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var deleteVat = false;
        // With zero vats deleteVat stays false, so nothing is deleted and the window stays open.
        if (this.vatsToMove.Count() == 1)
        {
          deleteVat = (MessageBox.Show("Sind Sie sicher, dass Sie diesen Behälter löschen wollen?", "Behälter wirklich löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
        }
        else if (this.vatsToMove.Count() > 1)
        {
          deleteVat = (MessageBox.Show("Sie haben mehrere Behälter für die Verschiebe-Aktion ausgewählt. Wenn Sie jetzt fortfahren werden alle Behälter gelöscht!. Sind Sie sicher, dass Sie alle Behälter löschen wollen?", "Behälter wirklich löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
        }

        if (deleteVat)
        {
          foreach (var vat in this.vatsToMove)
          {
            // Vats are deleted one at a time, so if a later call throws, the earlier vats have
            // already been passed to Delete.
            CollectionVatHelper.Delete(vat);
          }

          this.DoClose();
        }
      }
      catch (Exception ex)
      {
        Zalnetec.Library.Visuals.ExceptionXUI.Show("Fehler beim Löschen des Behälters", ex);
      }
    }

    /// <summary>
    /// Checking one mode unchecks the other. This does not stop both from being unchecked, and the
    /// move button then acts in collection point mode.
    /// </summary>
    private void cbMoveMode_Checked(object sender, RoutedEventArgs e)
    {
      if (this.cbMoveVatToDepot.Equals(sender))
      {
        this.cbMoveVatToCollectionpoint.IsChecked = false;
      }
      else if (this.cbMoveVatToCollectionpoint.Equals(sender))
      {
        this.cbMoveVatToDepot.IsChecked = false;
      }
    }
  }
}
