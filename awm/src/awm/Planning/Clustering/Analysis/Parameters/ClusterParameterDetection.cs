/*
 * Derives descriptive figures for clusters of collection points: the number of points, the total
 * kilometres of the cluster's arcs and, when a route exists, the kilometres driven while
 * collecting and on arcs whose street contains "/A". From these it computes a point density per
 * kilometre and the mean along-arc gap between neighbouring linked points on each arc. The
 * single-cluster Classify does all the work. The collection overload only gathers its results into
 * a dictionary keyed by cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using zalnetec.awm.Gis;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Waste.CollectionPoints;
using Zalnetec.Library.Extensions;
using Zennetia.SyraLor;

namespace zalnetec.awm.Planning.Clustering.Analysis.Parameters
{
    public class ClusterParameterDetection
    {
        /// <summary>
        /// Dictionary.Add throws if the same cluster appears twice in the input sequence.
        /// </summary>
        public Dictionary<Cluster, ClusterParameters> Classify(IEnumerable<Cluster> clusters)
        {
            var results = new Dictionary<Cluster, ClusterParameters>();
            foreach (var cluster in clusters)
            {
                results.Add(cluster, this.Classify(cluster));
            }

            return results;
        }

        public ClusterParameters Classify(Cluster c)
        {
            var classification = new ClusterParameters();
            
            classification.NrOfCollectionPoints = c.CollectionPoints.Count();
            var arcs = c.GetArcs();
            classification.NetworkKilometersTotal = arcs.Sum(a => a.GetLength(DistanceUnit.Kilometers));
            // Without a route, both route-based kilometre figures stay at zero.
            if (c.Route != null)
            {
                // Sections are kept one entry each, so an arc covered by two demand sections is
                // counted twice in the collection total.
                var collectionSections = c.Route.Sections.Where(s => s.Demand).ToList();
                var collectionArcs = collectionSections.Select(s => s.Arc).ToList();
                classification.NetworkKilometersInCollection = collectionArcs.Sum(a => a.GetLength(DistanceUnit.Kilometers));
                // Highway length is taken over every route section, whether it collects or not.
                var highwayArcs = c.Route.Sections.Select(s => s.Arc).Where(a => a.Address.Street.Contains("/A")).ToList();
                classification.HighwayKilometersInRoute = highwayArcs.Sum(a => a.GetLength(DistanceUnit.Kilometers));
            }
            // Points per kilometre of network. Left at zero when the network has no length.
            if (classification.NetworkKilometersTotal > 0)
            {
                // For example, 12 points on 4 km of network gives 3 points per kilometre.
                classification.PointsPerKilometer = classification.NrOfCollectionPoints / classification.NetworkKilometersTotal;
            }

            var distancesBetweenCollectionPoints = new List<double>();
            foreach (var arc in arcs)
            {
                var scenarioLinksOnTheArc = c.Set.Scenario.GetLinks(arc).ToList();
                // Links are ordered by where their node sits in the arc's node list, so
                // consecutive entries are neighbours along the arc.
                scenarioLinksOnTheArc.Sort((sl1, sl2) => sl1.Arc.Nodes.IndexOf(sl1.Node).CompareTo(sl2.Arc.Nodes.IndexOf(sl2.Node)));
                // An arc with n linked points yields n-1 gaps; an arc with fewer than two linked
                // points adds nothing.
                for (int i = 0; i < scenarioLinksOnTheArc.Count - 1; i++)
                {
                    var scenarioLink1 = scenarioLinksOnTheArc[i];
                    var scenarioLink2 = scenarioLinksOnTheArc[i + 1];
                    var pointsOnArc = arc.Nodes.GetRange(scenarioLink1.Node, scenarioLink2.Node).ToList();
                    // The gap is the path length over the nodes between the two links, in metres,
                    // unlike the kilometre figures above.
                    distancesBetweenCollectionPoints.Add(pointsOnArc.Distance(DistanceUnit.Meters));
                }
            }
            // Left at zero when no arc holds two or more linked points.
            if (distancesBetweenCollectionPoints.Count > 0)
            {
                classification.AverageCollectionPointDistance = distancesBetweenCollectionPoints.Average();
            }

            classification.AvgSpeedDump = 10;

            var classSearch = new StringBuilder();
            if (classification.HighwayKilometersInRoute > 0)
            {
                classSearch.Append("A");
            }
            else
            {
                classSearch.Append("L");
            }
            return classification;
        }
    }

    public class ClusterParameters
    {
        public int NrOfCollectionPoints { get; set; }
        public double AvgSpeedApproach { get; set; }
        public double AvgSpeedCollection { get; set; }
        public double AvgSpeedConnection { get; set; }
        public double AvgSpeedDumpDriving { get; set; }
        public double AvgSpeedDump { get; set; }
        public double AvgSpeedReturn { get; set; }
        public string ClassificationName { get; set; }
        public double NetworkKilometersTotal { get; set; }
        public double NetworkKilometersInCollection { get; set; }
        public double PointsPerKilometer { get; set; }
        public double HighwayKilometersInRoute { get; set; }
        public double PointsPerSquareKilometer { get; set; }

        public double AverageCollectionPointDistance { get; set; }
    }
}
