using System;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Interface describing an individual item of traffic that needs to be specified in a TrafficRequest object.
   /// </summary>
   public interface ITrafficItem
   {
      /// <summary>
      /// Street of link.
      /// </summary>
      Street Street
      {
         get;
      }

      /// <summary>
      /// LinkNumber of link.
      /// </summary>
      uint LinkNumber
      {
         get;
      }

      /// <summary>
      /// StreetLink of link.
      /// </summary>
      StreetLink StreetLink
      {
         get;
      }

      /// <summary>
      /// The traffic direction of the link.
      /// </summary>
      TrafficDirectionType Direction
      {
         get;
      }

      /// <summary>
      /// The TMC of the link. Is obsolete, please use TMCs.
      /// </summary>
      [Obsolete( "TMC is not used, please use TMCs instead.", false )]
      string TMC
      {
         get;
      }

      /// <summary>
      /// The link identifier that traffic speeds are requested for.
      /// </summary>
      ulong LinkId
      {
         get;
      }

      /// <summary>
      /// The time the traffic speed is to be calculated for.
      /// </summary>
      DateTime Time
      {
         get;
      }

      /// <summary>
      /// The time zone of the time the traffic speed is
      /// to be calculated for.
      /// </summary>
      Nullable<TimeZone> TimeZone
      {
         get;
      }

      /// <summary>
      /// The TMC codes for the link. This replaces the obsolete single TMC property, and the array
      /// may be empty when the link has no codes.
      /// </summary>
      string[] TMCs { get; }

      /// <summary>
      /// Sets the speed for an ITrafficItem
      /// </summary>
      void SetSpeed( double speed, SpeedUnit units );
   }
}
