/*
 * A text box with a placeholder label that is shown only while the box is unfocused and empty, and
 * that raises SearchStart when Enter is released or the text is cleared. Every change to focus,
 * text or placeholder goes through CheckForPlaceholder, which reads the shared hasFocus flag and
 * the current text. TextChanged from the inner box is raised again with this control as the
 * sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        /// <summary>
        /// Set by both the keyboard-focus handlers and the logical-focus handlers, so either pair
        /// of events keeps the placeholder in step.
        /// </summary>
        bool hasFocus = false;
        private string placeholderText = "Geben Sie einen Suchbegriff ein";
        public SearchBox()
        {
            InitializeComponent();
            CheckForPlaceholder();
        }
        public string PlaceholderText
        {
            get { return placeholderText; }
            set
            {
                placeholderText = value;
                CheckForPlaceholder();
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckForPlaceholder();
            OnTextChanged(e);

            // An emptied box raises SearchStart just as Enter does.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                OnSearchStart();
            }
        }
        private void CheckForPlaceholder()
        {
            // The label content is copied from PlaceholderText only on the path that shows it, so
            // a new PlaceholderText appears at once only when the box is empty and unfocused.
            if(hasFocus || !String.IsNullOrEmpty(textBox.Text))
            {
                placeholder.Visibility = Visibility.Collapsed;
            }
            else if (string.IsNullOrEmpty(textBox.Text))
            {
                placeholder.Content = PlaceholderText;
                placeholder.Visibility = Visibility.Visible;
            }
        }
        public string Text
        {
            get
            {
                return textBox.Text;
            }
            set
            {
                textBox.Text = value;
                CheckForPlaceholder();
            }
        }

        public event TextChangedEventHandler TextChanged;
        protected void OnTextChanged(TextChangedEventArgs args)
        {
            TextChanged?.Invoke(this, args);
        }
        private void textBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            hasFocus = true;
            CheckForPlaceholder();
        }

        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            hasFocus = false;
            CheckForPlaceholder();
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            hasFocus = true;
            CheckForPlaceholder();
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            hasFocus = false;
            CheckForPlaceholder();
        }

        private void placeholder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // hasFocus is set before Focus is called so the label hides at once, before the focus
            // events arrive.
            hasFocus = true;
            CheckForPlaceholder();


            textBox.Focus();
        }

        public event Action SearchStart;

        protected void OnSearchStart()
        {
            SearchStart?.Invoke();
        }


        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                OnSearchStart();
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
