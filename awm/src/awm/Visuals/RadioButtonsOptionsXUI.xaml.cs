/*
 * Shows one radio button per option string in a dialog, placing each in a new 27-pixel grid row
 * and growing the window to fit. The accept button closes it with a true dialog result, and
 * SelectedOption then gives the chosen string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für RadioButtonsOptionsXUI.xaml
    /// </summary>
    public partial class RadioButtonsOptionsXUI : Window
    {
        #region Variables
        private List<RadioButton> boxes = new List<RadioButton>();
        #endregion
        #region Constructor
        public RadioButtonsOptionsXUI(string title, List<string> options)
        {
            InitializeComponent();

            Title = title;

            // Rows start at 1, and the height is 100 plus 27 per option, so four options give 208
            // pixels.
            int row = 1;
            int height = 100;
            foreach (var option in options)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(27, GridUnitType.Pixel) });

                RadioButton box = new RadioButton();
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

        public string SelectedOption
        {
            get
            {
                // The buttons share one parent grid and have no GroupName, so WPF lets at most one
                // be checked; null comes back when none is.
                var b = boxes.FirstOrDefault(val => val.IsChecked.GetValueOrDefault());

                return b?.Tag.ToString();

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
