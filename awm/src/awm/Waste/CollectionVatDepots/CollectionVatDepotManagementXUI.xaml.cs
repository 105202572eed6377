/*
 * Manages collection vat depots and the vats stored in them as a WPF user control. Initialize
 * gates the buttons by permission, subscribes to item changes of the vat and depot layers, fills
 * the depot combo and selects the first depot. Choosing a depot sets SelectedItem, which binds
 * that depot's Vats to the list. UpdateList then re-filters those vats by the search box, and it
 * runs after layer events, list changes, search input and every dialog that adds, moves or deletes
 * vats. Selecting a vat passes it to the embedded vat editor, and a new vat is persisted by saving
 * the depot it references.
 */
using Zalnetec.Library;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.CollectionVats.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVatDepots
{

  /// <summary>
  /// Interaktionslogik für CollectionVatDepotManagementXUI.xaml
  /// </summary>
  public partial class CollectionVatDepotManagementXUI : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// The depot whose vats are listed; it is set only through the SelectedItem property so that
    /// the list source follows it.
    /// </summary>
    private CollectionVatDepot selectedItem;

    /// <summary>
    /// Public constructor.
    /// </summary>
    public CollectionVatDepotManagementXUI()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Initializes the control.
    /// </summary>
    public void Initialize()
    {
      //Uac
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonNew, Impl.Instance.IsUacAllowed("binDepots.Create"));
      // Editing a depot and saving all depots share one change permission.
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonEditDepot, Impl.Instance.IsUacAllowed("BinDepots.Change"));
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonSaveAll, Impl.Instance.IsUacAllowed("BinDepots.Change"));
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonGenerateVats, Impl.Instance.IsUacAllowed("bins.Create"));
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonNewVat, Impl.Instance.IsUacAllowed("bins.Create"));

      // Vat-level actions are gated by the bins permissions, separately from the depot actions
      // above.
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonDeleteVats, Impl.Instance.IsUacAllowed("bins.Delete"));
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(buttonSetProperty, Impl.Instance.IsUacAllowed("bins.Change"));
      Zalnetec.Library.Visuals.UacVisualHelper.SetVisibility(this.buttonExport, Impl.Instance.IsUacAllowed("bins.Access"));

      //Lager
      Impl.Instance.Resources.GetILayer<CollectionVat>().ItemsChanged += CollectionVatLayer_ItemsChanged;
      Impl.Instance.Resources.GetILayer<CollectionVatDepot>().ItemsChanged += CollectionVatDepotLayer_ItemsChanged;
      //Listen aktualisieren
      this.Dispatcher.Invoke((Action)(() =>
      {
        // Runs through the Dispatcher so the combo is only touched on the UI thread.
        this.cmbVatDepot.ItemsSource = Impl.Instance.Resources.GetAll<CollectionVatDepot>();
      }));
      // Nun die Anzeige mit den Daten invalidieren
      this.Update();

      //Bearbeitungswindow für Behälter initialisieren
      collectionVatUI.Initialize();

      // Selecting index 0 raises cmbVatDepot_SelectionChanged, which sets SelectedItem and fills
      // the vat list; with no depots the list stays empty.
      if (this.cmbVatDepot.Items.Count > 0)
      {
        this.cmbVatDepot.SelectedIndex = 0; //Ersten auswählen für das erste bild
      }
    }

    /// <summary>
    /// The setter first clears the list's ItemsSource, then binds it straight to the depot's
    /// unfiltered Vats; UpdateList later replaces that with a filtered copy.
    /// </summary>
    public CollectionVatDepot SelectedItem
    {
      get { return selectedItem; }
      private set
      {
        this.selectedItem = value;
        this.listCollectionVats.ItemsSource = null;
        if (selectedItem != null)
        {
          this.listCollectionVats.ItemsSource = selectedItem.Vats;
        }
      }
    }

    private void CollectionVatLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
    {
      // The refresh is marshalled through the Dispatcher so the list is only changed on the UI
      // thread, whichever thread raises the layer event.
      this.Dispatcher.Invoke((Action)(() =>
      {
        UpdateList();
      }));
    }

    private void CollectionVatDepotLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
    {
      this.Dispatcher.Invoke((Action)(() =>
      {
        // The selection is captured before ItemsSource is reset and is restored afterwards. If the
        // depot object is no longer in the new list, the combo selection ends up empty and
        // SelectionChanged clears SelectedItem, so the following UpdateList empties the vat list.
        object currentlykSelectedItem = cmbVatDepot.SelectedItem;
        this.cmbVatDepot.ItemsSource = null;
        this.cmbVatDepot.ItemsSource = Impl.Instance.Resources.GetAll<CollectionVatDepot>();
        this.cmbVatDepot.SelectedItem = currentlykSelectedItem;

        //edge case, sollte man just das aktuelle Depot löschen
        UpdateList();
      }));
    }

    /// <summary>
    /// Updates the liste with all cells and respects all filters.
    /// </summary>
    public void Update()
    {
      // Calls both change handlers directly with their layers to run the same refresh that a
      // change event would.
      this.CollectionVatLayer_ItemsChanged(
        Impl.Instance.Resources.GetILayer<CollectionVat>());

      this.CollectionVatDepotLayer_ItemsChanged(
        Impl.Instance.Resources.GetILayer<CollectionVatDepot>());
    }

    /// <summary>
    /// Selects the currently selected vat and shows it in the CollectionVatXUI.
    /// </summary>
    private void listCollectionVats_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // A null selection, for example after the list source is replaced, clears the editor
        // instead of leaving a stale vat in it.
        if (this.listCollectionVats.SelectedItem != null)
        {
          //Aktuell ausgewählten Behälter an den Behälter Editor übergeben.
          this.collectionVatUI.SelectedObject = (CollectionVat)this.listCollectionVats.SelectedItem;
        }
        else
        {
          this.collectionVatUI.SelectedObject = null;
        }
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Erstellen des neuen Behälters", exception);
      }
    }

    /// <summary>
    /// Opens the CollectionVatGeneratorForDepotXUI window to generate new vats for the selected vat depot.
    /// </summary>
    private void buttonGenerateVats_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Without a selected depot the button does nothing; once the modal generator closes, the
        // list is refreshed to show any vats it added.
        if (SelectedItem != null)
        {
          CollectionVatGeneratorForDepotXUI window = new CollectionVatGeneratorForDepotXUI(SelectedItem);
          window.ShowDialog();
          UpdateList();
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Generieren von Behältern", ex);
      }
    }

    /// <summary>
    /// Opens the CollectionVatXUI window to create a new vat.
    /// </summary>
    private void buttonNewVat_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // The UserErrorException is caught below and shown through ExceptionXUI like any other
        // error.
        if (this.SelectedItem == null)
        {
          throw new UserErrorException("Wählen Sie zuerst ein Behälterlager aus.");
        }

        // The new vat starts detached and is only tied to the depot when the content box's save
        // succeeds.
        var vat = CollectionVatHelper.Create(null, null);

        var vatUi = new CollectionVatXUI();
        vatUi.Initialize();
        vatUi.SelectedObject = vat;

        var contentBox = new Visuals.ContentBoxXUI("Neuer Behälter", vatUi)
        {
          CloseOnSave = true,
          Width = 500,
          Height = 650
        };
        // The handler's bool result goes back to the content box: true after a successful save,
        // false after an exception has been shown.
        contentBox.ButtonSaveClicked += () =>
        {
          try
          {
            // CalculateWeight returns the entered weight unchanged when it is positive. The prompt
            // therefore only appears for a zero or negative weight when a matching BinValues entry
            // gives a different value; for example, entering 0 with an entry of 12 asks whether to
            // use 12.
            double calculatedWeight = CalculateWeight(vatUi.SelectedObject.Fraction, vatUi.SelectedObject.Volume, vatUi.SelectedObject.Weight);
            if (calculatedWeight != vatUi.SelectedObject.Weight &&
              MessageBox.Show($"Für diesen Behälter können Sie das Standardgewicht {calculatedWeight} kg aus der Liste 'Behältereigenschaften' verwenden. Wollen Sie dieses Gewicht übernehmen?",
                  "Standardgewicht übernehmen",
                  MessageBoxButton.YesNo,
                  MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
              vatUi.SelectedObject.Weight = calculatedWeight;
            }

            // A movement into the selected depot is recorded only when the vat is not already in
            // that depot's Vats.
            if (!this.SelectedItem.Vats.Contains(vatUi.SelectedObject))
            {
              vatUi.SelectedObject.Movements.Add(CollectionVatHelper.Move(vatUi.SelectedObject, this.SelectedItem));
            }
            // The vat is persisted by saving the depot it references, not by saving the vat on its
            // own.
            Impl.Instance.Resources.Save<CollectionVatDepot>(vatUi.SelectedObject.CollectionVatDepot);
            return true;
          }
          catch (Exception ex)
          {
            ExceptionXUI.Show("Fehler beim Speichern des Behälters", ex);
          }
          return false;
        };

        contentBox.ShowDialog();
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Erstellen des neuen Behälters", exception);
      }
    }

    /// <summary>
    /// Calls SaveAll for CollectionVats
    /// </summary>
    private void buttonSaveVats_Click(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Impl.Instance.Resources.SaveAll<CollectionVats.CollectionVat>();
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Speichern der Behälter", exception);
      }
    }

    /// <summary>
    /// Deletes all selected vats
    /// </summary>
    private void buttonDeleteVats_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // The dialog defaults to Yes. Delete receives a copied list of all selected vats, and the
        // list is refreshed afterwards.
        if (MessageBox.Show("Sind Sie sicher, dass Sie alle ausgewählten Behälter aus der Datenbank löschen möchten?",
                            "Behälter löschen",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            MessageBoxResult.Yes) == MessageBoxResult.Yes)
        {
          CollectionVatHelper.Delete(this.listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList());
          UpdateList();
        }
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Löschen der Behälter", exception);
      }
    }

    private void menuItemMoveCollectionVat_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.listCollectionVats.SelectedItem != null)
        {
          // The check looks at SelectedItem, but all selected vats are passed on to the move
          // window.
          CollectionVatMoveXUI window = new CollectionVatMoveXUI(this.listCollectionVats.SelectedItems.Cast<CollectionVat>().ToList());
          window.ShowDialog();
          UpdateList();
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Verschieben des Behälters", ex);
      }
    }

    /// <summary>
    /// Removes the selected vat from the list.
    /// </summary>
    private void menuItemDiscard_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        CollectionVat selectedVat = this.listCollectionVats.SelectedItem as CollectionVat;
        // Only a vat that has a CollectionPoint is deleted here; any other vat is left as it is.
        if (selectedVat != null && selectedVat.CollectionPoint != null)
        {
          CollectionVatHelper.Delete(selectedVat);
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Ausmustern des Behälters", ex);
      }
    }

    /// <summary>
    /// Search for vats and display them in the list.
    /// </summary>
    private void buttonSearch_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        this.UpdateList();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    /// <summary>
    /// Performs a search when Return is pressed while typing in search textbox.
    /// </summary>
    private void txtSearch_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Return)
        {
          this.UpdateList();
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Suchen eines Behälters", ex);
      }
    }

    /// <summary>
    /// Updates the list with all vats and respects all filters.
    /// </summary>
    private void UpdateList()
    {
      try
      {
        // Without a depot there is nothing to filter, so the list is emptied.
        if (this.SelectedItem == null)
        {
          this.listCollectionVats.ItemsSource = null;
          return;
        }

        string searchTerm = this.searchBox.Text;
        IEnumerable<CollectionVat> vats = SelectedItem.Vats;

        if (!string.IsNullOrEmpty(searchTerm))
        {
          // With the # prefix, "#12" becomes "12" and matches a vat whose Id contains 12, such as
          // 3120, or whose name contains "12". ß is folded to ss on both sides, so "#strasse"
          // matches "Straße".
          if (searchTerm.StartsWith("#"))
          {
            searchTerm = searchTerm.Substring(1).ToLower();
            vats = vats.Where(v => v.Id.ToString().ToLower().Contains(searchTerm)
            || v.Name.ToStringIfNotNull().ToLower().Replace("ß", "ss").Contains(searchTerm.ToLower().Replace("ß", "ss")));
          }
          else
          {
            // Without the prefix, matching is left to the vat's own Contains method.
            vats = vats.Where(v => v.Contains(searchTerm));
          }
        }
        // ToList takes a snapshot, so the list no longer tracks Vats directly until SelectedItem
        // is set again.
        this.listCollectionVats.ItemsSource = vats.ToList();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Filtern der Behälterliste", ex);
      }
    }

    /// <summary>
    /// Copies the list's multi-selection into a new list and casts each item to CollectionVat.
    /// </summary>
    private IEnumerable<CollectionVat> GetSelectedVats()
    {
      var selectedVats = new List<CollectionVat>();

      foreach (CollectionVat vat in this.listCollectionVats.SelectedItems)
      {
        selectedVats.Add(vat);
      }

      return selectedVats;
    }

    private void buttonEditDepot_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (this.SelectedItem != null)
        {
          // The dialog edits the selected depot object in place.
          CollectionVatDepotXUI depotUI = new CollectionVatDepotXUI { VatDepot = this.SelectedItem };
          depotUI.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Bearbeiten des ausgewählten Behälterlagers!", ex);
      }
    }

    private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var window = new CollectionVatDepotXUI();
        window.VatDepot = new CollectionVatDepot();
        // ShowDialog returns a nullable bool; only a true result selects the new depot in the
        // combo, and null counts as false.
        if (window.ShowDialog().GetValueOrDefault())
        {
          this.cmbVatDepot.SelectedItem = window.VatDepot;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Erstellen eines neuen Behälterlagers", ex);
      }
    }

    private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Impl.Instance.Resources.SaveAll<CollectionVatDepot>();
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Speichern aller Behälterlager", exception);
      }
    }

    private void buttonSetProperty_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        var vats = new List<CollectionVat>();

        foreach (CollectionVat vat in GetSelectedVats())
        {
          vats.Add(vat);
        }

        var setPropertyXUI = new CollectionVatSetPropertyXUI(vats);
        // Opened modelessly with Show, unlike the other dialogs, so this control neither waits for
        // it nor refreshes afterwards.
        setPropertyXUI.Show();
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler", ex);
      }
    }

    //enable jumpt to vat from main Tab
    public void JumpToVat(CollectionVat vat)
    {
      // Clearing the search makes the list hold every vat of the current depot, so the vat can be
      // selected if it belongs to that depot.
      searchBox.Text = "";
      UpdateList();
      listCollectionVats.SelectedItem = vat;

      if (vat != null)
      {
        this.listCollectionVats.ScrollIntoView(vat);
      }
    }

    private double CalculateWeight(Fraction fraction, double volume, double weight)
    {
      // A positive entered weight always wins, while a zero or negative weight falls through to
      // the lookup.
      if (weight > 0)
      {
        return weight;
      }

      // The lookup below reads SelectedItem.Address.City, so it relies on a selected depot whose
      // Address is set.
      if (fraction == null)
      {
        return weight;
      }
      // A BinValues entry applies when fraction and volume match exactly and its city is empty or
      // equals the depot city; a match for the depot city wins over one without a city, else the
      // first match is used. For example, fraction 5 and volume 240
      // with city "" gives that entry's weight, and with no match the passed weight is returned.
      return Impl.Instance.Resources.GetAll<BinValues>()
        .Where(v => v.Fraction.Id == fraction.Id
                 && v.Volume == volume
                 && (string.IsNullOrEmpty(v.City) || v.City == this.SelectedItem.Address.City))
        .OrderBy(v => string.IsNullOrEmpty(v.City))
        .FirstOrDefault()?.Weight ?? weight;
    }

    #region neue Suchfelder verarbeiten

    /// <summary>
    /// Every filter input leads to the same full re-filter.
    /// </summary>
    private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateList();
    }

    private void cbFilter_CheckedChanged(object sender, RoutedEventArgs e)
    {
      UpdateList();
    }

    private void searchBox_SearchStart()
    {
      UpdateList();
    }

    #endregion

    private void cmbVatDepot_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (this.cmbVatDepot.SelectedItem != null)
        {
          // Setting SelectedItem rebinds the list, and the ListChanged handler then re-filters
          // whenever this depot's Vats change, going through the Dispatcher.
          this.SelectedItem = (CollectionVatDepot)this.cmbVatDepot.SelectedItem;

          //VatList changed
          this.SelectedItem.Vats.ListChanged += (listSender, listArgs) =>
          {
            this.Dispatcher.Invoke((Action)(() =>
            {
              UpdateList();
            }));
          };
        }
        else
        {
          this.SelectedItem = null;
        }
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Auswählen eines Behälterlagers!", ex);
      }
    }

    private void menuItemExportVatDepotMovements_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The thrown UserErrorException is caught below and shown as the message.
        if (SelectedItem == null)
        {
          throw new UserErrorException("Sie müssen ein Behälterlager auswählen.");
        }

        var exportUI = new CollectionVatChangesExportXUI();
        exportUI.Initialize(SelectedItem);
        exportUI.ShowDialog();
      }
      catch (Exception exception)
      {
        ExceptionXUI.Show("Fehler beim Exportieren der Behälterbewegungen", exception);
      }
    }

    /// <summary>
    /// Opens the export context menu.
    /// </summary>
    private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // The export menu is a resource of this control and opens below the export button.
        var contextMenu = (this.Resources["exportMenu"] as ContextMenu);
        contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        contextMenu.PlacementTarget = this.buttonExport;
        contextMenu.IsOpen = true;
      }
      catch (Exception ex)
      {
        ExceptionXUI.Show("Fehler beim Öffnen des Menüs", ex);
      }
    }
  }
}
