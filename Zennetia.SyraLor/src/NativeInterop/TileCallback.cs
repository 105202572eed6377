/*
 * Delegate called with the parameters of one tile; it returns nothing.
 */
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop
{
    internal delegate void TileCallback(TileParams tile);
}
