/*
 * A WPF window that collects bin-generation settings for a set of collection points, checks them
 * and hands them to one BinGenerator, which then runs as a thread. The constructor wires the
 * generator's Finished and Aborted events and binds both the status bar and the DataContext to the
 * generator. The generate button checks four inputs in order, disables the window, copies the
 * settings onto the generator and starts it. The window is enabled again when the generator
 * reports Finished or Aborted.
 */
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Interaction logic for BinGeneratorXUI.xaml
    /// </summary>
    public partial class BinGeneratorXUI : Window
    {
        /// <summary>
        /// One generator serves the window's lifetime and is reused on every click, so settings
        /// from an earlier run stay on it unless overwritten.
        /// </summary>
        private readonly BinGenerator generator;

        public BinGeneratorXUI(IEnumerable<zalnetec.awm.Waste.CollectionPoints.CollectionPoint> points)
        {
            InitializeComponent();
            generator = new BinGenerator(){Points = points};
            generator.Finished += generator_Finished;
            generator.Aborted += generator_Aborted;
            // The status bar shows the generator's progress; its own abort dialog is off because
            // generator_Aborted shows the exception itself.
            statusbar.VerboseImplementation = generator;
            statusbar.ShowMessageBoxOnAborted = false;

            // set data context for easier data binding
            this.DataContext = generator;

            // so far only load all fractions, not in specific context of selected containers
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>(null);
        }

        /// <summary>
        /// The generator runs as a thread and may raise this event off the UI thread, so the UI
        /// work is marshalled through the Dispatcher.
        /// </summary>
        private void generator_Aborted(object sender, Exception data)
        {
            // need to execute on UI thread in order to not cause stupid binding errors
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsEnabled = true;
                    ExceptionXUI.Show("Fehler", data);
                }));
        }

        private void generator_Finished(object sender, string data)
        {
            // need to execute on UI thread in order to not cause stupid binding errors
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsEnabled = true;
                }));
        }

        /// <summary>
        /// The inputs are checked in a fixed order: count, fraction, volume, then collections per
        /// year. The first failure shows a message and returns before the generator is touched.
        /// TryParse rejects empty, non-numeric or out-of-range text such as "abc", but it accepts 0
        /// and negative numbers.
        /// </summary>
        private void buttonGenerate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int nrOfBins, volume, collectionsPerYear;
                if (!int.TryParse(txtNrOfBins.Text, out nrOfBins))
                {
                    MessageBox.Show("Die Anzahl an Behältern muss angegeben werden.", "Validierungsfehler", MessageBoxButton.OK);
                    return;
                }

                if (cmbFraction.SelectedItem == null)
                {
                    MessageBox.Show("Die Fraktion muss angegeben werden.", "Validierungsfehler", MessageBoxButton.OK);
                    return;
                }

                if (!int.TryParse(txtVolume.Text, out volume))
                {
                    MessageBox.Show("Das Volumen muss angegeben werden.", "Validierungsfehler", MessageBoxButton.OK);
                    return;
                }

                if (!int.TryParse(txtCollectionsPerYear.Text, out collectionsPerYear))
                {
                    MessageBox.Show("Die Anzahl an Leerungen pro Jahr muss angegeben werden.", "Validierungsfehler", MessageBoxButton.OK);
                    return;
                }

                this.Dispatcher.Invoke(new Action(() => {
                    this.IsEnabled = false;
                    generator.DoValidate = true; // Validate against selected service areas bounds
                 
                    generator.Count = nrOfBins;
                    generator.Volume = volume;
                    generator.CollectionsPerYear = collectionsPerYear;

                    generator.Fraction = (cmbFraction.SelectedItem as Fraction);
                    generator.BinGroup = txtBinGroup.Text;
                    generator.EveryCollectionPointNeedsAtLeastOneBin = cbAllPointsMustGetAVat.IsChecked.GetValueOrDefault();
                    generator.DontGenerateOnAlreadyEquippedPoints = cbDontGenerateOnAlreadyEquippedPoints.IsChecked.GetValueOrDefault();
                    generator.DontGenerateOnAlreadyDistributedPoints = cbDontGenerateOnAlreadyDistributedPoints.IsChecked.GetValueOrDefault();
                    // The filter is cleared first because the generator is reused; otherwise a
                    // group set on an earlier run would still apply after the box is unchecked.
                    generator.DontGenerateOnCollectionPointsWithBinGroup = null; // if not, resets filter!
                    if (cbDontGenerateBesidesBinsOfGroup.IsChecked.GetValueOrDefault())
                    {
                        generator.DontGenerateOnCollectionPointsWithBinGroup = txtBinGroupFilter.Text;
                    }

                    // The result arrives later through Finished or Aborted, and those handlers
                    // re-enable the window.
                    generator.ExecuteAsThread();
                    }));
            }
            catch (Exception ex)
            {
                // Only exceptions raised while setting up the run reach this handler.
                ExceptionXUI.Show("Fehler beim Generieren der Behälter", ex);
            }
        }

        /// <summary>
        /// Selecting all the text lets a typed value replace the old one.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

    }
}
