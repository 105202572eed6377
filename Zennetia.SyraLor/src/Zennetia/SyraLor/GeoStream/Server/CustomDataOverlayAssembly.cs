/*
 * Holds only the compile-time constant Name; the struct carries no instance data.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [Unobfuscated]
    internal struct CustomDataOverlayAssembly
    {
        public const string Name = "CustomData";
    }
}
