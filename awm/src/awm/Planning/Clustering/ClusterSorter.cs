/*
 * Orders Cluster objects when a data grid column is sorted. The sorter is built with a direction
 * and the clicked column, and each comparison switches on that column's header text to choose
 * which Cluster field to compare. Tour and group names are compared as strings in the chosen
 * direction, while the "#" column compares sequence numbers without consulting Direction. Any
 * other header reports every pair as equal.
 */
using Zalnetec.Library.Data;
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.Windows.Controls;
using System.Windows;

namespace zalnetec.awm.Planning.Clustering
{
    public class ClusterSorter : IComparer
    {
        public ClusterSorter(ListSortDirection direction, DataGridColumn column)
        {
            Direction = direction;
            Column = column;
        }

        public ListSortDirection Direction { get; private set; }
        public DataGridColumn Column { get; private set; }

        /// <summary>
        /// Swapping the operands for descending turns the ordinary string result around, so "A"
        /// against "B" is negative when ascending and positive when descending.
        /// </summary>
        private int StringCompare(string s1, string s2)
        {
            if (Direction == ListSortDirection.Ascending)
                return s1.CompareTo(s2);
            else
                return s2.CompareTo(s1);
        }

        int IComparer.Compare(object X, object Y)
        {
            // The header must be a string and both items must be Cluster instances, or the casts
            // throw.
            switch((string)Column.Header)
            {
                case "Tour":
                    {
                        var s1 = ((Cluster)X).Name;
                        var s2 = ((Cluster)Y).Name;
                        return StringCompare(s1, s2);
                    }
                case "Gruppe":
                    {
                        var s1 = ((Cluster)X).GroupName;
                        var s2 = ((Cluster)Y).GroupName;
                        return StringCompare(s1, s2);
                    }
                case "#":
                    {
                        var a = ((Cluster)X).SequenceNumber;
                        var b = ((Cluster)Y).SequenceNumber;
                        return a.CompareTo(b);
                    }
            }
            // Unknown headers return 0, so the sort leaves those items in no particular order.
            return 0;
        }
    }
}
