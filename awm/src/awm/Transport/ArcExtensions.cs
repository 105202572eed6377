/*
 * Extension methods that query collections of road-network arcs. They filter arcs by their begin
 * and end intersections, find the arc nearest to a location, collect the intersections the arcs
 * touch, and sum arc lengths. The filter methods return lazy LINQ queries, while the lookup and
 * length methods run over their input at once.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using zalnetec.awm.Syralor;
using System.Threading.Tasks;
using Zalnetec.Library.Data.Collections;
using zalnetec.awm.Gis;
using Zalnetec.Library.Extensions;
using Zalnetec.Library;

namespace zalnetec.awm.Transport {
  public static class ArcExtensions {
    /// <summary>
    /// Matching is directional, so an arc running from end to begin is not found. More than one
    /// match throws MultipleArcsException, and no match returns null.
    /// </summary>
    public static Arc WithIntersections(this IEnumerable<Arc> edges, Intersection begin, Intersection end) {
      var arcs = edges.Where(e => e.Begin.Equals(begin) && e.End.Equals(end)).ToList();

      if (arcs.Count > 1)
        throw new MultipleArcsException(begin, end);

      if (arcs.Count == 1)
        return arcs[0];

      return null;
    }

    public static IEnumerable<Arc> WithIntersection(this IEnumerable<Arc> arcs, Intersection intersection) {
      return arcs.Where(a => a.Begin.Equals(intersection) || a.End.Equals(intersection));
    }

    public static IEnumerable<Arc> WithBeginIntersection(this IEnumerable<Arc> arcs, Intersection begin) {
      return arcs.Where(a => a.Begin.Equals(begin));
    }

    public static IEnumerable<Arc> WithEndIntersection(this IEnumerable<Arc> arcs, Intersection end) {
      return arcs.Where(a => a.End.Equals(end));
    }

    #region Refactored

    /// <summary>
    /// Gets the nearest arc of a list of given candidates, that is within a specified maxdistance.
    /// </summary>
    /// <param name="maxdistance">Maxdistance restriction</param>
    public static Arc GetNearestArc(this LatLon location, IReadOnlyCollection<Arc> candidates, double maxdistance) {
      // Delegates with ignoreIntersections set to false.
      return location.GetNearestArc(candidates, false, maxdistance);
    }

    /// <summary>
    /// Candidates are searched in parallel, and the lock keeps the comparison with bestDist and the
    /// three updates together. Because the test is &lt;=, a candidate exactly at maxdistance is
    /// accepted, and among equally near arcs the thread that takes the lock last wins. When no
    /// candidate is within range, the returned arc is null.
    /// </summary>
    public static Arc GetNearestArc(this LatLon location, IEnumerable<Arc> candidates, bool ignoreIntersections, double maxdistance, out Node referenceNode) {
      Arc bestEdge = null;
      referenceNode = null;
      var bestDist = maxdistance;
      ValuePair<Node, Node> bestNearestSegment = default;

      object lockObject = new object();

      Parallel.ForEach(candidates, arc => {
        // With ignoreIntersections only the arc's own Nodes are searched; otherwise
        // GetAllNodes(true) supplies the node list.
        var nodes = ignoreIntersections ? arc.Nodes.ToList() : arc.GetAllNodes(true);
        double dist;
        var nearestSegment = SyralorHelper.GetNearestSegment(location, nodes, out dist);

        lock (lockObject) {
          if (dist <= bestDist) {          
            bestDist = dist;
            bestEdge = arc;
            bestNearestSegment = nearestSegment;            
          }
        }
        
      });

      // The reference node is the First node of the winning segment.
      referenceNode = bestNearestSegment.First;

      return bestEdge;
    }

    public static IReadOnlyCollection<Intersection> GetIntersections(this IEnumerable<Arc> arcs, bool useDisabledArcs = false) {
      var arcList = arcs.ToList();

      // Disabled arcs are dropped unless useDisabledArcs is true, so their intersections appear
      // only when an enabled arc also touches them.
      if (!useDisabledArcs)
        arcList = arcList.Where(a => !a.IsDisabled).ToList();

      return arcList.GetBeginIntersections().Union(arcList.GetEndIntersections()).Distinct().ToList();
    }

    public static IEnumerable<Intersection> GetBeginIntersections(this IEnumerable<Arc> arcs) {
      return arcs.Select(a => a.Begin).Distinct();
    }

    public static IEnumerable<Intersection> GetEndIntersections(this IEnumerable<Arc> arcs) {
      return arcs.Select(a => a.End).Distinct();
    }

    public static double GetLength(this IEnumerable<Arc> arcs, DistanceUnit unit, bool ignoreReverses = false) {
      var countedArcs = new HashSet<Arc>();
      double result = 0;

      foreach (var arc in arcs) {
        // With ignoreReverses, an arc is skipped when its Reverse was already counted: for A
        // followed by A.Reverse, only A's length is added. Only the Reverse is looked up, so the
        // same arc listed twice is summed twice.
        if (!ignoreReverses || !countedArcs.Contains(arc.Reverse)) {
          result += arc.GetLength(unit);
          countedArcs.Add(arc);
        }
      }

      return result;
    }

    #endregion
  }
}
