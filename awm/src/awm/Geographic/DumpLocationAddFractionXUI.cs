/*
 * Modal picker that lets the user choose one fraction from a list the caller supplies through
 * Fractions, with the first entry preselected. When the OK button is released with an item chosen,
 * the choice is stored in SelectedItem and DialogResult becomes true; with nothing chosen, a
 * message asks for a selection. The caller reads SelectedItem after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Gis;
using zalnetec.awm.Planning;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using Zalnetec.Library;
using Microsoft.Windows.Controls;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geometry;
using System.Windows.Threading;
using zalnetec.awm.Syralor;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Geographic
{
    /// <summary>
    /// Interaktionslogik für DumpLocationAddFractionXUI.xaml
    /// </summary>
    public partial class DumpLocationAddFractionXUI : Window
    {
        private List<Fraction> fractions = null;
        private Fraction selectedItem = null;

        public DumpLocationAddFractionXUI()
        {
            InitializeComponent();

            // This initial item source is replaced whenever Fractions is assigned.
            cmbFractions.ItemsSource = Impl.Instance.Resources.GetAllNames<Scenario>(false);
        }

        public List<Fraction> Fractions
        {
            get
            {
                return fractions;
            }
            set
            {
                fractions = value;
                cmbFractions.ItemsSource = fractions;
                // Preselecting the first entry lets OK succeed without an explicit choice; a null
                // or empty list leaves the selection untouched.
                if (fractions != null && fractions.Count > 0)
                    cmbFractions.SelectedItem = fractions.First();
            }
        }

        public Fraction SelectedItem
        {
            get
            {
                return selectedItem;
            }
            // Only the OK handler assigns this, so it stays null unless the user confirmed a
            // choice.
            private set
            {
                selectedItem = value;
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (cmbFractions.SelectedItem != null)
                {
                    SelectedItem = (Fraction)cmbFractions.SelectedItem;
                    // Setting DialogResult on a modal window ends ShowDialog with true, which the
                    // caller checks before reading SelectedItem.
                    this.DialogResult = true;
                    this.DoClose();
                }
                else
                {
                    MessageBox.Show("Wählen Sie eine Fraktion aus bevor Sie den Vorgang fortsetzen!", "Fraktion auswählen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen der Fraktion", ex);
            }
        }
    }
}
