/*
 * Combines collection points. The first Merge folds a source into a target: it joins comments and
 * extra addresses, combines four numeric fields by strategy, and can move the position and carry
 * vats over. The list overload repeatedly merges each point's nearest neighbour within a radius
 * into it and returns the points that survive. MergeVats groups points by a caller-supplied key
 * and moves every vat of a group onto its first point. All of them change the given points in
 * place.
 */
using Zalnetec.Library.Extensions;

using zalnetec.awm.Gis;
using zalnetec.awm.Gis.Geocoding;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Waste.CollectionVats;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionPoints
{
	/// <summary>
	/// Provides functionalities about merging collectionpoints.
	/// </summary>
	public static class CollectionPointMerger
	{

		/// <summary>
		/// Merges the source collection point to target collection point. SourcePoint may be removed after this operation.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <param name="dataMergeStrategy"></param>
		/// <param name="positionMergeStrategy"></param>
		public static CollectionPoint Merge(CollectionPoint source, CollectionPoint target, Data.DataMergeStrategy dataMergeStrategy, PositionMergeStrategy<CollectionPoint> positionMergeStrategy,bool addVats)
		{
			// The separator is always added: comments "A" and "B" give "A,B", and an empty source
			// comment still appends a trailing comma.
			target.Comment += "," + source.Comment;


			target.AdditionalAddresses.AddRange(source.AdditionalAddresses);

			// Strategies not listed here leave the target's four values unchanged; Mean of 10 and
			// 20 gives 15.
			if (dataMergeStrategy == Data.DataMergeStrategy.Mean)
			{
				target.ServiceTime = (source.ServiceTime + target.ServiceTime) / 2;
				target.Inhabitants = (source.Inhabitants + target.Inhabitants) / 2;
				target.Weight1 = (source.Weight1 + target.Weight1) / 2;
				target.Weight2 = (source.Weight2 + target.Weight2) / 2;
			}
			else if (dataMergeStrategy == Data.DataMergeStrategy.Minimum)
			{
				target.ServiceTime = Math.Min(source.ServiceTime, target.ServiceTime);
				target.Inhabitants = Math.Min(source.Inhabitants, target.Inhabitants);
				target.Weight1 = Math.Min(source.Weight1, target.Weight1);
				target.Weight2 = Math.Min(source.Weight2, target.Weight2);
			}
			else if (dataMergeStrategy == Data.DataMergeStrategy.Maximum)
			{
				target.ServiceTime = Math.Max(source.ServiceTime, target.ServiceTime);
				target.Inhabitants = Math.Max(source.Inhabitants, target.Inhabitants);
				target.Weight1 = Math.Max(source.Weight1, target.Weight1);
				target.Weight2 = Math.Max(source.Weight2, target.Weight2);
			}
			else if (dataMergeStrategy == Data.DataMergeStrategy.Cummulative)
			{
				target.ServiceTime = source.ServiceTime + target.ServiceTime;
				target.Inhabitants = source.Inhabitants + target.Inhabitants;
				target.Weight1 = source.Weight1 + target.Weight1;
				target.Weight2 = source.Weight2 + target.Weight2;
			}

			// Only Middle moves the target, halfway between both positions; otherwise the target
			// keeps its own coordinate.
			if (positionMergeStrategy == PositionMergeStrategy<CollectionPoint>.Middle)
			{
				target.Position = Zennetia.SyraLor.MathUtil.Interpolate(source.Position, target.Position, 0.5);
			}

			if (addVats)
			{
				MergeVats(source, target);
			}

			return target;
		}


		/// <summary>
		/// For each source vat the target does not hold, a copy is made and given a movement record
		/// from no origin to the target.
		/// </summary>
		private static void MergeVats(CollectionPoint source, CollectionPoint target)
		{
			foreach (CollectionVat vat in source.Vats)
			{
				if (!target.Vats.Contains(vat))
				{
					CollectionVat newVat = new CollectionVat(vat);
					newVat.Movements.Add(CollectionVatHelper.Move(newVat, null, target));
				}
			}
		}


		/// <summary>
		/// Merges collectionpoints together.
		/// </summary>
		/// <param name="collectionPoints"></param>
		/// <param name="radius"></param>
		/// <returns></returns>
		public static IList<CollectionPoint> Merge(IList<CollectionPoint> collectionPoints, int radius)
		{
			List<CollectionPoint> collect = new List<CollectionPoint>();

			// Works on a copy, so the caller's list keeps all its entries; the merged points
			// themselves are still modified.
			List<CollectionPoint> copy = new List<CollectionPoint>(collectionPoints);

			while (copy.Count > 0)
			{
				// The first point stays the target while it absorbs neighbours one at a time.
				// Because Middle shifts its position after each merge, later neighbours are
				// measured from the new midpoint.
				CollectionPoint nearest = GetNearest(copy.First(), copy, radius);
				if (nearest != null)
				{
					Merge(nearest, copy.First(), Data.DataMergeStrategy.Cummulative, PositionMergeStrategy<CollectionPoint>.Middle, true);
					copy.Remove(nearest);
				}
				else
				{
					// Once no neighbour lies within the radius, the first point is final and
					// leaves the work list. A, B, C with B and C near A returns just A holding the
					// summed data.
					collect.Add(copy.First());
					copy.Remove(copy.First());
				}
			}

			return collect;
		}


		private static CollectionPoint GetNearest(CollectionPoint point, IEnumerable<CollectionPoint> candidates, int radius)
		{
			// Removes the point itself from a private copy so it cannot be its own nearest
			// candidate; a null result means nothing lies within radius.
			IList<CollectionPoint> result = new List<CollectionPoint>(candidates);
			result.Remove(point);

			return GisExtensions.GetNearestPoint(point.Position, result, radius);
		}


		/// <summary>
		/// Merges the vats from the collection points
		/// </summary>
		/// <param name="points">Punkte, die bearbeitet werden sollen</param>
		/// <param name="groupNameFunction">Die Sortierfunktion</param>
		/// <returns>Anzahl der bearbeiteten Sammelstellen</returns>
		public static int MergeVats(IEnumerable<CollectionPoint> points, Func<CollectionPoint, string> groupNameFunction)
		{
			// Groups keep input order, so the first point seen for each key receives the vats.
			Dictionary<string, List<CollectionPoint>> sortedPoints = new Dictionary<string, List<CollectionPoint>>();

			foreach (CollectionPoint point in points)
			{
				string name = groupNameFunction(point);
				if (!sortedPoints.ContainsKey(name))
				{
					sortedPoints.Add(name, new List<CollectionPoint>());
				}
				sortedPoints[name].Add(point);
			}

			int counter = 0;

			foreach (string groupName in sortedPoints.Keys)
			{
				if (sortedPoints[groupName].Count > 1)
				{
					// Index 0 is the receiving point; every later point in the group gives up its
					// vats.
					for (int i = 1; i < sortedPoints[groupName].Count; i++)
					{
						// Iterates a copy of the vats, so changes to the point's Vats during the
						// loop do not disturb enumeration.
						foreach (CollectionVat vat in sortedPoints[groupName][i].Vats.ToList())
						{
							if (!sortedPoints[groupName][0].Vats.Contains(vat))
							{
								vat.Movements.Add(CollectionVatHelper.Move(vat, null, sortedPoints[groupName][0]));
							}
						}
						// Counts giving points, not vats: groups of sizes 3 and 1 return 2.
						counter++;
					}
				}
			}

			return counter;
		}
	}
}
