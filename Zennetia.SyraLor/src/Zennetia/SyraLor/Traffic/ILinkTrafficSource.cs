using System;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Interface representing a Link based source of traffic estimates.
   /// </summary>
   public interface ILinkTrafficSource
      : IGenericTrafficSource
   {
      /// <summary>
      /// Gets the traffic speed for the given link id and time.
      /// </summary>
      TrafficInfo GetTrafficInfo( ulong linkId, TrafficDirectionType direction, DateTime time );


      /// <summary>
      /// Gets the traffic speed for the given link id and time.
      /// </summary>
      TrafficInfo GetTrafficInfo( ulong linkId, TrafficDirectionType direction, DateTime time, TimeZone timezone );

      /// <summary>
      /// The time that the traffic source was created.
      /// </summary>
      DateTime CreatedTime
      {
         // Lets callers tell how old the source's data is.
         get;
      }
   }
}
