/*
 * Dialog that lists every collection point type from the application's resources and lets the user
 * pick one. A caller shows it and then reads SelectedObject.
 */
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Visuals;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaktionslogik für SelectCollectionPointTypeXUI.xaml
    /// </summary>
    public partial class SelectCollectionPointTypeXUI : Window
    {
        public SelectCollectionPointTypeXUI()
        {
            InitializeComponent();
            this.list.ItemsSource = Impl.Instance.Resources.GetAll<CollectionPointType>();
        }

        public CollectionPointType SelectedObject
        {
            get {
                // Null when nothing is selected, because the OK handler closes with a true result
                // even without a selection.
                return this.list.SelectedItem as CollectionPointType;
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            this.DoClose();
        }
    }
}
