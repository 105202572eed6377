/*
 * Grid editor for bin types. The constructor hooks the BinType layer's ItemsChanged event to
 * Initialize, so every layer change reloads the grid, and fills three combo columns with enum
 * descriptions. The New button only adds a default-named BinType to the resource manager. Save
 * commits the pending grid edit and saves all bin types only if that commit succeeds. Validation
 * errors raised by the grid are collected, and the newest one still open is shown in the status
 * bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Waste.CollectionVats;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Waste.CollectionVatDepots
{
    /// <summary>
    /// Interaktionslogik für BinTypeManagementXUI.xaml
    /// </summary>
    public partial class BinTypeManagementXUI : UserControl
    {
        /// <summary>
        /// Open validation errors in the order they were raised; the last entry is the one shown in
        /// the status bar.
        /// </summary>
        private readonly List<System.Windows.Controls.ValidationError> validationErrors = new List<System.Windows.Controls.ValidationError>();

        public BinTypeManagementXUI()
        {
            InitializeComponent();
            Impl.Instance.Resources.GetILayer<BinType>().ItemsChanged += this.BinType_ItemsChanged;
            this.columnKind.ItemsSource = EnumExtensions.GetDescriptions(typeof(BinTypeKind));
            this.columnConstructionType.ItemsSource = EnumExtensions.GetDescriptions(typeof(BinConstructionType));
            this.columnConstructionMaterial.ItemsSource = EnumExtensions.GetDescriptions(typeof(BinConstructionMaterial));
        }

        private void BinType_ItemsChanged(ILayer sender)
        {
            this.Initialize();
        }

        public void Initialize()
        {
            // Dispatcher.Invoke runs the reload on the UI thread, so Initialize can be called from
            // any thread the layer event arrives on.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Replaces the whole ItemsSource, so the grid rebinds to a fresh list instead of
                // updating rows in place.
                this.list.ItemsSource = Impl.Instance.Resources.GetAll<BinType>(null);
            }));
        }

        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ResourceManager resourceManager = Impl.Instance.Resources;
                // The placeholder name is German for "new bin type"; the object is added here but
                // not saved.
                BinType newType = new BinType { Name = "Neuer Behältertyp" };
                resourceManager.Add(newType);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines neuen Behältertyps", ex);
            }
        }

        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // CommitEdit returns false when the current cell or row edit cannot be committed,
                // for example when it fails validation; nothing is saved then.
                if (!this.list.CommitEdit()) return;

                // Speichern der Änderungen durchführen:
                Impl.Instance.Resources.SaveAll<BinType>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Behältertypen", ex);
            }
        }

        private void list_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                this.validationErrors.Add(e.Error);
            }
            else
            {
                // Any action other than Added is treated as a removal; removing an error that is
                // not in the list changes nothing.
                this.validationErrors.Remove(e.Error);
            }

            if (this.validationErrors.Count == 0)
            {
                this.statusbar.ClearIcon();
                this.statusbar.DisplayMessage(string.Empty, false);
            }
            else
            {
                // Example: error A is added, then B, so B is shown; when B is removed, A is shown
                // again.
                System.Windows.Controls.ValidationError error = this.validationErrors[this.validationErrors.Count - 1];
                this.statusbar.DisplayErrorIcon();
                // A null ErrorContent gives an empty message instead of an exception.
                this.statusbar.DisplayMessage(error.ErrorContent != null && error.ErrorContent.ToString() != null ? error.ErrorContent.ToString() : string.Empty, false);
            }
        }
    }
}
