/*
 * Holds a city, a district and a list of collection points, and raises a change notification
 * through OnPropertyChanged each time one of them is assigned.
 */
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Data;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering
{
	public class ClusterAddressInfo : PropertyChangedNotifier
	{
		private string city = "";
		public string City
		{
			get => city;
			set
			{
				city = value;
				OnPropertyChanged("City");
			}
		}

		private string district = "";
		public string District
		{
			get => district;
			set
			{
				district = value;
				OnPropertyChanged("District");
			}
		}

		private List<CollectionPoint> collectionPoints = new List<CollectionPoint>();
		public List<CollectionPoint> CollectionPoints
		{
			get => collectionPoints;
			set
			{
				// Only replacing the whole list notifies; adding to or removing from the returned
				// list raises nothing here.
				collectionPoints = value;
				OnPropertyChanged("CollectionPoints");
			}
		}
	}
}
