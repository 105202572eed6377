/*
 * Describes native allocators. AllocatorInfo mirrors a struct holding one allocator's type, byte
 * usage and block count. AllocatorType names the allocators with fixed values. Three cdecl
 * delegates let unmanaged code hand allocator info, allocation data or a stack pointer back to
 * managed callbacks.
 */
using System;
using System.Runtime.InteropServices;

namespace Zennetia.SyraLor.Internal
{
    [MakeNativeStruct("allocatorinfo.h", 
        "allocatorinfo_t")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AllocatorInfo
    {
        /// <summary>
        /// Declared to native code as int, which matches the enum's int underlying type.
        /// </summary>
        [CustomNativeType("int")]
        public AllocatorType type;
        public ulong usage;   // total used, in bytes
        public int numblocks;
    }


    [MakeNativeEnum("allocatorType.h", 
        "AllocatorType",
        "AllocatorType")]
    public enum AllocatorType
    {
        /// <summary>
        /// All 22 values are explicit and distinct, so the members can be reordered without
        /// renumbering; native code expecting these numbers must stay in step.
        /// </summary>
        Default =               0x2A,
        FragmentHeap =          0x46,
        Routing =               0x52,
        RoutingAppearance =     0x41,
        RoutingSuperleg =       0x53,
        RoutingInterReset =     0x69,
        RoutingInterResetFull = 0x49,
        LinkEdits =             0x4C,
        Mapper =                0x4D,
        Matrix =                0x58,
        DataQuery =             0x51,
        ReverseGeoCode =        0x47,
        Temporary =             0x54,
        PngCache =              0x50,
        PngCacheDecoder =       0x64,
        Repository =            0x72,
        PageCache =             0x70,
        DDGC =                  0x44,
        Traffic =               0x74,
        GBPager =               0x67,
        ForwardGeocoder =       0x66,
        QueryStreets =          0x71,
    }


    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetAllocInfoDelegate(AllocatorInfo info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetAllocationDataDelegate(AllocationData info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void GetTrackedAllocDelegate(IntPtr stack);
}
