/*
 * Dialog that lists the given depots; after it closes with DialogResult true, the caller reads
 * SelectedCollectionVatDepot.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVatDepots
{
    public partial class SelectCollectionVatDepotXUI : Window
    {
        public SelectCollectionVatDepotXUI(string title, IEnumerable<CollectionVatDepot> depots) : base()
        {
            InitializeComponent();

            Title = title;
            list.ItemsSource = depots;
        }

        private void buttonAccept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking accept with no row selected leaves the dialog open.
            if (SelectedCollectionVatDepot != null)
            {
                DialogResult = true;
                Close();
            }
        }

        public CollectionVatDepot SelectedCollectionVatDepot
        {
            // Null when no row is selected.
            get { return list.SelectedItem as CollectionVatDepot; }
        }
    }
}
