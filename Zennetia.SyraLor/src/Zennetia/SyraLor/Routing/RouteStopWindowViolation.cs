namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Describes whether a RouteStop matches and open window for a route
   /// </summary>
   public enum RouteStopWindowViolation
   {
      /// <summary>
      /// No windows set, or window constraint satisfied.
      /// </summary>
      None,

      /// <summary>
      /// Destination will mean you are too late to meet commitment.
      /// </summary>
      TooLate,

      /// <summary>
      /// You cannot arrive at destination until after the post time has expired.
      /// </summary>
      TooEarly
   }
}
