/*
 * Finds collection points that share one address and service, then merges each group into one
 * surviving point. FindDuplicates groups points by city and picks, for each group, the point that
 * comes first in its sort order as the survivor. Merge then moves the others' inhabitants, groups,
 * comments, vats, tours, scenario entries and cluster memberships onto that survivor. Merge
 * returns the points that were emptied this way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using zalnetec.awm.Waste.CollectionVats;
using Zennetia.SyraLor;
using zalnetec.awm.Planning.Tours;
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Planning.Scenarios;
using System.ComponentModel.DataAnnotations;
using zalnetec.awm.Planning.Clustering;

namespace zalnetec.awm.Waste.CollectionPoints
{
  public class CollectionPointModelTransformation
  {
    ResourceManager resources;

    public CollectionPointModelTransformation(ResourceManager resources)
    {
      this.resources = resources;
    }

    /// <summary>
    /// Every input point ends up either as a key or inside exactly one key's list, and a point with
    /// no duplicates maps to an empty list. Throws a ValidationException for any point that already
    /// has a tariff assignment.
    /// </summary>
    public Dictionary<CollectionPoint, List<CollectionPoint>> FindDuplicates(IEnumerable<CollectionPoint> points)
    {
      var result = new Dictionary<CollectionPoint, List<CollectionPoint>>();
      var cities = new Dictionary<string, List<CollectionPoint>>();

      // This order decides the survivor: the northernmost point wins, and on equal latitude the
      // one with fewer vats wins, because each city's list keeps this order and the first entry
      // becomes the key.
      var orderedpoints = points.OrderByDescending(x => x.Position.Lat).ThenBy(x => x.Vats.Count);

      foreach (var point in orderedpoints)
      {
        if (point.Tariffs.Any())
        {
          throw new ValidationException(string.Format("Die Sammelstelle {0} besitzt eine Tarif-Zuordnung.", point.Address));
        }

        // Cities are keyed in lower case, so "Berlin" and "BERLIN" share one bucket.
        if (!cities.ContainsKey(point.Address.City.ToLower()))
        {
          cities.Add(point.Address.City.ToLower(), new List<CollectionPoint>());
        }
        cities[point.Address.City.ToLower()].Add(point);
      }

      while (cities.Count > 0)
      {
        var city = cities.First().Key.ToLower();
        var cp = cities[city].First();
        cities[city].Remove(cp);
        // Matching ignores case on street, house number, zip code and city, but the Service must
        // be equal as well.
        var duplicates = cities[city].Where(x => x.Address.Street.ToLower() == cp.Address.Street.ToLower()
                                                   && x.Address.Housenumber.ToLower() == cp.Address.Housenumber.ToLower()
                                                   && x.Address.Zipcode.ToLower() == cp.Address.Zipcode.ToLower()
                                                   && x.Address.City.ToLower() == cp.Address.City.ToLower()
                                                   && x.Service == cp.Service).ToList();

        result.Add(cp, duplicates.ToList());
        // Removing the matches keeps them from being picked as keys in later rounds. When its list
        // is empty, the city is dropped, which ends the loop.
        cities[city].RemoveRange(duplicates.ToList());
        if (cities[city].Count == 0)
        {
          cities.Remove(city);
        }

      }

      return result;
    }

    /// <summary>
    /// Expects the output of FindDuplicates and changes the surviving key points in place.
    /// </summary>
    public IReadOnlyCollection<CollectionPoint> Merge(Dictionary<CollectionPoint, List<CollectionPoint>> mappings)
    {
      var result = new List<CollectionPoint>();

      foreach (var cp in mappings.Keys)
      {
        foreach (var doubleCollectionPoint in mappings[cp])
        {
          cp.Inhabitants += doubleCollectionPoint.Inhabitants;
          cp.Inhabitants2 += doubleCollectionPoint.Inhabitants2;
          // Appends with ";" only if the text is not already a substring of the survivor's value,
          // so group "A" merged with "B" becomes "A;B".
          if (!String.IsNullOrEmpty(doubleCollectionPoint.Group) && !cp.Group.Contains(doubleCollectionPoint.Group))
            cp.Group = cp.Group + ";" + doubleCollectionPoint.Group;
          if (!String.IsNullOrEmpty(doubleCollectionPoint.Comment) && !cp.Comment.Contains(doubleCollectionPoint.Comment))
            cp.Comment = cp.Comment + ";" + doubleCollectionPoint.Comment;

          foreach (var vat in doubleCollectionPoint.Vats.ToList())
          {
            // Each vat is given a movement record to the survivor rather than being reassigned
            // directly.
            vat.Movements.Add(CollectionVatHelper.Move(vat, null, cp, null));
          }

          // Iterates a copy because the loop body calls RemoveTour on the same point. Tours the
          // survivor already has stay on the duplicate.
          foreach (var tourSequence in doubleCollectionPoint.TourSequences.ToList())
          {
            if (!cp.TourList.Contains(tourSequence.Tour))
            {
              cp.AddTour(tourSequence.Tour, tourSequence.Sequence, tourSequence.IsInactive, LatLon.Empty, "", "", "", tourSequence.ValidFrom, tourSequence.ValidUntil, false, null);
              doubleCollectionPoint.RemoveTour(tourSequence.Tour);
            }
          }

          // Every scenario in the resource manager is updated, so no scenario or cluster keeps a
          // reference to the merged-away point.
          foreach (var scenario in resources.GetAll<Scenario>().Cast<Scenario>())
          {
            scenario.Replace(doubleCollectionPoint, cp);

            foreach (var clustering in scenario.Clusterings)
            {
              foreach (var cluster in clustering.Clusters)
              {
                if (cluster.Contains(doubleCollectionPoint))
                {
                  cluster.Remove(doubleCollectionPoint);
                  cluster.Add(cp);
                }
              }
            }
          }

          result.Add(doubleCollectionPoint);
        }
      }

      return result;
    }
  }
}
