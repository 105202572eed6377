/*
 * Six internal constants valued 0 to 5: RunAborted is 3, NoRoutesPossible is 4 and
 * EarlyReturnRequested is 5.
 */
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
   [MakeNativeEnum("runresult.h",(string)null,"")]
   [Unobfuscated]
   internal enum RunResult
      : int
   {
      NoRoutesFound,
      FoundRoute,
      ReachedMaxCost,
      
      RunAborted,
      NoRoutesPossible,

      EarlyReturnRequested,	 
   }
}
