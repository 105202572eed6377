/*
 * Window that only loads its XAML layout, and its execute button's mouse-up handler does nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Interaction logic for CollectionPointReplacementXUI.xaml
    /// </summary>
    public partial class CollectionPointReplacementXUI : Window
    {
        public CollectionPointReplacementXUI()
        {
            InitializeComponent();
        }

        private void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
