/*
 * Quick is 0 and Full is 1; NumResetTypes equals 2, the count of values before it.
 */
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
   [MakeNativeEnum("reset_type.h","RouteResetType","RouteResetType")]
   [Unobfuscated]
   internal enum RouteResetType
      : int
   {
      Quick,
      Full,
      NumResetTypes
   }

}
