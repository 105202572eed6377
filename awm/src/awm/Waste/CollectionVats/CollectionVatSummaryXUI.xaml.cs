/*
 * Window that summarises bins by fraction, emptyings per year and volume. The constructor counts
 * the bins into BinGroup entries in mapping and builds one tab per fraction, with one
 * BinGroupPanelXUI per distinct volume. The export writes the same groups to an Excel file, adding
 * a total row per fraction. Both read mapping, which is filled once in the constructor.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Serialization;
using Zalnetec.Library.Visuals;
using Zalnetec.ResultObjects;
using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
    public partial class CollectionVatSummaryXUI : System.Windows.Window
    {
        /// <summary>
        /// Maps each fraction to its BinGroups; within one fraction, each pair of emptyings per
        /// year and volume appears once.
        /// </summary>
        private Dictionary<Fraction, List<BinGroup>> mapping = new Dictionary<Fraction, List<BinGroup>>();

        public CollectionVatSummaryXUI(IEnumerable<CollectionVat> bins)
        {
            InitializeComponent();

            // Placeholder shared by all bins without a fraction, so they are counted under one
            // key.
            Fraction noFraction = new Fraction { Name = "Keine Fraktion" };

            foreach (var bin in bins)
            {
                var fraction = bin.Fraction ?? noFraction;
                if (!mapping.ContainsKey(fraction))
                {
                    mapping.Add(fraction, new List<BinGroup>());
                }
                // Looks up the group for this frequency and volume: three 120 bins emptied 26
                // times a year and one emptied 52 times give groups (26, 120) with Count 3 and
                // (52, 120) with Count 1.
                var group = mapping[fraction].Where(g => g.CollectionsPerYear == bin.CollectionsPerYear && g.Volume == bin.Volume).FirstOrDefault();
                if (group == null)
                {
                    group = new BinGroup { CollectionsPerYear = bin.CollectionsPerYear, Volume = bin.Volume, Count = 0, Fraction = fraction };
                    mapping[fraction].Add(group);
                }
                group.Count++;
            }

            // Tabs follow the dictionary's enumeration order, while the export sorts fractions by
            // name.
            foreach (var fraction in mapping.Keys)
            {
                TabItem ti = new TabItem();
                ti.Header = fraction.Name;
                tabs.Items.Add(ti);

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Vertical;
                ScrollViewer sv = new ScrollViewer();
                sv.Content = sp;
                ti.Content = sv;

                // Volumes run in ascending order, and each panel gets all groups of its volume, so
                // the example above yields one panel for 120 that shows both frequencies.
                foreach (var volume in mapping[fraction].Select(b => b.Volume).Distinct().OrderBy(v => v))
                {
                    BinGroupPanelXUI panel = new BinGroupPanelXUI(mapping[fraction].Where(b => b.Volume == volume).ToList());
                    sp.Children.Add(panel);
                }
            }
        }

        private void buttonExport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
                saveDialog.FileName = "Behälterzusammenfassung.xlsx";
                saveDialog.Filter = "Excel-Datei|*.xlsx";

                // Writes nothing when the dialog is cancelled; a null dialog result counts as
                // false.
                if (saveDialog.ShowDialog().GetValueOrDefault())
                {
                    // Columns are added by name only, so every cell holds text.
                    var result = new System.Data.DataTable();
                    result.Columns.Add("Fraktion");
                    result.Columns.Add("Volumen");
                    result.Columns.Add("Leerungen pro Jahr");
                    result.Columns.Add("Anzahl");
                    result.Columns.Add("Volumen/Jahr");
                    result.Columns.Add("Volumen/Woche");

                    foreach (var fraction in mapping.Keys.OrderBy(x => x.Name))
                    {
                        int totalNumberOfBins = 0;
                        int totalNumberOfYearlyVolume = 0;
                        int totalNumberOfWeeklyVolume = 0;

                        // One row per group, sorted by volume and then by emptyings per year.
                        foreach (var bingroup in mapping[fraction].OrderBy(x => x.Volume).ThenBy(x => x.CollectionsPerYear))
                        {
                            var row = result.NewRow();
                            result.Rows.Add(row);
                            row["Fraktion"] = fraction.Name;
                            row["Volumen"] = bingroup.Volume;
                            row["Leerungen pro Jahr"] = bingroup.CollectionsPerYear;
                            row["Anzahl"] = bingroup.Count;
                            row["Volumen/Jahr"] = bingroup.TotalVolume;
                            row["Volumen/Woche"] = bingroup.WeeklyVolume;

                            totalNumberOfBins += bingroup.Count;
                            totalNumberOfYearlyVolume += bingroup.TotalVolume;
                            totalNumberOfWeeklyVolume += bingroup.WeeklyVolume;
                        }

                        // The total row leaves the fraction, volume and frequency cells empty, and
                        // its sums cover only this fraction.
                        var totalRow = result.NewRow();
                        result.Rows.Add(totalRow);
                        totalRow["Anzahl"] = totalNumberOfBins;
                        totalRow["Volumen/Jahr"] = totalNumberOfYearlyVolume;
                        totalRow["Volumen/Woche"] = totalNumberOfWeeklyVolume;

                        // A blank row separates one fraction's block from the next.
                        var emptyRow = result.NewRow();
                        result.Rows.Add(emptyRow);
                    }

                    // Writes the table to the chosen file under the sheet name
                    // Behälterzusammenfassung.
                    new DataTableExcelSerializer().Write(result, saveDialog.FileName, 0, "Behälterzusammenfassung");
                }
            }
            catch (System.Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
