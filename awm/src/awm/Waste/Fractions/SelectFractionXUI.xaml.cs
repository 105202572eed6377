/*
 * A modal window lists the given fractions so the user can pick one, or several when
 * allowMultiselect is true. After the dialog returns, the caller reads SelectedFraction or
 * SelectedFractions. The execute button confirms with DialogResult true; the deselect button
 * clears the choice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.Fractions
{
    /// <summary>
    /// Interaction logic for SelectFractionXUI.xaml
    /// </summary>
    public partial class SelectFractionXUI : Window
    {
        public SelectFractionXUI(IEnumerable<Fraction> fractions, bool allowMultiselect = false)
        {
            InitializeComponent();
            listFractions.ItemsSource = fractions;
            if (allowMultiselect)
            {
                listFractions.SelectionMode = SelectionMode.Multiple;
            }
        }

        public Fraction SelectedFraction
        {
            get { return listFractions.SelectedItem as Fraction; }
            set { listFractions.SelectedItem = value; }
        }

        public IEnumerable<Fraction> SelectedFractions
        {
            get { return listFractions.SelectedItems.Cast<Fraction>(); }
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A true DialogResult tells the ShowDialog caller that the user confirmed; closing the
            // window any other way leaves it unset.
            this.DialogResult = true;
            Close();
        }

        private void buttonDeselect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing SelectedItem also empties SelectedItems, so SelectedFraction then returns
            // null and SelectedFractions yields nothing.
            listFractions.SelectedItem = null;
        }        
    }
}
