/*
 * Callback that receives one link as raw arguments: name and point pointers with their counts,
 * start coordinates, left and right values, a 64-bit link id, zip pointers, a time zone number and
 * extra data. It is tagged with the TypeName ReturnLink.
 */
using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
    [TypeName("ReturnLink")]
    internal delegate void NativeLinkCallback(IntPtr name, int num_names, int flags, uint start_x, uint start_y, IntPtr points, int pt_cnt, int z_start, int z_end, int lref, int ldelta, int rref, int rdelta, ulong linkid, IntPtr lzip, IntPtr rzip, int tznum, LinkExtraData extraData);
}
