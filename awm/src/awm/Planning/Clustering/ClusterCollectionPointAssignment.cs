/*
 * Holds one collection point's assignment to a cluster plus the chosen interval numbers; setters
 * of Point, Cluster and SelectedIntervals pass old and new value to SetDirty and then raise change
 * notifications.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering
{
	/// <summary>
	/// Defines a assignment of one collectionpoint to a special clustering
	/// </summary>
	public class ClusterCollectionPointAssignment : StateObject
	{
		#region fields
		private zalnetec.awm.Waste.CollectionPoints.CollectionPoint point;
		private Cluster cluster;
		private List<int> selectedIntervals = new List<int>();
		private bool isPerfectMatch;
		#endregion

		#region properties

		public zalnetec.awm.Waste.CollectionPoints.CollectionPoint Point
		{
			get { return point; }
			set { SetDirty(point, value); point = value; OnPropertyChanged(nameof(Point)); }
		}

		public Cluster Cluster
		{
			get { return cluster; }
			set { SetDirty(cluster, value); cluster = value; OnPropertyChanged(nameof(Cluster)); }
		}

		public string SelectedIntervalsText
		{
			get { return selectedIntervals.ToStringList(';'); }
			// Parsing goes through the SelectedIntervals setter, so the text form and the list
			// stay one value.
			set { SelectedIntervals = value.ToIntList(); }
		}

		public IEnumerable<int> SelectedIntervals
		{
			get { return selectedIntervals; }
			// A null value keeps the old list, yet SetDirty and both notifications still run;
			// otherwise the input is copied into a new list.
			set { SetDirty(selectedIntervals, value); if (value != null) selectedIntervals = value.ToList(); OnPropertyChanged(nameof(SelectedIntervals)); OnPropertyChanged(nameof(SelectedIntervalsText)); }
		}

		public bool IsPerfectMatch { get => isPerfectMatch; set => isPerfectMatch = value; }

		#endregion
	}
}
