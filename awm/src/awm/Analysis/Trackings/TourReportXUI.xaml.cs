/*
 * Lets the user pick a date range and a fraction, then writes a tour report as a CSV file to a
 * path the user chooses. The constructor preselects the current month and the first fraction. The
 * export handler asks for the target file first and then checks the inputs through ErrorService.
 * Only when no errors are recorded does it pass the resources, fraction, range and path to
 * TrackingOverviewExporter. A positive count returned by the exporter opens the file; otherwise a
 * message says nothing was found, and the window closes in both cases.
 */
using zalnetec.awm.Transport.Trackings.Serialization;
using zalnetec.awm.Waste;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Analysis.Trackings
{
    public partial class TourReportXUI : Window
    {
        #region Konstruktor

        public TourReportXUI()
        {
            InitializeComponent();
            datePickerFrom.SelectedDate = DateTimeHelper.GetThisMonthsBegin();
            datePickerTo.SelectedDate = DateTimeHelper.GetThisMonthsEnd();

            // The combo box lists every Fraction from the shared resources, and index 0 is
            // selected only when items exist, so an empty list never gets an out-of-range
            // selection.
            cmbFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
            if (cmbFraction.Items.Count > 0)
            {
                cmbFraction.SelectedIndex = 0;
            }
        }

        #endregion

        #region Methoden

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog();
                dialog.Title = "Tourenauswertung exportieren";
                dialog.Filter = "CSV-Datei|*.csv";
                dialog.DefaultExt = "csv";
                dialog.AddExtension = true;
                dialog.FileName = "Tourenauswertung.csv";
                // ShowDialog returns a nullable bool, so a cancelled or dismissed dialog yields
                // false and the handler does nothing further.
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // Errors from an earlier attempt are cleared first; otherwise they would block
                    // this export even after the fields were corrected.
                    ErrorService.Clear(this);

                    // Pflichtfelder abprüfen
                    DateTime from = DateTime.Now;
                    // The Now values are read only when a picker is empty, and in that case an
                    // error is recorded, so the export never runs with them.
                    DateTime to = DateTime.Now;
                    if (!datePickerFrom.SelectedDate.HasValue)
                    {
                        ErrorService.Add(this, datePickerFrom, "Sie müssen ein Startdatum angeben.");
                    }
                    else
                    {
                        from = datePickerFrom.SelectedDate.Value;
                    }
                    if (!datePickerTo.SelectedDate.HasValue)
                    {
                        ErrorService.Add(this, datePickerTo, "Sie müssen ein Enddatum angeben.");
                    }
                    else
                    {
                        to = datePickerTo.SelectedDate.Value;
                    }

                    // The fraction stays null when nothing is selected or the item is not a
                    // Fraction, and it is passed on to the exporter unchanged.
                    Fraction fraction = null;
                    if (cmbFraction.SelectedItem != null)
                    {
                        fraction = cmbFraction.SelectedItem as Fraction;
                    }

                    // Startdatum kleiner Enddatum
                    if (datePickerFrom.SelectedDate != null)
                    {
                        if (datePickerTo.SelectedDate != null)
                        {
                            // The order check runs only when both dates exist. Equal dates pass
                            // because CompareTo must be greater than zero, and both pickers are
                            // marked so each field shows the problem.
                            if (from.CompareTo(to) > 0)
                            {
                                ErrorService.Add(this, datePickerTo, "Das Enddatum muss größer als das Beginndatum sein.");
                                ErrorService.Add(this, datePickerFrom, "Das Beginndatum muss kleiner als das Enddatum sein.");
                            }
                        }
                    }

                    if (!ErrorService.HasErrors(this))
                    {
                        var trackingOverview = new TrackingOverviewExporter();
                        // The end date is moved to the end of its day only after validation, so
                        // the order check above compares the dates exactly as picked.
                        to = to.GetEndOfDay();
                        if (trackingOverview.Export(Impl.Instance.Resources, fraction, from, to, dialog.FileName) > 0)
                        {
                            try
                            {
                                // The file is opened with its associated program, and a failure
                                // there is only logged, so the written export is kept and the
                                // window still closes.
                                Process.Start(new ProcessStartInfo(dialog.FileName));
                            }
                            catch (Exception ex)
                            {
                                this.GetLogger().Error(ex);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Es wurden keine Aufzeichnungen im angegebenen Zeitraum gefunden!", "Keine Aufzeichnungen gefunden", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }

                        // Both outcomes close the window, but validation errors skip this block
                        // and leave it open for correction.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the validation or the export is shown in the
                // error window, and this window stays open.
                ExceptionXUI.Show("Fehler beim Exportieren der Tourenübersicht", ex);
            }
        }

        private void txtFilename_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
    }
}
