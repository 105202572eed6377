/*
 * Adds to a cluster every collection point of the scenario that lies in any of the given regions
 * and that ClusterHelper.CanAdd accepts, reporting progress through the Verbose base.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Planning.Scenarios;
using System.Collections.Generic;

namespace zalnetec.awm.Planning.Clustering.Tools
{
    public class RegionImportTool : Verbose
    {
        private Scenario scenario;
        private Cluster cluster;
        private System.Collections.Generic.IList<GeographicRegion> regions;

        public RegionImportTool(Scenario scenario, Cluster cluster, IList<GeographicRegion> regions) : base(false)
        {
            this.scenario = scenario;
            this.cluster = cluster;
            this.regions = regions;
        }

        /// <summary>
        /// For each region every addable point found inside it is added.
        /// </summary>
        public void Execute()
        {
            foreach (var region in this.regions)
            {
                // The counter restarts for each region, so progress runs from 0 again for each
                // one; it is an integer percentage of scenario.Network.Count.
                int i = 0;
                foreach (var p in this.scenario.CollectionPoints)
                {
                    this.OnProgressChanged(i++ * 100 / this.scenario.Network.Count);
                    // CanAdd is tested before the region check, and a point is added only when
                    // both pass.
                    if (ClusterHelper.CanAdd(p, this.cluster, true, true))
                    {
                        if (region.Contains(p.Position))
                        {
                            this.cluster.Add(p, null);
                        }
                    }
                }
            }
            this.OnFinished(string.Empty);
        }
    }
}
