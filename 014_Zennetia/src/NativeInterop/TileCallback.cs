using Zennetia.SyraLor.GeoStream;

namespace NativeInterop
{
    /// <summary>
    /// Called with the parameters of one tile.
    /// </summary>
    internal delegate void TileCallback(TileParams tile);
}
