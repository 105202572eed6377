/*
 * Pairs one coverage bin with one cluster; custom rule implementations are typed on this
 * container.
 */
using zalnetec.awm.Planning.Clustering;
using zalnetec.awm.Planning.Clustering.Coverage;

namespace zalnetec.awm.RuleEngine.Container
{
    public class RuleFieldNameContainer
    {
        public ClusterSetCoverage.BinCoverage BinCoverage { get; set; }

        public Cluster Cluster { get; set; }
    }
}
