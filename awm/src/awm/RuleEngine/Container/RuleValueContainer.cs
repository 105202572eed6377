/*
 * Wraps a single cluster set for the rule engine.
 */
using zalnetec.awm.Planning.Clustering;

namespace zalnetec.awm.RuleEngine.Container
{
    public class RuleValueContainer
    {
        public ClusterSet ClusterSet { get; set; }

    }
}
