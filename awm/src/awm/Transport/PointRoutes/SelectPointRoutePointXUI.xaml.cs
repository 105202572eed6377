/*
 * Shows a dialog that lists given points of a route so the user can pick one. Each point is
 * wrapped with its 1-based position in the route, its type description and its collection
 * sequence. Selecting any row closes the dialog with a DialogResult of true, and the caller then
 * reads SelectedPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zalnetec.Library.Data;
using System.Collections;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Transport.Trackings;

namespace zalnetec.awm.Transport.PointRoutes
{
    /// <summary>
    /// Interaktionslogik für SelectPointRoutePointXUI.xaml
    /// </summary>
    public partial class SelectPointRoutePointXUI : Window
    {
        public PointRoutePoint SelectedPoint
        {
            get 
            {
                // Null when the dialog closed without a selection.
                if (list.SelectedItem != null)
                {
                    return (list.SelectedItem as IndexedPointRoutePoint).Point;
                }
                else
                {
                    return null;
                }
            }
        }

        public SelectPointRoutePointXUI(PointRoute route, IEnumerable<PointRoutePoint> points)
        {
            InitializeComponent();

            List<IndexedPointRoutePoint> indexedPoints = new List<IndexedPointRoutePoint>();
            PointRoutePoint prp;
            for (int i = 0; i < points.Count(); i++)
            {
                prp = points.ElementAt(i);
                // Index is the route position plus one, so the route's first point shows as 1. A
                // negative CollectionSequence is stored as null.
                indexedPoints.Add(new IndexedPointRoutePoint()
                {
                    Index = route.IndexOf(prp) + 1,
                    Point = prp,
                    Type =  prp.Type.GetDescription(),
                    CollectionIndex = prp.CollectionSequence < 0 ? (int?)null : prp.CollectionSequence
                });
            }

            list.ItemsSource = indexedPoints;
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change ends the dialog, so a single click picks the point.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Row model for the list; Point holds the wrapped route point that SelectedPoint returns.
        /// </summary>
        public class IndexedPointRoutePoint
        {
            public int Index { get; set; }
            public int? CollectionIndex { get; set; }
            public PointRoutePoint Point { get; set; }
            public String Type { get; set;  }
        }
    }
}
