/*
 * Pairs one area, fixed at construction, with summary values that are constants rather than
 * computed from it.
 */
namespace zalnetec.awm.Planning.Clustering
{
    public class ClusterMetaData
    {
        public ClusterMetaData(Cluster cluster)
        {
            Cluster = cluster;
        }

        /// <summary>
        /// Only the constructor assigns this, and it accepts null without a check.
        /// </summary>
        public Cluster Cluster { get; private set; }

        /// <summary>
        /// Always returns 0.0, whatever the cluster.
        /// </summary>
        public double Coverage { get { return 0.0; } }

        public int NrOfComponents { get { return 0; } }
    }
}
