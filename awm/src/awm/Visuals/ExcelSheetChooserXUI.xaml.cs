/*
 * Lets the user pick one worksheet, or several in multiselect mode, from a list of
 * ExcelSheetNameWithIndex entries for a spreadsheet file. The list is bound directly to the passed
 * sheet list. In multiselect mode an extra checked column is shown and the choice is read from
 * each entry's IsSelected flag; otherwise it comes from the list's selected row. OK stores the
 * result in SelectedItems or SelectedItem and closes with a true dialog result, but with nothing
 * chosen it shows a message and stays open. Cancel closes with false.
 */
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für ExcelSheetChooserXUI.xaml
    /// </summary>
    public partial class ExcelSheetChooserXUI : Window
    {
        #region Fields
        private bool multiselect;
        /// <summary>
        /// This is the same list instance the caller passed, so the IsSelected flags read on OK
        /// live on the caller's own objects.
        /// </summary>
        private List<ExcelSheetNameWithIndex> itemsSource;
        #endregion

        #region Constructor
        public ExcelSheetChooserXUI(string fullFilename, List<ExcelSheetNameWithIndex> sheets, bool allowMultiSelect = false, string headerText = "Wählen Sie das Arbeitsbaltt aus der Daten importiert werden sollen!")
        {
            InitializeComponent();

            //fill controls
            txtFilename.Content = "Datei: " + Path.GetFileName(fullFilename);
            lableHeader.Content = headerText;

            //fill list box
            itemsSource = sheets;
            list.ItemsSource = itemsSource;

            // The title and the checked column are only changed for multiselect; single mode keeps
            // what the XAML defines.
            if (allowMultiSelect)
            {
                Title = "Tabellenblätter wählen";
                this.columnChecked.Visibility = Visibility.Visible; //show column
            }

            multiselect = allowMultiSelect;
        }
        #endregion

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the selected item or null if no item is selected.
        /// </summary>
        public ExcelSheetNameWithIndex SelectedItem { get; private set; }

        /// <summary>
        /// Returns the numbers of the selected items.
        /// </summary>
        public List<ExcelSheetNameWithIndex> SelectedItems { get; private set; }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //get selected items for multiselect
                if (multiselect)
                {
                    // Only SelectedItems is set in this mode and only SelectedItem in the other,
                    // so the caller must read the property that matches the mode it asked for; the
                    // other one stays null.
                    SelectedItems = itemsSource.Where(vp => vp.IsSelected).ToList();

                    if(SelectedItems.Count > 0)
                    {
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Bitte wählen Sie zuerst mindestens ein Tabellenblatt das importiert werden soll!", "Tabellenblätter wählen", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                
                //get first selected item for standard mode
                else
                {
                    // A null selection means no row was picked, and the window stays open after
                    // the message.
                    if (list.SelectedItem != null)
                    {
                        SelectedItem = (ExcelSheetNameWithIndex)list.SelectedItem;
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Bitte wählen Sie zuerst das Tabellenblatt das importiert werden soll!", "Tabellenblatt wählen", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                
            }
            catch(Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Auswählen des Tabellenblattes bzw. der Tabellenblätter", ex);
            }
        }

        private void buttonAbort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //cancel operation
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Abbrechen des Vorgangs", ex);
            }
        }

    }
}
