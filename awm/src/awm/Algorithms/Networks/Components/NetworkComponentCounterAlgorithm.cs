/*
 * Selects which algorithm counts network components, including strong and weak variants.
 */
namespace zalnetec.awm.Algorithms.Networks.Components
{
    public enum NetworkComponentCounterAlgorithm
    {
        DepthFirstSearch,
        Tarjan,
        QuickGraphStrong,
        QuickGraphWeak
    }
}
