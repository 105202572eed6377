using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// How the reference link IDs relate to the traffic on that link.
   /// </summary>
   [MakeNativeEnum( "TrafficDirectionType.h", "TrafficDirectionType", "TrafficDirection_" )]
   public enum TrafficDirectionType
      : int
   {
      /// <summary>
      /// Direction is not specified (bi-directional)
      /// </summary>
      NotSpecified,

      /// <summary>
      /// Traffic direction is specified in the direction of the href element.
      /// </summary>
      FromRef,

      /// <summary>
      /// Traffic direction is specified in the opposite direction of the href element.
      /// </summary>
      ToRef,
   }
}
