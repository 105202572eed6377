/*
 * Mirrors a native struct of five unsigned int fields, laid out in order so that managed and
 * native offsets match.
 */
using System.Runtime.InteropServices;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// With Pack = 4, the five uints sit at offsets 0, 4, 8, 12 and 16, giving a 20-byte struct
    /// with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [MakeNativeStruct("allocationdata.h", "allocationdata_t")]
    public struct AllocationData
    {
        [CustomNativeType("unsigned int")]
        public uint freeBlock;
        [CustomNativeType("unsigned int")]
        public uint normalBlock;
        [CustomNativeType("unsigned int")]
        public uint crtBlock;
        [CustomNativeType("unsigned int")]
        public uint ignoreBlock;
        [CustomNativeType("unsigned int")]
        public uint clientBlock;
    }
}
