/*
 * A prompt dialog that creates either a PasswordBox or a TextBox in code, depending on
 * usePasswordChar, and places it in row 1 of the layout grid. The flag is fixed in the
 * constructor, and every member branches on it to use the one control that exists while the other
 * field stays null. Enter in the control or a mouse-up on the execute button sets DialogResult to
 * true, and the entered text is read back through Value.
 */
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für SimpleTextInputXUI.xaml
    /// </summary>
    public partial class SimpleTextInputXUI : Window
    {
        TextBox txtText;
        PasswordBox txtPassword;
        private bool usePasswordChar;

        public SimpleTextInputXUI(string title, bool usePasswordChar = false)
        {
            InitializeComponent();
            this.Title = title;
            this.usePasswordChar = usePasswordChar;

            if (usePasswordChar)
            {
                txtPassword = new PasswordBox();
                txtPassword.KeyDown += textControl_KeyDown;
                txtPassword.GotFocus += textControl_GotFocus;
                layout.Children.Add(txtPassword);
                txtPassword.SetValue(Grid.RowProperty, 1);
            }
            else
            {
                txtText = new TextBox();
                txtText.KeyDown += textControl_KeyDown;
                txtText.GotFocus += textControl_GotFocus;
                layout.Children.Add(txtText);
                txtText.SetValue(Grid.RowProperty, 1);
            }


        }

        public bool UsePasswordChar
        {
            get { return usePasswordChar; }
        }

        public string Value
        {
            get
            {
                if (usePasswordChar) return txtPassword.Password;
                else return txtText.Text;
            }
            set
            {
                if (usePasswordChar) txtPassword.Password = value;
                else txtText.Text = value;
            }
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it, so no explicit Close
        /// is needed.
        /// </summary>
        void buttonExecute_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
        }

        private void textControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Selecting all on focus means typing replaces any text preset through Value.
        /// </summary>
        private void textControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (UsePasswordChar) txtPassword.SelectAll();
            else txtText.SelectAll();
        }

        /// <summary>
        /// Focuses whichever input control exists as soon as the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (UsePasswordChar)
            {
                txtPassword.Focus();
            }
            else
            {
                txtText.Focus();
            }
        }
    }
}
