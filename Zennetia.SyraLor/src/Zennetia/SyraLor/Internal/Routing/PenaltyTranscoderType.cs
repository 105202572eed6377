/*
 * Transcoder kinds None (0) and ApproximatedHistoricalTraffic (1), as returned by
 * GetTranscoderType.
 */
namespace Zennetia.SyraLor.Internal.Routing
{
    public enum PenaltyTranscoderType
    {
        None = 0,
        ApproximatedHistoricalTraffic = 1
    }
}
