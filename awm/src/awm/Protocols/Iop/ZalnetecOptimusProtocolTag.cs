/*
 * Protocol tags, explicitly numbered 0 to 12 in declaration order. Type is 0 and therefore the
 * default.
 */
using System;

namespace zalnetec.awm.Protocols.Iop
{
    public enum ZalnetecOptimusProtocolTag
    {
        Type = 0,
        DatabaseUsername = 1,
        DatabasePassword = 2,
        DatabaseHostname = 3,
        DatabaseName = 4,
        SolverName = 5,
        Scenario = 6,
        MaxDistanceLocationToReference = 7,
        Cluster = 8,
        End = 9,
        Start = 10,
        Route = 11,
        OverwriteResults = 12
    }
}
