/*
 * Declares a cdecl callback that unmanaged code can call with tree and data pointers plus a
 * managed object, and a pair of a ulong key and a uint value.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Indexes
{
    [Unobfuscated, UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void BTreeResult(
        IntPtr btree,
        IntPtr data,
        object obj);

    [MakeNativeStruct("BTreeUlongKeyVal_gen.h", "BTreeUlongKeyValue")]
    struct BTreeUlongKeyValue
    {
        public ulong key;
        public uint value;
    }
}
