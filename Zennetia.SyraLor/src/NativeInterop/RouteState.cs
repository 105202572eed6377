/*
 * Accumulates a path of node ids and the scored segments matched along it, with an optional
 * allowed-id set that narrows as restrictions are applied, and totals the segment costs.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop {
  class RouteState {
    public Zennetia.SyraLor.Set<uint> AllowedIds;
    public Step Profile;
    public List<int> NodeIds;
    public List<MatchScore> Segments;
    public bool IsFinal;
    public int CurrentIndex;

    public RouteState()
    {
      this.NodeIds = new List<int>();
      this.Segments = new List<MatchScore>();
      this.Profile = Step.Step10;
      this.CurrentIndex = -1;
    }

    /// <summary>
    /// Copies the node and segment lists into new lists but shares the AllowedIds reference.
    /// Segments stays null when the source's is null.
    /// </summary>
    public RouteState(RouteState other)
    {
      this.NodeIds = new List<int>((IEnumerable<int>) other.NodeIds);
      this.AllowedIds = other.AllowedIds;
      if (other.Segments != null)
      {
        this.Segments = new List<MatchScore>((IEnumerable<MatchScore>) other.Segments);
      }
      this.Profile = other.Profile;
      this.CurrentIndex = other.CurrentIndex;
    }

    public void Append(int nodeId, IEnumerable<MatchScore> segments)
    {
      this.NodeIds.Add(nodeId);
      if (segments != null)
      {
        this.Segments.AddRange(segments);
      }
    }

    /// <summary>
    /// An empty set leaves the restriction unchanged. The first non-empty set becomes a new allowed
    /// set built from ids, and later sets are intersected with it.
    /// </summary>
    public void Restrict(Zennetia.SyraLor.Set<uint> ids)
    {
      if (ids.Count > 0)
      {
        if (this.AllowedIds == null)
        {
          this.AllowedIds = new Zennetia.SyraLor.Set<uint>(ids);
        }
        else
        {
          this.AllowedIds = this.AllowedIds.IntersectionWith(ids);
        }
      }
    }

    public double TotalCost
    {
      get
      {
        return ComputeCost(this.Segments, true);
      }
    }

    /// <summary>
    /// When useRankCost is set, each Rank1 segment costs a flat 0.05 and every other segment its
    /// Weight. For example, a 0.3 segment plus a Rank1 segment of weight 1.0 totals 0.35.
    /// </summary>
    public static double ComputeCost(List<MatchScore> segments, bool useRankCost)
    {
      double cost = 0.0;
      foreach (MatchScore current in segments)
      {
        if (useRankCost && current.Method == Rank.Rank1)
        {
          cost += 0.05;
        }
        else
        {
          cost += current.Weight;
        }
      }
      return cost;
    }
  }
}
