/*
 * Shows one Fraction for viewing or editing: setting SelectedObject makes it the binding context
 * and enables the control only while it is non-null. Read-only mode starts on and locks the six
 * text boxes and both combo boxes together. The parent-fraction list is reloaded on the UI thread
 * whenever the fraction layer reports a change. Clicking the color label opens a color dialog that
 * writes back only on OK.
 */
using Zalnetec.Library.Visuals.ColorChooser;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using zalnetec.awm.Visuals;

namespace zalnetec.awm.Waste.Fractions
{
    /// <summary>
    /// Interaction logic for FractionXUI.xaml
    /// </summary>
    public partial class FractionXUI : UserControl
    {
        public FractionXUI()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the setter touches the named
            // controls, which exist only once that call has run.
            IsReadOnly = true;

            cmbCategory.ItemsSource = typeof(FractionCategory).GetDescriptions();
            cmbParentFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();

            // The handler below reloads the parent list each time the layer's items change, so
            // newly added or removed fractions show up without reopening the control.
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += FractionLayer_ItemsChanged;
        }

        private Fraction selectedObject = null;
        public Fraction SelectedObject
        {
            get
            {
                return selectedObject;
            }
            set
            {
                selectedObject = value;
                DataContext = value;
                // A null selection disables the whole control, so its mouse handlers, such as the
                // color click that reads SelectedObject.Color, cannot run with no object.
                IsEnabled = (value != null);
            }
        }

        private bool isReadOnly = false;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                isReadOnly = value;

                txtName.IsReadOnly = isReadOnly;           
                txtDensityCompressed.IsReadOnly = isReadOnly;
                txtDensityUncompressed.IsReadOnly = isReadOnly;
                txtLargeVatLoadingTime.IsReadOnly = isReadOnly;
                txtSmallVatLoadingTime.IsReadOnly = isReadOnly;
                txtWeightPerPersonAndYear.IsReadOnly = isReadOnly;
                cmbCategory.IsReadOnly = isReadOnly;
                // A ComboBox's IsReadOnly does not stop picking from the list, so both lists
                // are disabled instead.
                cmbCategory.IsEnabled = !isReadOnly;
                cmbParentFraction.IsEnabled = !isReadOnly;
            }
        }

        public bool HasSelectedObject { get { return SelectedObject != null; } }

        /// <summary>
        /// Selecting all text on focus lets typing replace the old value outright.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        private void labelFractionColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The chooser starts from the current color, and any exception here is shown in an
                // error window rather than thrown.
                var chooser = new ColorChooser() { Color = SelectedObject.Color};
                if(WinFormsDialogHelper.ShowDialog(chooser, this) == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedObject.Color = chooser.Color;
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Ändern der Farbe der Fraktion", ex);
            }
        }

        private void FractionLayer_ItemsChanged(Zalnetec.Library.Data.Layers.ILayer sender)
        {
            // Invoke runs the reload synchronously on the control's own dispatcher thread, the
            // only thread allowed to change the combo box.
            this.Dispatcher.Invoke(() =>
            {
                cmbParentFraction.ItemsSource = Impl.Instance.Resources.GetAllWithEmpty<Fraction>();
            });
        }
    }
}
