/*
 * Builds a T from a stream; out T lets a builder of a derived type serve where a base type is
 * expected.
 */
using System.IO;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public delegate T TileCreationFunc<out T>(Stream arg);
}
