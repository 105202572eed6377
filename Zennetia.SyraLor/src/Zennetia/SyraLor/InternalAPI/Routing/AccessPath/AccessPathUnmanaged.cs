/*
 * Native AccessPath layout: a uint count of intersection points and a PathPoint pointer, whose
 * native defaults are 0 and NULL.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [MakeNativeStruct("routing/AccessPath.h", "AccessPath", "AccessPath")]
    internal struct AccessPathUnmanaged
    {
        [NativeInterop.DefaultString("0")]
        public uint NumIntersectionPoints;

        [NativeInterop.DefaultString("NULL")]
        [CustomNativeType("PathPoint*")]
        public IntPtr IntersectionPoints;
    }
}
