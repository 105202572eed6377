/*
 * Export dialog for a set of collection points that writes a CSV or Excel file through
 * CollectionPointSerializer. It offers the fractions found in the points' vats and lets the user
 * choose fractions, coordinate system and export options. The options are bound to the shared
 * export view in the library configuration, so choices made here persist on that configuration
 * object. The two checkbox handlers write the per-line or per-column fraction layout into the same
 * object.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Visuals;
using Zalnetec.Library;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Waste.CollectionPoints.Serialization
{
    /// <summary>
    /// Interaktionslogik für CollectionPointExportXUI.xaml
    /// </summary>
    public partial class CollectionPointExportXUI : Window
    {
        private IEnumerable<CollectionPoint> points;
        private IEnumerable<Fraction> fractionFilter;

        public CollectionPointExportXUI(IEnumerable<CollectionPoint> points, IReadOnlyCollection<Fraction> fractionFilter) {
            InitializeComponent();
            this.points = points;
            // fractionFilter must be non-null because Any() is called on it; an empty collection
            // means every offered fraction starts checked.
            this.fractionFilter = fractionFilter;
            this.cmbCoordinateSystem.ItemsSource = Enum.GetValues(typeof(CoordinateSystem));

            //Aus den Sammelstellen die Fraktionen ziehen
            this.listFractions.ItemsSource = points.SelectMany(p => p.Vats).Select(v => v.Fraction).Distinct();

            //Wenn ein Filter an den Dialog gegeben wird, dann werden nur diese Fraktionen ausgewählt und ansonsten einfach alle
            if (fractionFilter.Any())
                this.listFractions.SetItemsChecked(fractionFilter, true);
            else
                this.listFractions.SetAllItems(true);
            
            this.DataContext = PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView;
        }

        private void buttonExport_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The wait window is created up front but shown only after a file is chosen; the
            // finally block closes it on every path, including validation errors and a cancelled
            // save dialog.
            WaitXUI wait = WaitXUI.Create("Datei wird exportiert", this);

            try {
                // Both checks raise UserErrorException, which lands in the catch below, so the
                // dialog stays open and shows the message.
                if (!points.Any())
                    throw new UserErrorException("Sie müssen mindestens eine Sammelstelle für den Export auswählen!");

                if (listFractions.CheckedItems.Length == 0)
                    throw new UserErrorException("Sie müssen mindestens eine Fraktion auswählen!");

                //Exportdialog anzeigen
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "CSV-Datei (*.csv)|*.csv|Excel-Datei (*.xlsx)|*.xlsx";
                dialog.FileName = "Sammelstellenliste";

                //Exportieren, wenn Speicherort ausgewählt wurde
                if (dialog.ShowDialog() == true) {
                    wait.Show();

                    CollectionPointSerializer serializer = new CollectionPointSerializer(Impl.Instance.Resources);
                    var cpList = points.ToList();
                    var fractionList = this.listFractions.GetCheckedItems<Fraction>();
                    // The as-cast yields null if DataContext is not a
                    // CollectionPointExportOptions.
                    serializer.Write(cpList, dialog.FileName, fractionList, this.DataContext as CollectionPointExportOptions);
                }

                // Also reached when the save dialog is cancelled, so cancelling closes the export
                // window without writing anything.
                this.Close();
            }
            catch (Exception ex) {
                ExceptionXUI.Show("Fehler beim Exportieren der Sammelstellen", ex);
            }
            finally {
                wait.DoClose();
            }
        }

        private void ExportBins_Checked(object sender, RoutedEventArgs e)
        {
            // cbExportPerLine and cbExportPerColumn act as a pair: checking one selects its layout
            // and unchecking one selects the other, so the stored FractionExportType follows the
            // last toggled box.
            if (sender.Equals(this.cbExportPerLine))
                PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView.FractionExportType = FractionExportType.LinePerFraction;
            else if (sender.Equals(this.cbExportPerColumn))
                PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView.FractionExportType = FractionExportType.ColumnPerFraction;
        }

        private void ExportBins_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(this.cbExportPerLine))
                PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView.FractionExportType = FractionExportType.ColumnPerFraction;
            else if (sender.Equals(this.cbExportPerColumn))
                PrisatraLibraryConfiguration.Instance.CollectionPoints.CpExportView.FractionExportType = FractionExportType.LinePerFraction;
        }
    }
}
