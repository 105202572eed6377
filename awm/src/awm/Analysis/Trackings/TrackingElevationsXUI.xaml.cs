/*
 * Shows the altitude profile of one tracking as a line chart and offers two actions: copying
 * summary altitude statistics to the clipboard and changing the y-axis range. The constructor
 * builds a single LiveCharts line series from each waypoint's altitude. It exposes
 * SeriesCollection, Labels and YFormatter to bindings by making the window its own DataContext,
 * and it applies the stored axis bounds. The bounds live in static fields, so a range saved in one
 * window becomes the starting range of every window created later in the same process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Analysis.Trackings
{
    public partial class TrackingElevationsXUI : Window
    {
        #region Fields

        /// <summary>
        /// The tracking given to the constructor is enumerated as waypoints here and read again by
        /// the clipboard handler.
        /// </summary>
        private Tracking tracking;

        /// <summary>
        /// Minde. Höhe der y-Achse in m.
        /// </summary>
        private static int minimumYAxis = 400;

        /// <summary>
        /// Max. Höhe der y-Achse in m.
        /// </summary>
        private static int maximumYAxis = 700;

        private static readonly string MIN_ALTITUDE = "Minimale Höhe";
        private static readonly string MAX_ALTITUDE = "Maximale Höhe";
        private static readonly string MAX_ALTITUDE_DIFF = "Maximaler Höhenunterschied";
        private static readonly string SUM_ALTITUDE_UP = "Gesamte Höhenzunahme";
        private static readonly string SUM_ALTITUDE_DOWN = "Gesamte Höhenabnahme";

        #endregion Fields

        #region Properties

        public LiveCharts.SeriesCollection SeriesCollection { get; set; }
        public string[] Labels { get; set; }
        public Func<double, string> YFormatter { get; set; }

        #endregion Properties

        #region Methods

        public TrackingElevationsXUI(Tracking tracking)
        {
            InitializeComponent();

            // A waypoint without altitude becomes NaN rather than being dropped, so the series
            // keeps one point per waypoint and later points do not shift left.
            SeriesCollection = new LiveCharts.SeriesCollection
            {
                new LiveCharts.Wpf.LineSeries
                {
                    Title = "",
                    Values = new LiveCharts.ChartValues<double>(
                    tracking.Select(x => x.Altitude.GetValueOrDefault(Double.NaN))),
                },
            };

            Labels = new string[] { };
            YFormatter = value => value.ToString();
            // DataContext is set after the properties are filled, so the first binding pass
            // already finds the series, labels and formatter.
            DataContext = this;

            this.tracking = tracking;
            Title = "Höhenprofil " + this.tracking.Tour.Name;
            txtMaxHeight.Text = maximumYAxis.ToString();
            txtMinHeight.Text = minimumYAxis.ToString();
            chartYAxis.MinValue = minimumYAxis;
            chartYAxis.MaxValue = maximumYAxis;
        }

        /// <summary>
        /// Kopiert die Tour-Höhendaten in die Zwischenablage.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only waypoints with an altitude are used. If there are none, Min throws, and the
                // catch block below shows that error.
                var list = tracking.Where(x => x.Altitude.HasValue).Select(x => x.Altitude.Value).ToList();
                var min_height = list.Min();
                var max_height = list.Max();
                var max_height_diff = max_height - min_height;

                double sum_height_up = 0;
                double sum_height_down = 0;
                // Consecutive differences are summed by sign; for example, 500, 520, 510, 530
                // gives up = 40 and down = -10, so the down sum is zero or negative. A zero
                // difference goes to the down branch but adds nothing.
                for (int i = 1; i < list.Count; i++)
                {
                    var diff = list[i] - list[i - 1];
                    if (diff > 0)
                        sum_height_up += diff;
                    else
                        sum_height_down += diff;
                }

                var str = new System.Text.StringBuilder();
                // The single tab-separated line holds the name, minimum, maximum, difference, down
                // sum and up sum, with the down sum placed before the up sum.
                str.AppendLine($"{tracking.Tour.Name}\t{min_height}\t{max_height}\t{max_height_diff}\t{sum_height_down}\t{sum_height_up}");
                Clipboard.SetText(str.ToString());
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Kopieren der Höhendaten-Statistik", ex);
            }
        }

        /// <summary>
        /// Speichert die Höhenwerte für das Diagramm.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSaveDiagramSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new bounds are stored in the static fields before the chart is updated, so
                // windows opened later in the same process start with them.
                minimumYAxis = txtMinHeight.Text.ToInt();
                maximumYAxis = txtMaxHeight.Text.ToInt();
                chartYAxis.MinValue = minimumYAxis;
                chartYAxis.MaxValue = maximumYAxis;
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Konfigurieren des Höhendaten-Diagramms", ex);
            }
        }
        #endregion Methods
    }
}
