using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
#pragma warning disable 0169, 0649 // members were never used 

[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
[MakeNativeStruct("routing/strategy/strategy_gen.h","EllipseNetworkParamsData")]
internal unsafe partial struct EllipseNetworkParamsData {
    
    // MajorAxisExtensionFactor
    public double MajorAxisExtensionFactor;
    
    // MajorAxisMinExtension
    public double MajorAxisMinExtension;
    
    // MajorAxisMaxExtension
    public double MajorAxisMaxExtension;
    
    // MaxFlattening
    public double MaxFlattening;
}

#pragma warning restore 0169, 0649 // members were never used 

}
