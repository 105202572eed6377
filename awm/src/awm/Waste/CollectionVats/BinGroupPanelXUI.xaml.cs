/*
 * BinGroup describes one kind of bin: a fraction, a volume in liters, a number of bins and an
 * optional number of collections per year, and it derives yearly and weekly volumes from these.
 * BinGroupPanelXUI takes a list of such groups in its constructor and builds a table in its grid
 * in code. The table has a bold header row, one row per group sorted by volume and then by
 * collections per year, and a grey sum row. The totals add up the same per-group values that the
 * rows display. The table is built only from the constructor, so later changes to the list do not
 * appear on their own.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace zalnetec.awm.Waste.CollectionVats
{
    public class BinGroup
    {
        public Fraction Fraction { get; set; }
        public int Volume { get; set; }
        public int Count { get; set; }
        public int? CollectionsPerYear { get; set; }

        /// <summary>
        /// The yearly volume is volume times count times collections, and a missing
        /// CollectionsPerYear counts as zero, so that group adds nothing. Example: 240 liters × 3
        /// bins × 26 collections = 18720.
        /// </summary>
        public int TotalVolume
        {
            get { return Volume * Count * CollectionsPerYear.GetValueOrDefault(); }
        }

        /// <summary>
        /// The yearly product is divided by 52 weeks as a double and cast back to int, which cuts
        /// off the fraction. Example: 240 × 3 × 26 = 18720, and 18720 / 52 = 360 exactly. A group
        /// of 60 liters × 1 bin × 12 collections gives 720 / 52 = 13.85, which becomes 13.
        /// </summary>
        public int WeeklyVolume
        {
            get { return (int)((Volume * Count * CollectionsPerYear.GetValueOrDefault()) / 52d); }
        }

        /// <summary>
        /// Fraction.Name is read directly, so Fraction must be set before Name is used.
        /// </summary>
        public string Name
        {
            get { return String.Format("{0} {1} Liter", Fraction.Name, Volume); }
        }
    }

    /// <summary>
    /// Interaction logic for BinGroupPanelXUI.xaml
    /// </summary>
    public partial class BinGroupPanelXUI : UserControl
    {
        /// <summary>
        /// The caller's list, held by reference and read only while the table is built.
        /// </summary>
        private List<BinGroup> groups;

        public BinGroupPanelXUI(List<BinGroup> groups)
        {
            InitializeComponent();
            this.groups = groups;
            UpdateUI();
        }

        /// <summary>
        /// No row is set here, so the label stays in row 0, the header row.
        /// </summary>
        private void CreateAndAddHeaderLabel(string text, Grid grid, int column)
        {
            Label label = new Label();
            label.Content = text;
            label.Background = System.Windows.Media.Brushes.White;
            label.FontWeight = FontWeights.Bold;
            grid.Children.Add(label);
            label.SetValue(Grid.ColumnProperty, column);
        }

        private void UpdateUI()
        {
            // Rows and children are cleared so the table is always rebuilt from scratch. Column
            // definitions are left alone, and labels are placed in columns 0 to 5.
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30, GridUnitType.Pixel) });

            CreateAndAddHeaderLabel("Behälter", grid, 0);
            CreateAndAddHeaderLabel("Volumen", grid, 1);
            CreateAndAddHeaderLabel("Leerungen/Jahr", grid, 2);
            CreateAndAddHeaderLabel("Anzahl", grid, 3);
            CreateAndAddHeaderLabel("Volumen/Jahr", grid, 4);
            CreateAndAddHeaderLabel("Volumen/Woche", grid, 5);

            // i is the grid row for the next label. It starts at 1, below the header, and after
            // the loop it equals the number of groups plus 1, which is where the sum row goes.
            int i = 1;
            int sumTotalVolume = 0;
            int sumCount = 0;
            int sumWeeklyVolume = 0;

            // The sort only decides the display order and leaves the caller's list unchanged. With
            // the default comparer for nullable ints, groups without CollectionsPerYear come
            // before those with a value at the same volume.
            foreach (BinGroup group in groups.OrderBy(g => g.Volume).ThenBy(g => g.CollectionsPerYear))
            {
                RowDefinition rowDef = new RowDefinition() { Height = new GridLength(30, GridUnitType.Pixel) };
                grid.RowDefinitions.Add(rowDef);

                Label labelName = new Label();
                labelName.Content = group.Name;

                Label labelVolume = new Label();
                labelVolume.Content = group.Volume.ToString();

                Label labelCollectionsPerYear = new Label();
                // A missing value is shown as "0 x", which matches the zero used in TotalVolume
                // and WeeklyVolume.
                labelCollectionsPerYear.Content = group.CollectionsPerYear.GetValueOrDefault().ToString() + " x";

                Label labelCount = new Label();
                // "N0" uses the current culture's group separator and shows no decimals.
                labelCount.Content = group.Count.ToString("N0");

                Label labelTotalVolume = new Label();
                labelTotalVolume.Content = group.TotalVolume.ToString("N0");

                Label labelWeeklyVolume = new Label();
                labelWeeklyVolume.Content = group.WeeklyVolume.ToString("N0");

                grid.Children.Add(labelName);
                grid.Children.Add(labelVolume);
                grid.Children.Add(labelCollectionsPerYear);
                grid.Children.Add(labelCount);
                grid.Children.Add(labelTotalVolume);
                grid.Children.Add(labelWeeklyVolume);

                labelName.SetValue(Grid.ColumnProperty, 0);
                labelVolume.SetValue(Grid.ColumnProperty, 1);
                labelCollectionsPerYear.SetValue(Grid.ColumnProperty, 2);
                labelCount.SetValue(Grid.ColumnProperty, 3);
                labelTotalVolume.SetValue(Grid.ColumnProperty, 4);
                labelWeeklyVolume.SetValue(Grid.ColumnProperty, 5);

                labelName.SetValue(Grid.RowProperty, i);
                labelVolume.SetValue(Grid.RowProperty, i);
                labelCollectionsPerYear.SetValue(Grid.RowProperty, i);
                labelCount.SetValue(Grid.RowProperty, i);
                labelTotalVolume.SetValue(Grid.RowProperty, i);
                labelWeeklyVolume.SetValue(Grid.RowProperty, i);
                i++;

                // The weekly sum adds values that were already cut off, so it can come out lower
                // than the summed yearly volume divided by 52. Example: two groups of 720 per year
                // give 13 + 13 = 26, while 1440 / 52 gives 27.
                sumTotalVolume += group.TotalVolume;
                sumCount += group.Count;
                sumWeeklyVolume += group.WeeklyVolume;
            }

            // With an empty list, i is still 1, so the sum row sits right under the header and
            // shows zeros.
            RowDefinition rowDef2 = new RowDefinition() { Height = new GridLength(30, GridUnitType.Pixel) };
            grid.RowDefinitions.Add(rowDef2);

            Label labelTotal = new Label();
            labelTotal.Background = System.Windows.Media.Brushes.LightGray;
            labelTotal.FontWeight = FontWeights.Bold;
            labelTotal.Content = "Summe";
            grid.Children.Add(labelTotal);
            labelTotal.SetValue(Grid.RowProperty, i);
            labelTotal.SetValue(Grid.ColumnProperty, 0);
            // The "Summe" label spans columns 0 to 2 because name, volume and collections have no
            // total. The totals for count, yearly volume and weekly volume follow in columns 3 to
            // 5.
            labelTotal.SetValue(Grid.ColumnSpanProperty, 3);

            Label labelTotalCount = new Label();
            labelTotalCount.Background = System.Windows.Media.Brushes.LightGray;
            labelTotalCount.FontWeight = FontWeights.Bold;
            labelTotalCount.Content = sumCount.ToString("N0");
            grid.Children.Add(labelTotalCount);
            labelTotalCount.SetValue(Grid.RowProperty, i);
            labelTotalCount.SetValue(Grid.ColumnProperty, 3);

            Label labelTotalTotalVolume = new Label();
            labelTotalTotalVolume.Background = System.Windows.Media.Brushes.LightGray;
            labelTotalTotalVolume.FontWeight = FontWeights.Bold;
            labelTotalTotalVolume.Content = sumTotalVolume.ToString("N0");
            grid.Children.Add(labelTotalTotalVolume);
            labelTotalTotalVolume.SetValue(Grid.RowProperty, i);
            labelTotalTotalVolume.SetValue(Grid.ColumnProperty, 4);

            Label labelTotalWeeklyVolume = new Label();
            labelTotalWeeklyVolume.Background = System.Windows.Media.Brushes.LightGray;
            labelTotalWeeklyVolume.FontWeight = FontWeights.Bold;
            labelTotalWeeklyVolume.Content = sumWeeklyVolume.ToString("N0");
            grid.Children.Add(labelTotalWeeklyVolume);
            labelTotalWeeklyVolume.SetValue(Grid.RowProperty, i);
            labelTotalWeeklyVolume.SetValue(Grid.ColumnProperty, 5);
        }
    }
}
