/*
 * Draws a Histogram as a bar chart in a grid named histogram. Each class gets one column holding
 * three rows: the count label, the bar and the range label. Setting SelectedObject and resizing
 * the control both trigger a full redraw from scratch. Bar heights are scaled so the fullest class
 * reaches 95% of the grid's current height. Unclassified values are not drawn.
 */
namespace zalnetec.awm.Analysis.Statistics
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaktionslogik für HistogramXUI.xaml
    /// </summary>
    public partial class HistogramXUI : UserControl
    {
        private Histogram selectedObject;

        public HistogramXUI()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Assigning a value redraws immediately; assigning null just clears the chart.
        /// </summary>
        public Histogram SelectedObject
        {
            get { return this.selectedObject; }
            set
            {
                this.selectedObject = value;
                this.UpdateHistogram();
            }
        }

        /// <summary>
        /// Drawing is skipped entirely when the named grid is not available. Otherwise every
        /// earlier child and column is removed first, so repeated calls never stack old bars.
        /// </summary>
        public void UpdateHistogram()
        {
            if (this.histogram != null)
            {
                this.histogram.Children.Clear();
                this.histogram.ColumnDefinitions.Clear();

                if (this.selectedObject == null || !this.selectedObject.ClassValues.Any())
                {
                    return;
                }

                // Each added column gets the same star weight, so the classes share the width
                // equally.
                var columns = this.selectedObject.ClassValues.Count() + 1;
                var columnWidth = 1.0 / columns;
                var totalHeight = this.histogram.ActualHeight * 0.95;
                double maxCounter = this.selectedObject.ClassValues.Max(hcv => hcv.Values.Count);
                // Pixels per counted value. With ActualHeight 200 and a largest class of 19
                // values, totalHeight is 190 and countUnit is 10, so a class with 5 values gets a
                // 50-pixel bar.
                var countUnit = totalHeight / maxCounter;

                var colCounter = 0;
                foreach (var histogrammClass in this.selectedObject.ClassValues)
                {
                    this.histogram.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(columnWidth, GridUnitType.Star) });

                    Label countLabel = new Label();
                    countLabel.Content = histogrammClass.Values.Count;
                    countLabel.FontWeight = FontWeights.Bold;
                    countLabel.Foreground = Brushes.Black;
                    countLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    this.histogram.Children.Add(countLabel);
                    countLabel.SetValue(Grid.ColumnProperty, colCounter);

                    var rec = new Rectangle();
                    rec.Fill = Brushes.Gray;
                    rec.Margin = new Thickness(2);
                    rec.Height = (countUnit * histogrammClass.Values.Count);
                    // Bottom alignment makes bars grow upward from a common baseline.
                    rec.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    this.histogram.Children.Add(rec);
                    rec.SetValue(Grid.ColumnProperty, colCounter);
                    rec.SetValue(Grid.RowProperty, 1);

                    Label rangeLabel = new Label();
                    rangeLabel.Content = this.GetRangeLabel(histogrammClass.Class.Item1, histogrammClass.Class.Item2, this.selectedObject.Unit);
                    rangeLabel.FontWeight = FontWeights.Bold;
                    rangeLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    this.histogram.Children.Add(rangeLabel);
                    rangeLabel.SetValue(Grid.ColumnProperty, colCounter);
                    rangeLabel.SetValue(Grid.RowProperty, 2);

                    ++colCounter;
                }
            }
        }

        /// <summary>
        /// Open-ended bounds are either double.MinValue/MaxValue or an infinity. For example,
        /// (MinValue, 5, "km") gives "&lt;5km", (10, +Infinity, "km") gives "&gt;10km" and (2, 5,
        /// "km") gives "2-5km". When both ends are open, the label is "Min - Max" with no unit.
        /// </summary>
        private string GetRangeLabel(double lower, double upper, string unit)
        {
            var isLow = lower == double.MinValue || double.IsInfinity(lower);
            var isHigh = upper == double.MaxValue || double.IsInfinity(upper);

            string label = "";

            if (isLow)
            {
                if (isHigh)
                {
                    label = string.Format("Min - Max");
                }
                else
                {
                    label = string.Format("<{0}{1}", upper, unit);
                }
            }
            else
            {
                if (isHigh)
                {
                    label = string.Format(">{0}{1}", lower, unit);
                }
                else
                {
                    label = string.Format("{0}-{1}{2}", lower, upper, unit);
                }
            }

            return label;
        }

        /// <summary>
        /// Redraws on resize because bar heights depend on the grid's ActualHeight at drawing time.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateHistogram();
        }
    }
}
