using System;

namespace Zennetia.SyraLor.Routing.ReachableArea
{
   /// <summary>
   /// Delegate type for progress function callched as a Reachable Area is generated.
   /// </summary>
   public delegate void ReachableAreaProgress( int percentComplete );
}
