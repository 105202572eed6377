/*
 * Delegate marshalled with the Cdecl convention so native code can call it. It receives a user
 * pointer, link points, distance, flags, street info, a link number and a 64-bit link id.
 */
namespace NativeInterop
{
    using System;
    
    
    [System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [TypeNameAttribute("routeLinkResult")]
    internal delegate void RouteLinkResultCallback(System.IntPtr userObj, Zennetia.SyraLor.Rectangle points, ushort distance, ushort flags, Zennetia.SyraLor.FeatureInfo street, byte linkNum, ulong link_id);
}
