/*
 * Flags for bridge and tunnel roads; Both equals Bridge | Tunnel.
 */
using System;

namespace zalnetec.Road_Network.Objects
{
    [Flags]
    public enum BridgeOrTunnel
    {
        None = 0,
        Bridge = 1,
        Tunnel = 2,
        Both = 3,
    }
}
