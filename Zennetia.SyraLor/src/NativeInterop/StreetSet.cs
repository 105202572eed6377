/*
 * Picks a representative meeting point for a group of street links. The links can be added, merged
 * or removed, and each change clears a cached index. EnsureIndexed rebuilds that index on first
 * use. It keeps the links whose end types rank highest, then takes their lowest-confidence nodes
 * and keeps those with the most sides. GetSnapPoint uses those candidates and the bounds of every
 * node to narrow down to one point.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Measurement;
namespace NativeInterop
{
  class StreetSet
  {
    private List<CrossStreetLink> _rankedStreets;
    private List<Candidate> _candidates;
    /// <summary>
    /// Lowest node confidence among the ranked links. It is read only after EnsureIndexed, and
    /// Invalidate leaves it stale until the next rebuild.
    /// </summary>
    private MatchQuality _minRank;
    private Zennetia.SyraLor.BoundingBox _bounds;
    public uint Id;
    public string Name;
    public List<MatchScore> Markers;
    public RouteSearcher.AddressMatch Options;
    public CachedStreetData Route;
    public StreetType PrimaryType;
    public StreetType SecondaryType;
    public List<GeocodeResult> Nodes;

    public bool AnyFlagged
    {
      get
      {
        // Reading this property rebuilds the index if a mutation has cleared it.
        EnsureIndexed();
        return _candidates.Exists(candidate => candidate.IsFlagged);
      }
    }

    /// <summary>
    /// The points where the set's streets meet the other street: its best-ranked nodes.
    /// </summary>
    public List<GeocodeResult> Intersections
    {
      get
      {
        EnsureIndexed();
        return _candidates.ConvertAll(candidate => candidate.Node);
      }
    }

    public MatchQuality MinRank
    {
      get
      {
        EnsureIndexed();
        return _minRank;
      }
    }

    private List<CrossStreetLink> _streets = new List<CrossStreetLink>();

    public List<CrossStreetLink> Streets
    {
      get { return _streets; }
    }

    public bool HasStreets
    {
      get { return _streets.Count > 0; }
    }

    public void AddStreet(CrossStreetLink street)
    {
      _streets.Add(street);
      Invalidate();
    }

    public void Merge(StreetSet other)
    {
      // Appends the other set's link objects by reference, so both sets share them, and the other
      // set's cache is left untouched.
      _streets.AddRange(other._streets);
      Invalidate();
    }

    public void RemoveStreet(CrossStreetLink street)
    {
      _streets.Remove(street);
      Invalidate();
    }

    public CrossStreetLink FindStreet(Predicate<CrossStreetLink> match)
    {
      return _streets.Find(match);
    }

    /// <summary>
    /// Clearing _rankedStreets is what makes EnsureIndexed rebuild, because that method checks only
    /// this field.
    /// </summary>
    private void Invalidate()
    {
      _rankedStreets = null;
      _candidates = null;
      _bounds = null;
    }

    public LatLon GetSnapPoint()
    {
      if (!HasStreets) return LatLon.Empty;
      EnsureIndexed();
      var box = new BoundingBox(_candidates.ConvertAll(candidate => candidate.Node.Location).ToArray());
      // If the overall centre lies inside the candidates' box, narrow around the centre. Otherwise
      // narrow around the candidate node nearest to that centre.
      if (box.Contains(_bounds.Center)) box = NarrowBounds(_bounds.Center, _candidates, _bounds, box);
      else
      {
        LatLon center = _bounds.Center;
        var bestDistance = Double.MaxValue;
        LatLon nearest = LatLon.Empty;
        foreach (var candidate in _candidates)
        {
          var distance = center.QuickDistanceTo(candidate.Node.Location, DistanceUnit.METERS);
          if (distance < bestDistance)
          {
            bestDistance = distance;
            nearest = candidate.Node.Location;
          }
        }
        box = NarrowBounds(nearest, _candidates, _bounds, box);
      }

      return box.Center;
    }

    /// <summary>
    /// _bounds spans every node of every link, while the candidates come only from the top-ranked
    /// links.
    /// </summary>
    public void EnsureIndexed()
    {
      if (_rankedStreets != null) return;
      var allNodes = new List<GeocodeResult>();
      foreach (var street in _streets) allNodes.AddRange(street.Nodes);
      _bounds = new BoundingBox(allNodes.ConvertAll(node => node.Location).ToArray());
      _candidates = new List<Candidate>();
      if (!HasStreets)
      {
        _rankedStreets = new List<CrossStreetLink>();
        return;
      }

      var maxRank = 0;
      foreach (var street in _streets) maxRank = Math.Max(maxRank, TypeRank(street.StartType) + TypeRank(street.EndType));
      // Links within one rank of the best are kept. For example, if the best start+end rank is 8,
      // links scoring 7 or 8 survive.
      var maxSpan = maxRank - 1;
      _rankedStreets = _streets.FindAll(street => TypeRank(street.StartType) + TypeRank(street.EndType) >= maxSpan);
      _minRank = ArrayUtils.Min<CrossStreetLink, MatchQuality>(_rankedStreets, street => ArrayUtils.Min<GeocodeResult, MatchQuality>(street.Nodes, node => node.Confidence));
      foreach (var street in _rankedStreets)
      {
        foreach (var node in street.Nodes)
        {
          // Score counts the sides present, from 0 to 2.
          if (node.Confidence == _minRank) _candidates.Add(new Candidate() { Node = node, IsFlagged = street.Flagged, Score = (street.HasLeft ? 1 : 0) + (street.HasRight ? 1 : 0) });
        }
      }

      // On a tie, only the candidates with the highest side score are kept.
      if (_candidates.Count > 1)
      {
        var requiredScore = ArrayUtils.Max<Candidate, int>(_candidates, candidate => candidate.Score);
        _candidates = _candidates.FindAll(candidate => candidate.Score == requiredScore);
      }
    }

    private BoundingBox NarrowBounds(LatLon point, List<Candidate> candidates, BoundingBox bounds, BoundingBox fallback)
    {
      // The search radius is a quarter of the longer side of the full node bounds.
      var radius = Math.Max(bounds.TopLeft.DistanceTo(bounds.BottomLeft, DistanceUnit.METERS), bounds.TopLeft.DistanceTo(bounds.TopRight, DistanceUnit.METERS)) * 0.25;
      var area = new BoundingBox(new LatLon[] { point });
      area.InflateByDistance(new Distance(radius, DistanceUnit.METERS));
      var nearNodes = candidates.FindAll(candidate => area.Contains(candidate.Node.Location)).ConvertAll(candidate => candidate.Node);
      // If no candidate falls within the radius, the caller's candidate box is returned unchanged.
      if (nearNodes.Count > 0) return new BoundingBox(nearNodes.ConvertAll(node => node.Location).ToArray());
      return fallback;
    }

    /// <summary>
    /// Ranks a type by its lowest set bit among the low five bits: bit 0 gives 5 and bit 4 gives 1.
    /// For example, value 4 stops at level 3 and gives 3. If none of those bits is set, the result
    /// is 0.
    /// </summary>
    private int TypeRank(StreetType type)
    {
      var mask = 1;
      var level = 1;
      while (((int)type & mask) == 0 && level < 6)
      {
        mask <<= 1;
        level++;
      }

      return 6 - level;
    }

    internal class CrossStreetLink
    {
      public List<GeocodeResult> Nodes;
      public uint StartId;
      public uint EndId;
      public bool Flagged;
      public StreetType StartType;
      public StreetType EndType;
      public bool IsClosed;
      public bool HasLeft;
      public bool HasRight;
    }

    private class Candidate
    {
      public GeocodeResult Node;
      public bool IsFlagged;
      public int Score;
    }
  }
}
