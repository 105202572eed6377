/*
 * Master–detail editor for waste fractions: a sorted list on one side and a property editor on the
 * other. UAC permissions decide whether the New, Save and Delete controls are visible and whether
 * the editor is read-only. Any change to the Fraction layer reloads the list while keeping the
 * current selection. New puts an unsaved Fraction into the editor only; Save stores the edited
 * object and then all fractions; Delete asks for confirmation before removing the selected
 * fraction.
 */
using Ionic.Zip;
using Zalnetec.Library;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.Management;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.Fractions
{
    public partial class FractionManagementXUI : UserControl
    {
        public FractionManagementXUI()
        {
            InitializeComponent();
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
            // "Fractions.Create" controls only the New button; "Fractions.Change" controls saving,
            // the Delete menu item and whether the editor can be edited.
            UacVisualHelper.SetVisibility(this.buttonNew, Impl.Instance.IsUacAllowed("Fractions.Create"));
            UacVisualHelper.SetVisibility(this.buttonSaveAll, Impl.Instance.IsUacAllowed("Fractions.Change"));
            UacVisualHelper.SetVisibility(this.Resources["contextMenu"] as ContextMenu, "menuItemDelete", Impl.Instance.IsUacAllowed("Fractions.Change"));
            this.fractionUI.IsReadOnly = !Impl.Instance.IsUacAllowed("Fractions.Change");
            // Fills the list at once instead of waiting for the first layer change.
            this.Initialize();
        }

        void FractionLayer_ItemsChanged(ILayer layer)
        {
            this.Initialize();
        }

        void Initialize()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Saved here because clearing the items source drops the selection.
                object selectedObject = this.listFractions.SelectedItem;
                // Unhooked so that clearing and rebinding the list cannot push a null or interim
                // selection into the editor.
                this.listFractions.SelectionChanged -= this.listFractions_SelectionChanged;
                this.listFractions.ItemsSource = null;
                // ItemsSource has to be null before Items.Clear, because WPF throws when Items is
                // changed while an ItemsSource is bound.
                this.listFractions.Items.Clear();

                List<Fraction> fractions = Impl.Instance.Resources.GetAll<Fraction>(null);
                // Sorted with the default comparer of Fraction.
                fractions.Sort();
                this.listFractions.ItemsSource = fractions;

                this.listFractions.SelectionChanged += this.listFractions_SelectionChanged;
                // The handler is reattached first, so restoring the selection also updates the
                // editor.
                this.listFractions.SelectedItem = selectedObject;
            }));
        }

        private void listFractions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.fractionUI.SelectedObject = this.listFractions.SelectedItem as Fraction;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Anzeigen der Fraktion", ex);
            }
        }

        private void buttonNew_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Must run before the new fraction is set: clearing the selection raises
                // SelectionChanged, which sets the editor to null and would overwrite the new
                // fraction if the order were reversed.
                this.listFractions.SelectedItem = null;
                this.fractionUI.SelectedObject = new Fraction();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen einer neuen Fraktion", ex);
            }
        }

        private void buttonSaveAll_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.fractionUI.SelectedObject != null)
                {
                    // A fraction from the New button exists only in the editor, so the edited
                    // object is saved explicitly before SaveAll.
                    Impl.Instance.Resources.Save<Fraction>(this.fractionUI.SelectedObject);
                }

                Impl.Instance.Resources.SaveAll<Fraction>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern aller Fraktionen", ex);
            }
        }

        private void menuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Fraction fractionToDelete = this.listFractions.SelectedItem as Fraction;
                // The dialog defaults to No, and nothing happens when no fraction is selected.
                if (fractionToDelete != null &&
                    MessageBox.Show("Sind Sie sicher, dass Sie die Fraktion " + fractionToDelete.Name + " löschen wollen?\r\nDiese Aktion kann nicht rückgängig gemacht werden.", "Fraktion löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The editor is cleared first so it does not keep showing the fraction being
                    // deleted.
                    this.fractionUI.SelectedObject = null;
                    Impl.Instance.Resources.Delete<Fraction>(fractionToDelete);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Löschen der Fraktion", ex);
            }
        }
    }
}
