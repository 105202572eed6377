/*
 * A sequential, ANSI-charset struct whose field order and field sizes mirror a native layout, so
 * reordering, adding or retyping a field shifts the offset of every field after it. Each bool is
 * marshalled as one byte rather than the default four-byte form. The four arrays are embedded
 * inline, each holding five doubles.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
#pragma warning disable 0169, 0649 // members were never used 

[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
[MakeNativeStruct("routing/strategy/strategy_gen.h","LazyNetworkLoadingParamsDataGen")]
internal unsafe partial struct LazyNetworkLoadingParamsData {
    
    // EnableLazyNetworkLoading
    [MarshalAs(UnmanagedType.I1)]
    public bool EnableLazyNetworkLoading;
    
    // UseLazyNetworkLoadingBeforeFirstGrowth
    [MarshalAs(UnmanagedType.I1)]
    public bool UseLazyNetworkLoadingBeforeFirstGrowth;
    
    // EnableBidirectionalSearch
    [MarshalAs(UnmanagedType.I1)]
    public bool EnableBidirectionalSearch;
    
    // PerformFullSearch
    [MarshalAs(UnmanagedType.I1)]
    public bool PerformFullSearch;
    
    // UseNlcLinks
    [MarshalAs(UnmanagedType.I1)]
    public bool UseNlcLinks;
    
    // UseFcLinks
    [MarshalAs(UnmanagedType.I1)]
    public bool UseFcLinks;
    
    // HighNlcClassOnly
    [MarshalAs(UnmanagedType.I1)]
    public bool HighNlcClassOnly;
    
    // HighFcClassOnly
    [MarshalAs(UnmanagedType.I1)]
    public bool HighFcClassOnly;
    
    // FcTileRangeKm
    public const int FcCount = 5;

    /// <summary>
    /// SizeConst repeats the literal 5 rather than using FcCount, so changing FcCount alone leaves
    /// the marshalled layout unchanged. Both Fc arrays must supply five elements each when the
    /// struct is marshalled.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=5)]
    public double[] FcTileRangeKm;
    
    // FcTileSizeDeg
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=5)]
    public double[] FcTileSizeDeg;
    
    // NlcTileRangeKm
    public const int NlcCount = 5;

    /// <summary>
    /// The same rule as for the Fc arrays: this 5 is independent of NlcCount, and both Nlc arrays
    /// must hold five doubles.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=5)]
    public double[] NlcTileRangeKm;
    
    // NlcTileSizeDeg
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=5)]
    public double[] NlcTileSizeDeg;
    // LowClassExtendedRangeMultiplier
    public double LowClassExtendedRangeMultiplier;

    // EnableLazyNetworkForSuperlinks
    [MarshalAs(UnmanagedType.I1)]
    public bool EnableLazyNetworkForSuperlinks;
    
    // SuperlinksTileRangeKm
    public double SuperlinksTileRangeKm;
    
    // SuperlinksTileSizeDeg
    public double SuperlinksTileSizeDeg;
}

#pragma warning restore 0169, 0649 // members were never used 

}
