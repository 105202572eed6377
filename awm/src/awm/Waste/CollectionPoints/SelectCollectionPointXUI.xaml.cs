/*
 * Dialog with a title chosen by the caller that lists the given collection points; after it closes
 * with a true result, SelectedCollectionPoint holds the user's choice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaktionslogik für SelectCollectionPointXUI.xaml
    /// </summary>
    public partial class SelectCollectionPointXUI : Window
    {
        public SelectCollectionPointXUI(string title, IEnumerable<CollectionPoint> points)
        {
            InitializeComponent();

            this.Title = title;
            this.list.ItemsSource = points;
        }

        private void buttonAccept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking accept without a selection does nothing, so a true dialog result always
            // comes with a non-null selected point.
            if (this.SelectedCollectionPoint != null) {
                DialogResult = true;
                this.Close();
            }
        }

        public CollectionPoint SelectedCollectionPoint
        {
            get
            {
                return this.list.SelectedItem as CollectionPoint;
            }
        }
    }
}
