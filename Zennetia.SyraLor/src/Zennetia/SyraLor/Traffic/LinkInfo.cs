using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Traffic;
namespace Zennetia.SyraLor.Traffic
{
#pragma warning disable 0169, 0649 // members were never used 

[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
[MakeNativeStruct("linkinfo_gen.h","LinkInfo",new string[] { "SyraLor" },8)]
internal unsafe partial struct LinkInfo {
    
    // offset
    public FeatureInfo offset;
    
    // linkId
    [CustomNativeType("LINKID")]
    public UInt64 linkId;
    
    // time
    [CustomNativeType("OS_TIME_T")]
    public UInt64 time;
    
    // tmcs
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
    [CustomNativeArray("uint", 16)]
    public fixed UInt32 tmcs[16];
    
    // routeFlagsPtr
    [CustomNativeType("const link_flags*")]
    public IntPtr routeFlagsPtr;
    
    // direction
    public TrafficDirectionType direction;
    
    // streetPtr
    [CustomNativeType("MapStreet*")]
    public IntPtr streetPtr;
    
    // timeZonePtr
    [CustomNativeType("TimeZone*")]
    public IntPtr timeZonePtr;
    
    // trafficSpeedMph
    public Int32 trafficSpeedMph;
    
    // sourceTrafficSpeedMph
    public Int32 sourceTrafficSpeedMph;
    
    // linkNo
    public UInt32 linkNo;
    
    // routeFlags
    public UInt32 routeFlags;
    
    // category
    public Byte category;
    
    // linkIsMaskPtr
    [CustomNativeType("uint32*")]
    public IntPtr linkIsMaskPtr;
    // trafficPriority
    public Byte trafficPriority;

    // originalHereTrafficDirection
    public TrafficDirectionType originalHereTrafficDirection;
}

#pragma warning restore 0169, 0649 // members were never used 

}
