using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
#pragma warning disable 0169, 0649 // members were never used 

[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
[MakeNativeStruct("routing/strategy/strategy_gen.h","NetworkLoadingParamsData")]
internal unsafe partial struct NetworkLoadingParamsData {
    
    // EllipseParams
    public EllipseNetworkParamsData EllipseParams;
    
    // EnableSausage
    [MarshalAs(UnmanagedType.I1)]
    public bool EnableSausage;
}

#pragma warning restore 0169, 0649 // members were never used 

}
