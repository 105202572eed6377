/*
 * A read-only message window that takes a title, text and an optional MessageBoxImage; the OK
 * button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Visuals
{
    public partial class TextOutputXUI : Window
    {
        public TextOutputXUI(string title, string text, MessageBoxImage image = MessageBoxImage.None)
        {
            InitializeComponent();
            Title = title;
            Text = text;

            // Only MessageBoxImage.Error shows the error icon; every other value, including the
            // default None, collapses it.
            errorIcon.Visibility = image == MessageBoxImage.Error ? Visibility.Visible : Visibility.Collapsed;
        }


        public string Text
        {
            set
            {
                txtOutput.Text = value;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
