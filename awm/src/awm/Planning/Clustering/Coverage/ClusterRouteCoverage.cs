/*
 * Measures how well a cluster's route serves the cluster's collection points. Update counts, for
 * each point with a vat collected at least once a year, how many demand sections of the route lie
 * on arcs the scenario links to that point. It then sorts those points into uncovered,
 * once-covered and multiply-covered lists, gathers demand sections that reach no cluster point,
 * and computes the covered share. The results are only filled in after Update runs with the
 * cluster's set, scenario and route present.
 */
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Waste.CollectionPoints;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace zalnetec.awm.Planning.Clustering.Coverage
{
    public class ClusterRouteCoverage
    {
        /// <summary>
        /// Counts, for each point, the demand sections that reach it; only points with a vat
        /// collected at least once a year get a key.
        /// </summary>
        private Dictionary<CollectionPoint, int> coverage = new Dictionary<CollectionPoint, int>(); 
        public ClusterRouteCoverage(Cluster cluster)
        {
            this.Cluster = cluster;
            this.UncoveredCollectionPoints = new List<CollectionPoint>();
            this.MultiplyCoveredCollectionPoints = new List<CollectionPoint>();
            this.CoveredCollectionPoints = new List<CollectionPoint>();
            this.NotRequiredCollectionSections = new List<ArcRouteSection>();
        }

        public Cluster Cluster { get; private set; }
        public IList<CollectionPoint> UncoveredCollectionPoints { get; private set; }
        public IList<CollectionPoint> CoveredCollectionPoints { get; set; }
        public IList<CollectionPoint> MultiplyCoveredCollectionPoints { get; private set; }
        public IList<ArcRouteSection> NotRequiredCollectionSections { get; set; }
        public double Percentage { get; private set; }
        public void Update()
        {
            // Nothing can be computed without these, so the results of an earlier Update are left
            // as they were.
            if(Cluster == null || Cluster.Set == null || Cluster.Set.Scenario == null || Cluster.Route == null)
            {
                return;
            }
            var sw = Stopwatch.StartNew();
            this.coverage.Clear();                     
            

            foreach (CollectionPoint collectionPoint in Cluster.CollectionPoints)
            {
                // Points with no vat collected yearly get no entry, so they appear in none of the
                // lists and do not count toward the percentage.
                if(collectionPoint.Vats.Count(x=>x.CollectionsPerYear > 0) > 0)
                {
                    this.coverage.Add(collectionPoint, 0);
                }                
            }
            
            foreach (ArcRouteSection section in Cluster.Route.Sections)
            {
                if(section.Demand)
                {
                    // Intersect yields distinct points, so one section adds at most 1 to a point;
                    // a point on two demand sections reaches 2 and counts as multiply covered.
                    foreach (CollectionPoint collectionPoint in Cluster.Set.Scenario.GetCollectionPoints(section.Arc).ToList().Intersect(Cluster.CollectionPoints.ToList()).ToList())
                    {
                        if (this.coverage.ContainsKey(collectionPoint))
                        {
                            this.coverage[collectionPoint] += 1;
                        }                        
                    }                                                            
                }
            }

            // New lists replace the old ones, so lists a caller took from an earlier Update keep
            // their old contents.
            this.CoveredCollectionPoints = new List<CollectionPoint>();
            this.UncoveredCollectionPoints = new List<CollectionPoint>();
            this.MultiplyCoveredCollectionPoints = new List<CollectionPoint>();
            this.NotRequiredCollectionSections = new List<ArcRouteSection>();

            foreach (var pair in coverage)
            {
                if(pair.Value == 0)
                {
                    this.UncoveredCollectionPoints.Add(pair.Key);
                }
                else if(pair.Value == 1)
                {
                    this.CoveredCollectionPoints.Add(pair.Key);
                }
                else
                {
                    this.MultiplyCoveredCollectionPoints.Add(pair.Key);
                }
            }

            foreach (var section in Cluster.Route.Sections.Where(x => x.Demand))
            {
                var collectionPointsOnArc = Cluster.Set.Scenario.GetCollectionPoints(section.Arc); 
                // This checks every cluster point, including those with no vat collected yearly.
                if (!Cluster.CollectionPoints.Intersect(collectionPointsOnArc).Any())
                {
                    NotRequiredCollectionSections.Add(section);
                }                
            }
                        
            // Points reached once or more count as covered; for example, 4 counted points with 1
            // uncovered give (4 - 1) / 4 * 100 = 75.
            this.Percentage = ((double)this.coverage.Count - (double)this.UncoveredCollectionPoints.Count) / (double)this.coverage.Count * 100;
            // Keeps only the once-covered points that the route itself reports, in the route's
            // order and without duplicates.
            this.CoveredCollectionPoints = Cluster.Route.GetCollectionPoints(Cluster.Set.Scenario, Cluster).Intersect(this.CoveredCollectionPoints).ToList();            
            sw.Stop();
        }
    }
}
