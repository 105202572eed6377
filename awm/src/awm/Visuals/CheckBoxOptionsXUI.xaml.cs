/*
 * Shows one checkbox per given option string in a dialog, stacking them in new 27-pixel grid rows
 * and growing the window to fit. After the accept button closes it with a true dialog result, the
 * caller reads the checked options back through SelectedOptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für CheckBoxOptionsXUI.xaml
    /// </summary>
    public partial class CheckBoxOptionsXUI : Window
    {
        #region Variables
        private List<CheckBox> boxes = new List<CheckBox>();
        #endregion

        #region Constructor
        public CheckBoxOptionsXUI(string title, List<string> options)
        {
            InitializeComponent();

            Title = title;

            // Boxes start at grid row 1, and the height starts at 100 and grows by 27 per option,
            // so three options give a 181-pixel window.
            int row = 1;
            int height = 100;
            foreach(var option in options)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(27, GridUnitType.Pixel) });

                CheckBox box = new CheckBox();
                box.Content = option;
                box.Tag = option;

                Grid.SetColumn(box, 0);
                Grid.SetRow(box, row);
                row++;
                height += 27;

                grid.Children.Add(box);

                boxes.Add(box);
            }

            Height = height;
        }
        #endregion

        public List<string> SelectedOptions
        {
            get
            {
                // Keeps the order in which the boxes were added; a null or indeterminate IsChecked
                // counts as unchecked.
                return boxes.Where(b => b.IsChecked.GetValueOrDefault()).Select(b => b.Tag.ToString()).ToList();
            }
        }

        void buttonAccept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //set dialog result
            DialogResult = true;
            Close();
        }


    }
}
