/*
 * Five public constants valued 0 to 4, Surface through All.
 */
namespace Zennetia.SyraLor.Routing
{
   public enum RouteIndex
      : int
   {
      Surface,
      Arterial,
      Secondaries,   
      Highways,
      All

   }
}
