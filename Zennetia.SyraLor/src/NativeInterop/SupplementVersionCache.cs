/*
 * Binds the generic versioned cache to style supplements, adding no members.
 */
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    class SupplementVersionCache : VersionedCache<IStyleSupplement> 
    {
    }
}
