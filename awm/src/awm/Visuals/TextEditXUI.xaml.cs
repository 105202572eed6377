/*
 * A window that edits a string through the Text property and returns DialogResult true when the
 * accept button gets a mouse-up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für TextEditXUI.xaml
    /// </summary>
    public partial class TextEditXUI : Window
    {
        public TextEditXUI()
        {
            InitializeComponent();
        }
        public string Text
        {
            get
            {
                return txtText.Text;
            }
            set
            {
                txtText.Text = value;
            }
        }

        /// <summary>
        /// Sets DialogResult before Close so the caller of ShowDialog receives true.
        /// </summary>
        private void buttonAccept_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
