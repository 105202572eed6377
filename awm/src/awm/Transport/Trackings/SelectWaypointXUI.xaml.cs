/*
 * Dialog that shows the given waypoints with their position in the tracking and the description of
 * their type. It closes as soon as the user selects a row and leaves that row's waypoint in
 * SelectedPoint as the result.
 */
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// Interaktionslogik für SelectWaypointXUI.xaml
    /// </summary>
    public partial class SelectWaypointXUI : Window
    {
        public SelectWaypointXUI(Tracking tracking, IEnumerable<TrackingWaypoint> points)
        {
            InitializeComponent();
            List<IndexedWaypoint> indexedWaypoints = new List<IndexedWaypoint>();
            foreach (TrackingWaypoint tp in points)
            {
                // The index is shifted by one, so the tracking's first point shows as 1.
                indexedWaypoints.Add(new IndexedWaypoint() { Index = tracking.IndexOf(tp) + 1,
                                                Point = tp,
                                                Type = tp.Type.GetDescription() });
            }
            list.ItemsSource = indexedWaypoints;
        }
        
        public TrackingWaypoint SelectedPoint
        {
            get
            {
                if(list.SelectedItem != null)
                {
                    // Every row is an IndexedWaypoint, so the cast yields the wrapped waypoint.
                    return (list.SelectedItem as IndexedWaypoint).Point;
                }
                else
                {
                    return null;
                }
            }
        }

        
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change ends the dialog with a true result, so the first click decides.
            this.DialogResult = true;
            Close();
        }

        public class IndexedWaypoint
        {
            public int Index { get; set; }
            public TrackingWaypoint Point { get; set; }
            public string Type { get; set; }
        }
    }
}
