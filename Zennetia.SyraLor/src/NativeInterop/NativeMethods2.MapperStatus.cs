using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    // The engine entry that GBGetMapperStatus wraps: the status of a mapper (NativeMapperHandle).
    internal partial class NativeMethods2
    {
        private delegate int HandleStatusDelegate([TypeName("gbmap_t*")] IntPtr mapper, out GBError delegateError, out IntPtr delegateErrorMessage);

        [NativeLibrary("syralor", EntryPoint = "_interop_GBGetMapperStatus", CallingConvention = CallingConvention.Cdecl)]
        static HandleStatusDelegate gbGetMapperStatus;
    }
}
