/*
 * Cdecl callback for native code. It takes a raw NativeTableQuery pointer and the bounding
 * Rectangle by reference, so it needs an unsafe context.
 */
namespace NativeInterop
{
    [System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal unsafe delegate void TableQueryCallback(Zennetia.SyraLor.Repositories.NativeTableQuery* query, ref Zennetia.SyraLor.Rectangle bbox);
}
