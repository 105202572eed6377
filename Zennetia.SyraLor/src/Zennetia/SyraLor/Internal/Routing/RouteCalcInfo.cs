/*
 * Four int counters for one route calculation: links evaluated, universes, appearances and
 * constraint reruns.
 */
namespace Zennetia.SyraLor.Internal.Routing
{
    [MakeNativeStruct("routing/routecalcinfo_gen.h", "RouteCalcInfo")]
    internal struct RouteCalcInfo
    {
        public int LinksEvaluated;
        public int Universes;
        public int Appearances;
        public int ConstraintReruns;
    }
}
