/*
 * Hosts a given user control in row 1 of a dialog's grid, with an optional 40-pixel menu bar row
 * above it, a save button and a status bar help page. Clicking save raises ButtonSaveClicked, and
 * the handler's boolean result decides whether the window may close; it only closes when
 * CloseOnSave is also set. Any exception on that path, including the one thrown when no handler is
 * attached, is shown by ExceptionXUI instead of escaping. Escape closes the window only when
 * CloseWithEscape is set.
 */
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für ContentBoxXUI.xaml
    /// </summary>
    public partial class ContentBoxXUI : Window
    {
        #region Variables
        private bool showSaveButton = true;
        #endregion

        #region Constructor
        public ContentBoxXUI(string title, UserControl control, bool showMenuBar = false)
        {
            InitializeComponent();

            Title = title;

            //add content
            gridView.Children.Add(control);
            Grid.SetColumn(control, 0);
            Grid.SetRow(control, 1);

            //hide menu bar
            if(showMenuBar)
                gridView.RowDefinitions[0].Height = new GridLength(40);
            else
                gridView.RowDefinitions[0].Height = new GridLength(0);

            // Hooked on PreviewKeyDown so Escape reaches the window before child controls can
            // handle it.
            PreviewKeyDown += ContentBoxXUI_PreviewKeyDown;
        }

        private void ContentBoxXUI_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape && CloseWithEscape)
            {
                Close();
            }
        }
        #endregion

        #region Properties
        public bool CloseWithEscape { get; set; }

        public string SaveButtonToolTip
        {
            get
            {
                return buttonSave.ToolTip.ToString();
            }
            set
            {
                buttonSave.ToolTip = value;
            }
        }

        public string HelpPage
        {
            get
            {
                return statubar.HelpPage;
            }
            set
            {
                statubar.HelpPage = value;
            }
        }

        public bool ShowSaveButton
        {
            get
            {
                return showSaveButton;
            }
            set
            {
                showSaveButton = value;

                if(showSaveButton)
                {
                    buttonSave.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the button's layout space, unlike Collapsed.
                    buttonSave.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion

        #region Events
        public event BooleanEventHandler ButtonSaveClicked;
        private void OnButtonSaveClicked()
        {
            // Saving with no handler attached is treated as an error; buttonSave_MouseUp catches
            // it and shows the message.
            if (ButtonSaveClicked == null)
                throw new NotImplementedException("Die Funktion 'Speichern' wurde in diesem Dialog nicht implementiert!");

            //call the event handler and evaluate the result of the delegated functions
            if (ButtonSaveClicked != null && !ButtonSaveClicked())
                return;

            //close the window if allowed
            if (CloseOnSave)
                Close();
        }

        /// <summary>
        /// Defaults to false, so a successful save leaves the window open unless the caller sets
        /// this.
        /// </summary>
        public bool CloseOnSave { get; set; }
        #endregion

        #region GUI elements
        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OnButtonSaveClicked();
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
        #endregion
    }
}
