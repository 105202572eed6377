/*
 * Separates local maps from overlays; LocalMap is the zero default.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    public enum MapType
    {
        LocalMap,
        MapOverlay
    }
}
