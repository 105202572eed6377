/*
 * Narrows a scenario's collection points in stages and adds the survivors to a cluster. The
 * optional tour, region, type, group and zone filters run first, then the city, district, street
 * and address lists, then the cluster's own admission check unless
 * AddPointsWithoutCheckingClusterCriteria is set. Scenario and Cluster must be set before Execute.
 * Validate checks them, but Execute does not call it. Execute reports progress, completion or the
 * caught exception through the Verbose events, so ExecuteAsThread callers learn the outcome only
 * from those events.
 */
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Planning.Tours;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace zalnetec.awm.Planning.Clustering.Assignment
{
	public class ClusterAssignmentByCollectionPoints : Verbose
	{
		public ClusterAssignmentByCollectionPoints() : base(false)
		{
			this.Tours = new List<Tour>();
			this.Regions = new List<GeographicRegion>();
			this.Streets = new List<string>();
			this.Districts = new List<string>();
			this.Cities = new List<string>();
			this.Addresses = new List<string>();
		}
		/// <summary>
		/// Same as the parameterless constructor, but it also sets the scenario to read points from
		/// and the cluster to add them to.
		/// </summary>
		public ClusterAssignmentByCollectionPoints(Scenario scenario, Cluster cluster) : base(false)
		{
			this.Scenario = scenario;
			this.Cluster = cluster;
			this.Tours = new List<Tour>();
			this.Regions = new List<GeographicRegion>();
			this.Streets = new List<string>();
			this.Districts = new List<string>();
			this.Cities = new List<string>();
			this.Addresses = new List<string>();
		}

		public Scenario Scenario { get; set; }
		/// <summary>
		/// When true, the final ClusterHelper.CanAdd check is skipped and every point that passed
		/// the filters is added.
		/// </summary>
		public bool AddPointsWithoutCheckingClusterCriteria { get; set; }
		public Cluster Cluster { get; set; }
		public List<string> Streets { get; set; }
		public List<string> Cities { get; set; }
		public List<string> Districts { get; set; }
		public List<string> Addresses { get; set; }
		public string CollectionPointGroup { get; set; }
		public string CollectionPointZone { get; set; }
		public CollectionPointType CollectionPointType { get; set; }
		/// <summary>
		/// Chooses which address IsMatch tests: the first linked arc's address, the collection
		/// point's own address, or Both, where the point's address is tried only after the arc's
		/// address fails.
		/// </summary>
		public AddressInfoSearchProperty SearchProperty { get; set; }
		public List<Tour> Tours { get; set; }
		public List<GeographicRegion> Regions { get; set; }

		public void Execute()
		{
			try
			{
				// Works on a copy, so the removals below never touch the scenario's own
				// collection.
				IList<CollectionPoint> collectionPoints = this.Scenario.CollectionPoints.ToList();

				// filter by tour
				if (this.Tours.Count > 0)
				{
					// Each filter loops over a snapshot (ToList) so that points can be removed
					// from the list while it is being enumerated; a filter with empty or null
					// criteria is skipped and keeps every point.
					foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
					{
						if (!this.Tours.ContainsAny(collectionPoint.TourList.ToList())) collectionPoints.Remove(collectionPoint);
					}
				}
				// filter by regions
				if (this.Regions.Count > 0)
				{
					foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
					{

						if (!GeographicRegion.Contain(this.Regions, collectionPoint.Position)) collectionPoints.Remove(collectionPoint);
					}
				}

				// filter by type
				if (this.CollectionPointType != null)
				{
					foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
					{
						if (collectionPoint.Type != this.CollectionPointType) collectionPoints.Remove(collectionPoint);
					}
				}

				// filter by group
				if (!string.IsNullOrEmpty(this.CollectionPointGroup))
				{
					foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
					{
						if (collectionPoint.Group != this.CollectionPointGroup) collectionPoints.Remove(collectionPoint);
					}
				}

				// filter by zone
				if (!string.IsNullOrEmpty(this.CollectionPointZone))
				{
					foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
					{
						if (collectionPoint.Zone != this.CollectionPointZone) collectionPoints.Remove(collectionPoint);
					}
				}

				bool checkCity = this.Cities.Count > 0;
				bool checkDistrict = this.Districts.Count > 0;
				bool checkStreet = this.Streets.Count > 0;
				// The house-number address filter applies only when the scenario has bins; with
				// NoBins set, the whole address stage below is skipped as well.
				bool checkAddress = this.Scenario.NoBins == false && this.Addresses.Count > 0;

				// Progress is measured against the count after the attribute filters, so it runs
				// from 0 to the number of points dropped by the address stage.
				int totalSteps = collectionPoints.Count;

				RhythmHelper.GetRhythms(this.Cluster.CollectionsPerYear);

				for (int i = 0; i < collectionPoints.Count; i++)
				{
					CollectionPoint collectionPoint = collectionPoints[i];

					Arc arc = this.Scenario.GetLinkedArcs(collectionPoint).FirstOrDefault();

					if (!this.Scenario.NoBins)
					{
						// A point is kept if its first linked arc matches (when arcs are
						// searched); otherwise its own address is tried (when collection points
						// are searched). It is removed only when every enabled source fails, or
						// when no source is enabled for the search property.
						if (!(this.SearchProperty == AddressInfoSearchProperty.Arcs || this.SearchProperty == AddressInfoSearchProperty.Both) || arc == null || !this.IsMatch(arc.Address, checkCity, checkDistrict, checkStreet, checkAddress))
						{
							if (!(this.SearchProperty == AddressInfoSearchProperty.CollectionPoints || this.SearchProperty == AddressInfoSearchProperty.Both) || !this.IsMatch(collectionPoint.Address, checkCity, checkDistrict, checkStreet, checkAddress))
							{
								collectionPoints.Remove(collectionPoint);
								// Stepping back keeps the index on the element that moved into the
								// removed slot; without it, the next point would be skipped.
								i--;

								OnProgressChanged(totalSteps - collectionPoints.Count, totalSteps, true);
							}
						}
					}
				}

				// check cluster criteria
				foreach (CollectionPoint collectionPoint in collectionPoints.ToList())
				{
					// Points are checked against the cluster unless this flag is set.
					if (!this.AddPointsWithoutCheckingClusterCriteria && !ClusterHelper.CanAdd(collectionPoint, this.Cluster, true, true))
						collectionPoints.Remove(collectionPoint);
				}

				// Only points that passed every stage are added, in one call.
				this.Cluster.Add(collectionPoints);

				this.OnFinished("Zuordnung abgeschlossen");
			}
			catch (Exception exception)
			{
				this.OnAborted(exception);
			}
		}

		/// <summary>
		/// Ands together the checks that are switched on. A switched-off check counts as passed,
		/// and a missing city, district or street fails its check. Street comparison ignores spaces
		/// and case and treats ß as ss. The address check joins the street with the house number,
		/// so the list entry "Hauptstraße 12a" matches street "Hauptstrasse" with house number "12
		/// a" (both become "hauptstrasse12a").
		/// </summary>
		private bool IsMatch(AddressInformation addressInformation, bool checkCity, bool checkDistrict, bool checkStreet, bool checkAddress)
		{
			bool cityResult = true;
			if (checkCity)
			{
				if (string.IsNullOrEmpty(addressInformation.City) && Cities.Count > 0)
				{
					cityResult = false;
				}
				else
				{
					cityResult = Cities.Contains(addressInformation.City);
				}
			}

			bool districtResult = true;
			if (checkDistrict)
			{
				if (string.IsNullOrEmpty(addressInformation.District) && Districts.Count > 0)
				{
					districtResult = false;
				}
				else
				{
					districtResult = Districts.Contains(addressInformation.District);
				}
			}

			bool streetResult = true;
			if (checkStreet)
			{
				if (string.IsNullOrEmpty(addressInformation.Street) && Streets.Count > 0)
				{
					streetResult = false;
				}
				else
				{
					streetResult = this.Streets.Any(x => x.Replace(" ", "").Replace("ß", "ss").ToLower() == addressInformation.Street.Replace(" ", "").Replace("ß", "ss").ToLower());
				}
			}

			bool addressResult = true;
			if (checkAddress)
			{
				addressResult = !string.IsNullOrEmpty(addressInformation.Street) && this.Addresses.Any(x => x.Replace(" ", "").Replace("ß", "ss").ToLower() == (addressInformation.Street.Replace(" ", "").Replace("ß", "ss") + (addressInformation.Housenumber ?? "").Replace(" ", "")).ToLower());
			}

			return cityResult && districtResult && streetResult && addressResult;
		}

		public void ExecuteAsThread()
		{
			// Execute runs unchanged on a new thread, so any handlers on its events are raised on
			// that thread.
			new Thread(this.Execute).Start();
		}

		/// <summary>
		/// Throws when the scenario or cluster is missing; callers have to invoke it themselves
		/// before Execute.
		/// </summary>
		public void Validate()
		{
			if (this.Scenario == null)
			{
				throw new Exception("Es wurde kein Planungsprojekt übergeben.");
			}

			if (this.Cluster == null)
			{
				throw new Exception("Es wurde kein Cluster übergeben.");
			}
		}
	}
}
