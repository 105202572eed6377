/*
 * Manages collection point types in an editable grid backed by the shared resource layer. The
 * constructor subscribes to the layer's ItemsChanged event, fills the category and icon combo
 * columns and shows or hides the create and save buttons by permission. The grid is filled only
 * when Initialize runs, either called from outside or through that event. Clicking a color swatch
 * edits one type's color in a dialog.
 */
using Zalnetec.Library.Data;
using Zalnetec.Library.Data.Layers;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    public partial class CollectionPointTypesManagementXUI : UserControl
    {

        public CollectionPointTypesManagementXUI()
        {
            InitializeComponent();

            // The grid is not filled here; it stays empty until Initialize is called or the layer
            // reports a change.
            Impl.Instance.Resources.GetILayer<CollectionPointType>().ItemsChanged += CollectionPointTypesManagementXUI_ItemsChanged;
            this.columnCategory.ItemsSource = typeof(CollectionPointTypeCategory).GetDescriptions();
            this.columnIcon.ItemsSource = typeof(CollectionPointTypeIcon).GetDescriptions();

            ApplyUac();
        }

        private void ApplyUac()
        {
            UacVisualHelper.SetVisibility(this.buttonNew, Impl.Instance.IsUacAllowed("CollectionPointTypes.create"));
            UacVisualHelper.SetVisibility(this.buttonSave, Impl.Instance.IsUacAllowed("Collectionpointtypes.change"));
        }

        private void CollectionPointTypesManagementXUI_ItemsChanged(ILayer sender)
        {
            Initialize();
        }

        public void Initialize()
        {
            // Dispatcher.Invoke runs the rebinding on the UI thread, so the change event may be
            // raised from any thread.
            this.Dispatcher.Invoke(() =>
            {
                this.listCollectionPointTypes.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
            });
        }

        private void buttonNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var resources = Impl.Instance.Resources;
                var cpt = new CollectionPointType() { Name = "Neuer Sammelstellentyp", Category = CollectionPointTypeCategory.Privat };
                // The grid is not updated here; the new type only appears once the change handler
                // rebinds the list.
                resources.Add(cpt);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Erstellen eines neuen Sammelstellentyps", ex);
            }
        }

        private void buttonSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Commits the cell being edited so its value reaches the object before all types
                // are saved.
                this.listCollectionPointTypes.CommitEdit();
                Impl.Instance.Resources.SaveAll<CollectionPointType>();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern der Sammelstellentypen", ex);
            }
        }

        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cpt = (sender as System.Windows.Shapes.Rectangle).Tag as CollectionPointType;
                if (cpt != null)
                {
                    // The row is selected first so the clicked type is highlighted while the
                    // dialog is open; the color is assigned only when the dialog returns OK, so
                    // cancelling keeps the old value.
                    this.listCollectionPointTypes.SelectedItem = cpt;
                    var colorPicker = new Zalnetec.Library.Visuals.ColorChooser.ColorChooser();
                    colorPicker.Color = cpt.Color;
                    if (Visuals.WinFormsDialogHelper.ShowDialog(colorPicker, this) == System.Windows.Forms.DialogResult.OK)
                    {
                        cpt.Color = colorPicker.Color;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ändern der Farbe", ex);
            }
        }
    }
}
