/*
 * Separates client-request tiles from initial and ongoing seeding; ClientRequest is zero.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    internal enum TileGenerationSource
    {
        ClientRequest,
        InitialSeeding,
        OngoingSeeding,
    }
}
