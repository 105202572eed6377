/*
 * Solver names and solver types. In both enums the first member is 0, which makes it the default.
 */
using zalnetec.awm.Protocols.Iop;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Optimizations
{
    public enum SolverName
    {
        CPlex = 0,
        Christofides = 1,
        Concorde = 2
    }

    public enum SolverType
    {
        Beliebig = 0,
        Heuristisch = 1,
        Exakt = 2
    }
}
