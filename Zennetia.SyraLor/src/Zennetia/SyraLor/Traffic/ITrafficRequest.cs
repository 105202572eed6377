using System.Collections.Generic;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Interface representing a typed traffic collection class.
   /// </summary>
   public interface ITrafficRequest
      : IEnumerable<ITrafficItem>
   {
      /// <summary>
      /// Count of traffic items present.
      /// </summary>
      int Count { get; }

      /// <summary>
      /// Access to individual traffic items.
      /// </summary>
      ITrafficItem this[ int idx ] { get; }
   }
}
