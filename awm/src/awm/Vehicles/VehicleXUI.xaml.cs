/*
 * A WPF user control that shows one Vehicle through data binding and lets the user edit it when
 * editing is switched on. Assigning SelectedObject makes the vehicle the DataContext, so the XAML
 * bindings read from it and write to it. IsReadOnly locks or unlocks every input field at once.
 * Initialize fills the body type and Euroclass lists, detaching and then reattaching the current
 * vehicle around that step. A button computes the net load from the two weights.
 */
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Vehicles
{
    /// <summary>
    /// Interaktionslogik für VehicleXUI.xaml
    /// </summary>
    public partial class VehicleXUI : UserControl
    {
        private Vehicle selectedObject;
        private bool isReadOnly;

        public VehicleXUI()
        {
            InitializeComponent();

            // The control starts locked, so nothing can be edited until a caller sets IsReadOnly
            // to false.
            this.IsReadOnly = true;
        }

        /// <summary>
        /// Text boxes are switched with their IsReadOnly property, while combo boxes and check
        /// boxes are disabled instead; the getter only returns the stored flag.
        /// </summary>
        public bool IsReadOnly
        {
            set
            {
                isReadOnly = value;

                txtName.IsReadOnly = isReadOnly;
                txtPlate.IsReadOnly = isReadOnly;
                txtChassisNumber.IsReadOnly = isReadOnly;
                txtDescription.IsReadOnly = isReadOnly;

                cmbBodyType.IsEnabled = !isReadOnly;
                txtEmptyWeight.IsReadOnly = isReadOnly;
                txtMaxWeight.IsReadOnly = isReadOnly;

                txtLength.IsReadOnly = isReadOnly;
                txtWidth.IsReadOnly = isReadOnly;
                txtHeight.IsReadOnly = isReadOnly;

                txtNrOfAxles.IsReadOnly = isReadOnly;
                txtMaxAxleWeight.IsReadOnly = isReadOnly;

                txtConsumption.IsReadOnly = isReadOnly;

                cmbEuroclass.IsEnabled = !isReadOnly;
                cbFilter.IsEnabled = !isReadOnly;

                txtCostsPerHour.IsReadOnly = isReadOnly;
                txtCostsOneLoaderPerHour.IsReadOnly = isReadOnly;
                txtCostsTwoLoadersPerHour.IsReadOnly = isReadOnly;

                txtFirstCompartment.IsReadOnly = isReadOnly;
                txtSecondCompartment.IsReadOnly = isReadOnly;
                cbHasDividedCollector.IsEnabled = !isReadOnly;
            }

            get { return isReadOnly; }
        }

        public Vehicle SelectedObject
        {
            set
            {
                selectedObject = value;
                this.DataContext = value;
                // A null vehicle clears the bindings and greys out the whole control, whatever
                // IsReadOnly says.
                this.IsEnabled = value != null;
            }

            get { return selectedObject; }
        }

        public bool HasSelectedObject
        {
            get { return selectedObject != null; }
        }

        /// <summary>
        /// The vehicle is detached before the item sources are replaced and reattached afterwards,
        /// so its bindings are evaluated again against the new lists.
        /// </summary>
        public void Initialize()
        {
            // Store selected object
            Vehicle selectedObject = this.SelectedObject;

            // Unset selected object in UI
            this.SelectedObject = null;

            // Set source for combobox bodytype
            cmbBodyType.ItemsSource = null;
            // The body type choices are all values of the CollectorType enum.
            cmbBodyType.ItemsSource = Enum.GetValues(typeof(CollectorType));

            // Set source for combobox Euroclass
            cmbEuroclass.ItemsSource = null;
            cmbEuroclass.ItemsSource = Euroclass.Values;

            // Reset selected object
            this.SelectedObject = selectedObject;
        }

        /// <summary>
        /// Selecting all text when a box gets focus means typing replaces the whole value.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        private void buttonCalculateNetLoad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Net load is set only when both weights are positive; for example, MaxWeight
                // 18000 and EmptyWeight 11000 give NetLoad 7000.
                if (selectedObject.EmptyWeight > 0 && selectedObject.MaxWeight > 0)
                {
                    selectedObject.NetLoad = selectedObject.MaxWeight - selectedObject.EmptyWeight;
                }
            }
            catch (Exception error)
            {
                // Any exception raised during the calculation, including one from the NetLoad
                // setter, is shown in ExceptionXUI and is not passed on.
                ExceptionXUI.Show("Fehler beim Berechnen der maximalen Zuladung", error);
            }
        }
    }
}
