/*
 * Shows a histogram of how long a tracking stayed at its waypoints, together with the overall
 * average. On load it computes the per-waypoint durations with the configured search radius. It
 * then keeps only positive durations in seconds, sorts them into fixed classes and displays the
 * resulting Histogram object. The size handler is attached only after this and redraws the
 * histogram whenever the window is resized.
 */
using zalnetec.awm.Configuration;
using zalnetec.awm.Transport.Trackings;
using Zalnetec.Library.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Analysis.Trackings
{
    public partial class TrackingStopDurationsXUI : Window
    {
        #region Felder

        private Tracking tracking;

        #endregion





        #region Konstruktor

        public TrackingStopDurationsXUI(Tracking tracking)
        {
            InitializeComponent();
            this.tracking = tracking;
        }

        #endregion

        #region Methoden

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The durations are read from the waypoints right after this call, so it has to run
            // first.
            TrackingHelper.CalculateWaypointDurations(tracking, PrisatraLibraryConfiguration.Instance.Analysis.SearchRadiusForWaypointDurationCalculation);

            // Waypoints with zero or negative duration are left out, so they affect neither the
            // classes nor the average.
            var list = tracking.Where(wp => wp.Duration.Ticks > 0).Select(wp => wp.Duration.TotalSeconds).ToList();
            // Klassenbildung der Haltedauern in Sekunden
            var classes = new List<System.Tuple<double, double>>() {
                new System.Tuple<double,double>(0, 5),
                new System.Tuple<double,double>(5, 10),
                new System.Tuple<double,double>(10, 15),
                new System.Tuple<double,double>(15, 20),
                new System.Tuple<double,double>(20, 30),
                new System.Tuple<double,double>(30, 60),
                new System.Tuple<double,double>(60, 90),
                new System.Tuple<double,double>(90, 120),
                new System.Tuple<double,double>(120, System.Double.MaxValue) };
            // The class bounds are in seconds, and the last class is open-ended up to
            // Double.MaxValue. Whether a boundary value such as 5 falls into the lower or the
            // upper class is decided inside CreateFrom.
            Statistics.Histogram h = Statistics.Histogram.CreateFrom(list, classes, "Sek");
            histogram.SelectedObject = h;
            lblAverage.Content = string.Format("Durchschnittswert insgesamt: {0} {1}", h.GetTotalAverage().ToInvariantString(2), h.Unit);

            // The handler is attached here so that resizes before the histogram is filled do not
            // call UpdateHistogram.
            this.SizeChanged += TrackingStopDurationsXUI_SizeChanged;
        }

        private void TrackingStopDurationsXUI_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            histogram.UpdateHistogram();
        }
        #endregion
    }
}
