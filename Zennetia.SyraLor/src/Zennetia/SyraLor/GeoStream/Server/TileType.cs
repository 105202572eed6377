/*
 * Splits tiles into Raster, the zero default, and Vector.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Unobfuscated]
    internal enum TileType
    {
        Raster, Vector
    }
}
