using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
   [MakeNativeEnum("routetypes.h",(string)null,"")]
   [Unobfuscated]
   internal enum RouteTypes
      : int
   {
      /// <summary>
      /// The order must match routetypes.h: PointToPoint is 0 through PointToPointNoNetwork is 4.
      /// </summary>
      PointToPoint,
      Matrix,
      Highlight,
      ReachableArea,
      PointToPointNoNetwork,
      // a route the contraction hierarchies must not serve; its network is loaded as usual
      PotentiallyHazardous

   };
}
