/*
 * Caches super tiles by string key and supports evicting one entry or soft-removing a given tile.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface ISuperTileCache
    {
        void Add(SuperTile superTile);
        bool TryGetSuperTile(string key, out SuperTile superTile);
        bool DiscardOneSuperTile();
        void SoftRemove(SuperTile superTile);
    }
}
