/*
 * Managed callback that receives a Rectangle of points, a ushort distance, byte flags and the
 * string flags2.
 */
namespace NativeInterop
{
    internal delegate void LinkCallback(Zennetia.SyraLor.Rectangle points, ushort distance, byte flags, string flags2);
}
