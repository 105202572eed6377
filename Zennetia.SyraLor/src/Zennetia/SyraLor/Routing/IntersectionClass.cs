/*
 * Four internal constants, Intersection through OverlayIntersection, valued 0 to 3 in declaration
 * order.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
   [Unobfuscated]
   internal enum IntersectionClass
   {
      Intersection,
      VirtualIntersection,
      StopIntersection,
      OverlayIntersection,
   }
}
