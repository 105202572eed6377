using zalnetec.awm.Algorithms.Routing;
using zalnetec.awm.Planning.Scenarios;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Visuals;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.CollectionVats;
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using Zennetia.SyraLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace zalnetec.awm.Planning.Clustering
{
	public static class ClusterHelper
	{
		public const int UNDEFINED_SEQUENCE_NUMBER = -1;
		/// <summary>
		/// Assigns all collection points to the clusters and removes them from the other clusters the clusters. 
		/// </summary>
		/// <param name="assignmentMode">How the assignment of collection points in the cluster should take place.</param>
		/// <param name="cluster">The cluster to add the collection points to.</param>
		/// <param name="points">The collection points to assign to the cluster.</param>
		/// <param name="pointsInOtherClusters">The collection points that already assigned to other clusters. Clusters and collection points should be mapped 
		/// to save time.</param>
		/// <param name="clustersToKeep">The clusters to keep existig. The other clusters from pointsInOtherClusters will have the collection points removed.</param>
		/// <param name="selectedIntervalls">A list of selected intervalls. If nothing is selected, all intervalls from the cluster  are assigned (if they match the
		/// collection points).</param>
		/// <returns></returns>
		public static IEnumerable<CollectionPoint> FilterAndAssignPoints(ClusterAssignmentMode assignmentMode, Cluster cluster, IReadOnlyCollection<CollectionPoint> points,
			Dictionary<Cluster,List<CollectionPoint>> pointsInOtherClusters, IReadOnlyCollection<Cluster> clustersToKeep, IReadOnlyCollection<int> selectedIntervalls=null)
		{
			// Works on a copy so the caller's collection is left untouched; the returned list is
			// exactly what was handed to the cluster.
			List<CollectionPoint> toAdd = new List<CollectionPoint>(points);
			switch (assignmentMode)
			{
				case ClusterAssignmentMode.AssignAndRemoveFromOtherClusters:
					// Points are removed from every other cluster not listed in clustersToKeep,
					// while all points are still added to the target.
					foreach (KeyValuePair<Cluster,List<CollectionPoint>> otherClusterCpList in pointsInOtherClusters)
					{
						if (!clustersToKeep.Contains(otherClusterCpList.Key))
						{
							otherClusterCpList.Key.Remove(toAdd);
						}
					}
					break;
				case ClusterAssignmentMode.AssignUnassignedOnly:
					// Every point already found in any mapped cluster is dropped, so only points
					// in no listed cluster remain.
					foreach (KeyValuePair<Cluster,List<CollectionPoint>> clusterCpList in pointsInOtherClusters)
					{
						toAdd.RemoveRange(clusterCpList.Value);
					}
					break;

				case ClusterAssignmentMode.Cancel:
					// Cancel still calls cluster.Add, but with an empty list, and returns an empty
					// sequence.
					toAdd.Clear();
					break;

				case ClusterAssignmentMode.AssignAll:
					break;

				default:
					throw new Exception("Unexpected ClusterAssignment Mode");
			}

			// A null or empty interval list means all intervals of the cluster are applied.
			cluster.Add(toAdd,selectedIntervalls);
			return toAdd;
		}

		/// <summary>
		/// Checks if a collection point can be added to the cluster.
		/// </summary>
		/// <param name="cp">The collection point to check.</param>
		/// <param name="cluster">The cluster to check the collection point for.</param>
		/// <param name="checkIfAlreadyContained">If true, a collection point already contained in the cluster is rejected.</param>
		/// <param name="arcCategoryCanBeEmpty">If an arc without a category is treated as a match.</param>
		/// <returns>True if the collection point can be added to the cluster, otherwise false.</returns>
		public static bool CanAdd(CollectionPoint cp,Cluster cluster,bool checkIfAlreadyContained = true,bool arcCategoryCanBeEmpty = true)
		{
			bool arcCategoryIsCompatible = IsArcVehicleCategoryCompatible(cp,cluster,arcCategoryCanBeEmpty);

			bool alreadyContained = checkIfAlreadyContained && cluster.Contains(cp);
			if (!arcCategoryIsCompatible || alreadyContained)
			{
				// The category doesn't match or the point is contained when it shouldn't
				return false;
			}

			// The cheap category and containment checks run before this scenario lookup and the
			// per-vat loop.
			bool containedInNetwork = cluster.Set.Scenario.CollectionPoints.Contains(cp);
			bool hasCorrectType = !cluster.CollectionPointTypes.Any() || cluster.CollectionPointTypes.Contains(cp.Type);
			if(!containedInNetwork || !hasCorrectType)
			{
				return false;
			}

			// An empty filter string splits into one empty id, which IsEmpty counts as no filter, so
			// the filter is then ignored.
			List<string> binGroupFilterIds = cluster.BinGroupFilter.Split(';').ToList();

			//Only use useful collection informations
			Dictionary<CollectionVat,List<(int, CollectionTariff)>> vatToCollectionInfo = CollectionVatHelper
				.GetCollectionInformationForDate(cp.Vats.ToList(),cluster.Set.EffectiveDate);

			foreach (CollectionVat vat in cp.Vats)
			{
				//Get Tariff with best fit for them
				vatToCollectionInfo.TryGetValue(vat,out List<(int x, CollectionTariff)> collectionInformation);
				// Sums the collections per year of the matching tariffs; with no tariff filter
				// every entry counts, e.g. entries of 26 and 26 give 52.
				int collectionsPerYear = GetCollectionsPerYearForTariffs(cluster.CollectionTariffs,collectionInformation ?? new List<(int x, CollectionTariff)>());

				bool fractionMatches = FractionHelper.IsEqualOrInHierarchy(vat.Fraction,cluster.FirstFraction);
				bool collectionsPerYearMatches = cluster.GetCollectionsPerYear().Contains(collectionsPerYear);
				// A vat without a type always passes the kind check.
				bool kindMatches = vat.Type == null ||
					(vat.Type.Kind == BinTypeKind.Behälter && cluster.UseBinTypeKind) ||
					(vat.Type.Kind == BinTypeKind.Sack && cluster.UseBagTypeKind);
				bool typeMatches = !cluster.BinTypes.Any() || cluster.BinTypes.Contains(vat.Type);
				//CollectionInformation isEmpty - > did not resolve CollectionPoint -> Collectiontariff
				bool collectionTariffsMatch = !cluster.CollectionTariffs.Any() ||
						(collectionInformation != null && cluster.CollectionTariffs.Intersect(collectionInformation.Select(ci => ci.Item2)).Any());

				bool isInBinGroup = (binGroupFilterIds.IsEmpty() || binGroupFilterIds
					.Contains((vat.Group).ToStringIfNotNull()));

				bool matches = fractionMatches && collectionsPerYearMatches && kindMatches && typeMatches && collectionTariffsMatch && isInBinGroup;


				// One vat meeting all filters is enough to accept the point.
				if (matches)
				{
					return true;
				}
			}

			// A point without vats is accepted only when no type, tariff, bin group or interval
			// filter is set.
			if(!cp.Vats.Any())
			{
				//Test for empty VAT filter
				bool hasFilterType = cluster.BinTypes.Any();
				bool hasFilterFrequency = cluster.CollectionTariffs.Any();
				bool hasFilterFractions = !binGroupFilterIds.IsEmpty();
				bool hasFilterTonnageGroup = !String.IsNullOrEmpty(cluster.CollectionsPerYear);

				if (!hasFilterFractions && !hasFilterType && !hasFilterFrequency && !hasFilterTonnageGroup)
				{
					//If we have a cp without Vat filter available it should be added
					return true;
				}
			}

			return false;
		}

		public static bool IsArcVehicleCategoryCompatible(CollectionPoint cp, Cluster cluster, bool arcCategoryCanBeEmpty)
		{
			//This function returns false for collection points which are attached to a single arc not being compatible with the cluster's vehicle category
			// and true for compatible arcs

			//If no vehicle type is set no point is valid
			if (cluster.Vehicle == null)
			{
				return false;
			}

			//The cluster is also invalid for the cp if no arcs are compatible.
			bool arcsMatch = false;

			foreach (Arc arc in cluster.Set.Scenario.GetLinkedArcs(cp))
			{
				// A hard category filter replaces the vehicle category and never accepts arcs
				// without a category.
				if (!string.IsNullOrEmpty(cluster.HardCategoryFilter) )
				{
					if(!IsArcVehicleCategoryCompatible(arc, cluster.HardCategoryFilter, false))
					{
						// The arc is not compatible with the required hard filter
						continue;
					}
					else
					{
						arcsMatch = true;
						break;
					}
				}
				else
				{
					if ((string.IsNullOrEmpty(arc.Category) && arcCategoryCanBeEmpty)
					|| (IsArcVehicleCategoryCompatible(arc,cluster.Vehicle.Category,arcCategoryCanBeEmpty)))
					{
						arcsMatch = true;
						break;//One arc matching is sufficient
					}
				}
			}

			return arcsMatch;
		}

		/// <summary>
		/// Categories are compared character by character; any shared character counts as
		/// compatible, e.g. "AB" and "BC" match on 'B'.
		/// </summary>
		public static bool IsArcVehicleCategoryCompatible(this Arc arc,string vehicleCategory,bool arcCategoryCanBeEmpty = true)
		{
			//Check for empty
			if (string.IsNullOrEmpty(arc.Category) && arcCategoryCanBeEmpty)
			{
				return true;
			}

			//Compare them
			if((arc.Category ?? string.Empty).ToArray().Intersect(vehicleCategory.ToArray()).Count() > 0)
			{
				return true;
			}

			return false;
		}

		public static IEnumerable<Arc> GetTransitiveHull(Cluster cluster,Intersection startReference ,Intersection endReference)
		{
			HashSet<Arc> hull = new HashSet<Arc>();
			// The start and end references join the area's intersections so paths to and from them
			// are included.
			List<Intersection> areaIntersections = cluster.GetArcs().GetIntersections(false).ToList();
			areaIntersections.Add(startReference);
			areaIntersections.Add(endReference);
			//We do not even need to find all paths as at the end of the matching process we only will take 
			//the _arcs in the cluster anyway
			Asterisk asterisk = Asterisk.Instance(cluster.Set.Scenario.Network);

			foreach (Intersection innerPoint in areaIntersections)
			{
				foreach (Intersection outerPoint in areaIntersections)
				{
					// Paths are searched for every pair touching a reference, but between area
					// intersections only when at most 250 m apart, keeping the pair count down.
					if (innerPoint == startReference || innerPoint == endReference || outerPoint == startReference || outerPoint == endReference
						|| innerPoint.Position.DistanceTo(outerPoint.Position, DistanceUnit.METERS) <= 250)
					{
						foreach (Arc arc in asterisk.Get(innerPoint,outerPoint))
						{
							if (!hull.Contains(arc))
							{
								hull.Add(arc);
							}
						}
					}
				}
			}

			return hull;
		}

		public static bool IsValidIntervalSelection(Cluster cluster, IReadOnlyCollection<CollectionPoint> points, out List<int> selectedIntervalls)
		{
			selectedIntervalls=new List<int>();
			// With at most one distinct interval for the first fraction no dialog is shown and the
			// selection stays empty.
			if (points.SelectMany(p => p.Vats).Where(b => b.Fraction == cluster.FirstFraction).Select(v => v.CollectionsPerYear).Distinct().Count()<=1)
			{
				// No need to select intervalls if all collection points have only one type of interval
				return true;
			}

			SimpleTextInputXUI intervalValueInput = new SimpleTextInputXUI("Ausgewählte Intervalle für das Abfuhrgebiet '"+((IdNameObject)cluster).Name+"' filtern", false){
				Value=cluster.CollectionsPerYear
			};
			if(intervalValueInput.ShowDialog().GetValueOrDefault())
			{
				try
				{
					// Commas and semicolons both separate values; blank entries are ignored.
					foreach (String intervalNumberString in intervalValueInput.Value.Split(new[] { ',' ,';'}, StringSplitExtendedOptions.RemoveEmptyEntries))
					{
						String trimmed = intervalNumberString.Trim();
						if (string.IsNullOrEmpty(trimmed))
						{
							continue;
						}
						if (!trimmed.IsInteger())
						{
							MessageBox.Show("Der Wert '"+trimmed+"' ist kein gültiges Intervall!","Fehler",MessageBoxButton.OK,MessageBoxImage.Hand);
							// Any non-integer entry rejects the whole input after telling the
							// user.
							return false;
						}
						selectedIntervalls.Add(trimmed.ToInt());
					}
					// The selected intervals are returned in ascending order.
					selectedIntervalls.Sort();
					return true;
				}
				catch (Exception ex)
				{
					// Errors are shown to the user and the selection counts as invalid.
					ExceptionXUI.Show("Fehler beim Bestimmen der Intervalle",ex);
				}
			}

			return false;
		}

		public static Dictionary<Cluster,List<CollectionPoint>> GetPointsInClusters(IReadOnlyCollection<Cluster> clusters,IReadOnlyCollection<CollectionPoint> pointsToCheck)
		{
			// Only clusters holding at least one of the checked points get an entry; a point in
			// several clusters appears in each list.
			Dictionary<Cluster,List<CollectionPoint>> pointsInOtherClusters = new Dictionary<Cluster, List<CollectionPoint>>();
			foreach (CollectionPoint cp in pointsToCheck)
			{
				foreach (Cluster c in clusters)
				{
					if (c.Contains(cp))
					{
						if (!pointsInOtherClusters.ContainsKey(c))
						{
							pointsInOtherClusters.Add(c,new List<CollectionPoint>());
						}
						pointsInOtherClusters[c].Add(cp);
					}
				}
			}

			return pointsInOtherClusters;
		}

		public static int GetCollectionsPerYearForTariffs(List<CollectionTariff> filteredCollectionTariffsForCluster, List<(int x, CollectionTariff)> collectionInformation)
		{
			// A null collectionInformation, as left by a failed TryGetValue, throws here.
			return filteredCollectionTariffsForCluster.Any() ? collectionInformation
									.Where(ci => filteredCollectionTariffsForCluster.Contains(ci.Item2))
									.Sum(x => x.x) :
								collectionInformation.Sum(x => x.x);
		}
		
		#region Hierarchy checks

		/// <summary>
		/// Prüft, ob der Cluster in seiner eigenen Ahnenreihe vorkommt, dass heißt es wird rekursiv der Parent
		/// ermittelt, bis der Parent null ist oder der Parent der Cluster selbst ist.
		/// </summary>
		/// <param name="cluster">Der Cluster.</param>
		/// <returns>Ob der Cluster in seiner eigenen Ahnenreihe vorkommt und die Hierarchie damit ungültig ist.</returns>
		public static bool ClusterHierarchyIsInvalid(Cluster cluster)
		{
			Cluster currentCluster = cluster;
			// Stops only at a null parent or when the start cluster reappears; a cycle not passing
			// through the start cluster never ends.
			while (currentCluster.Parent != null)
			{
				if (cluster == currentCluster.Parent)
				{
					return true;
				}

				currentCluster = currentCluster.Parent;
			}

			return false;
		}

		#endregion Hierarchy checks
	}
}
