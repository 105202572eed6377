/*
 * Turns a set of collection vats into an Excel bin inventory. The window reads its checkboxes into
 * a BinInventoryExportSettings, asks for a target file and hands the vats to
 * BinInventoryService.Export. Export groups the vats by fraction, volume and collections per year
 * and writes one row per group, sorted by that key. When the fraction changes it can add a sum
 * row, and it always adds an empty row between fractions. It then writes the table through
 * DataTableExcelSerializer.
 */
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Logging;
using Zalnetec.Library.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zalnetec.Library.Serialization;
using ClosedXML.Excel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace zalnetec.awm.Waste.CollectionVats.Serialization
{
    /// <summary>
    /// Column switches for the export; each flag adds one optional column to the table, except
    /// ShowSumRow, which turns the per-fraction subtotal rows on or off.
    /// </summary>
    public class BinInventoryExportSettings
    {
        public bool ShowCount { get; set; }
        public bool ShowVolume { get; set; }
        public bool ShowTotalVolume { get; set; }
        public bool ShowCollectionsPerYear { get; set; }
        public bool ShowCountCollectionPoints { get; set; }
        public bool ShowTotalVolumePerYear { get; set; }
        public bool ShowSumRow { get; set; }
    }

    /// <summary>
    /// Interaction logic for BinInventoryExportXUI.xaml
    /// </summary>
    public partial class BinInventoryExportXUI : Window
    {
        /// <summary>
        /// Vats to export, set by the constructor; the click handler passes them on unchanged.
        /// </summary>
        public IReadOnlyCollection<CollectionVat> bins { get; set; }

        public BinInventoryExportXUI(IReadOnlyCollection<CollectionVat> collectionVats)
        {
            InitializeComponent();
            bins = collectionVats;
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A checkbox in the indeterminate (null) state counts as unchecked through
                // GetValueOrDefault.
                var exportSettings = new BinInventoryExportSettings
                {
                    ShowCount = cbCount.IsChecked.GetValueOrDefault(),
                    ShowVolume = cbVolume.IsChecked.GetValueOrDefault(),
                    ShowTotalVolume = cbTotalVolume.IsChecked.GetValueOrDefault(),
                    ShowCollectionsPerYear = cbCollectionsPerYear.IsChecked.GetValueOrDefault(),
                    ShowCountCollectionPoints = cbCountCollectionPoints.IsChecked.GetValueOrDefault(),
                    ShowTotalVolumePerYear = cbTotalVolumePerYear.IsChecked.GetValueOrDefault(),
                    ShowSumRow = cbSumRow.IsChecked.GetValueOrDefault()
                };

                // The window closes before the save dialog opens; the settings and the bins were
                // read beforehand, so the export still works after closing.
                Close();

                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = "Behälterinventar.xlsx";
                dlg.Filter = "Excel-Datei|*.xlsx";

                // A cancelled or dismissed dialog returns false or null, and then nothing is
                // written or opened.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    var binInventoryService = new BinInventoryService();
                    binInventoryService.Export(dlg.FileName, bins, exportSettings);
                    // Opens the new file with the program the shell associates with .xlsx.
                    System.Diagnostics.Process.Start(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure in building, writing or opening the file is shown to the user here
                // instead of being thrown further.
                ExceptionXUI.Show("Fehler beim Exportieren des Behälterinventars", ex);
            }
        }
    }

    public class BinInventoryService
    {
        /// <summary>
        /// Only the "Behältertyp" column is always present; every other column exists only if its
        /// flag is set, so each cell write below checks the same flag as the column creation.
        /// </summary>
        public void Export(string filename, IReadOnlyCollection<CollectionVat> bins, BinInventoryExportSettings exportSettings)
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Behältertyp");
            if (exportSettings.ShowCount)
                table.Columns.Add("Anzahl");
            if (exportSettings.ShowVolume)
                table.Columns.Add("Volumen");
            if (exportSettings.ShowTotalVolume)
                table.Columns.Add("Gesamtvolumen");
            if (exportSettings.ShowCollectionsPerYear)
                table.Columns.Add("Leerungen pro Jahr");
            if (exportSettings.ShowCountCollectionPoints)
                table.Columns.Add("Anzahl Liegenschaften");
            if (exportSettings.ShowTotalVolumePerYear)
                table.Columns.Add("Gesamtvolumen pro Jahr");

            // Groups are found by a linear search over the list, so time grows with bins times
            // groups.
            var groups = new List<BinInventoryGroup>();
            var binsList = bins.ToList();
            // Distinct collection points of the given bins, used to count for each group how many
            // points hold a matching vat.
            var vatCollectionPoints = bins.Select(b => b.CollectionPoint).Distinct().ToList();

            foreach (var bin in binsList)
            {
                var existingGroup = groups.FirstOrDefault(g =>
                    g.Fraction == bin.Fraction &&
                    g.Volume == bin.Volume &&
                    g.CollectionsPerYear == bin.CollectionsPerYear);

                if (existingGroup == null)
                {
                    // CountCollectionPoints is computed once, when a group is first seen. It
                    // counts collection points whose Vats contain any vat with the same
                    // collections, volume and fraction, even if a point holds several such vats.
                    existingGroup = new BinInventoryGroup
                    {
                        Fraction = bin.Fraction,
                        Volume = bin.Volume,
                        CollectionsPerYear = bin.CollectionsPerYear,
                        CountCollectionPoints = vatCollectionPoints.Count(cp =>
                            cp.Vats.Any(v =>
                                v.CollectionsPerYear == bin.CollectionsPerYear &&
                                v.Volume == bin.Volume &&
                                v.Fraction == bin.Fraction))
                    };
                    groups.Add(existingGroup);
                }

                // A new group starts at zero and is counted here too, so Count is never below one.
                existingGroup.Count++;

            }

            // Its starting value is never compared, because the check below also needs at least
            // one row in the table.
            var lastFraction = default(Fraction);
            var sumCount = 0;
            var sumTotalVolume = 0;
            var sumTotalVolumePerYear = 0;

            foreach (var group in groups.OrderBy(g => g.Fraction).ThenBy(g => g.Volume).ThenBy(g => g.CollectionsPerYear))
            {
                // Example: groups A/120, A/240, B/240 give rows A/120, A/240, Summe A, empty row,
                // B/240, Summe B. The empty row is added even when ShowSumRow is off.
                if (table.Rows.Count > 0 && lastFraction != group.Fraction)
                {
                    CreateSumRow(table, sumCount, sumTotalVolume, sumTotalVolumePerYear, exportSettings);

                    sumCount = 0;
                    sumTotalVolume = 0;
                    sumTotalVolumePerYear = 0;

                    var emptyRow = table.NewRow();
                    table.Rows.Add(emptyRow);
                }

                var row = table.NewRow();
                // Label is the fraction text followed by the volume.
                row["Behältertyp"] = string.Format("{0} {1}", group.Fraction.ToStringIfNotNull(), group.Volume);
                if (exportSettings.ShowCount)
                    row["Anzahl"] = group.Count;
                if (exportSettings.ShowVolume)
                    row["Volumen"] = group.Volume;
                if (exportSettings.ShowTotalVolume)
                    row["Gesamtvolumen"] = group.TotalVolume;
                if (exportSettings.ShowCollectionsPerYear)
                    row["Leerungen pro Jahr"] = group.CollectionsPerYear;
                if (exportSettings.ShowCountCollectionPoints)
                    row["Anzahl Liegenschaften"] = group.CountCollectionPoints;
                if (exportSettings.ShowTotalVolumePerYear)
                    row["Gesamtvolumen pro Jahr"] = group.TotalVolumePerYear;

                table.Rows.Add(row);

                lastFraction = group.Fraction;
                sumCount += group.Count;
                sumTotalVolume += group.TotalVolume;
                sumTotalVolumePerYear += group.TotalVolumePerYear;
            }

            // Every group has a count of at least one, so this is false only when there were no
            // bins, and then the table keeps just its header.
            if (sumCount > 0)
            {
                CreateSumRow(table, sumCount, sumTotalVolume, sumTotalVolumePerYear, exportSettings);
            }

            DataTableExcelSerializer dataTableExcelSerializer = new DataTableExcelSerializer();
            dataTableExcelSerializer.Write(table, filename, 0, "Behälterinventar");
        }

        /// <summary>
        /// Adds no row unless ShowSumRow is set. Only count, total volume and total volume per year
        /// are summed; the other cells of the row stay empty.
        /// </summary>
        private static void CreateSumRow(System.Data.DataTable table, int sumCount, int sumTotalVolume, int sumTotalVolumePerYear, BinInventoryExportSettings exportSettings)
        {
            if (exportSettings.ShowSumRow)
            {
                var row = table.NewRow();
                row["Behältertyp"] = "Summe";
                if (exportSettings.ShowCount)
                    row["Anzahl"] = sumCount;
                if (exportSettings.ShowTotalVolume)
                    row["Gesamtvolumen"] = sumTotalVolume;
                if (exportSettings.ShowTotalVolumePerYear)
                    row["Gesamtvolumen pro Jahr"] = sumTotalVolumePerYear;

                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Aggregate for one key of fraction, volume and collections per year.
        /// </summary>
        public class BinInventoryGroup
        {
            public Fraction Fraction { get; set; }
            public int Volume { get; set; }
            public int Count { get; set; }
            public int CollectionsPerYear { get; set; }
            /// <summary>
            /// Example: 3 bins of 240 give 720.
            /// </summary>
            public int TotalVolume => Count * Volume;
            public int CountCollectionPoints { get; set; }
            /// <summary>
            /// Example: 720 with 26 collections per year gives 18720; the product uses int
            /// arithmetic.
            /// </summary>
            public int TotalVolumePerYear => TotalVolume * CollectionsPerYear;
        }
    }
}
