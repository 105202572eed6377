/*
 * Arc attributes used in clustering. None is 0, the default.
 */
namespace zalnetec.awm.Planning.Clustering
{
    public enum ClusterArcAttribute
    {
        None = 0,
        NoDemand = 1
    }
}
