namespace Zennetia.SyraLor.Routing
{
   using Internal;

   [Unobfuscated]
   internal enum OptimizeStopOptions
   {
      /// <summary>
      /// No optimization.
      /// </summary>
      None = 0x00,

      /// <summary>
      /// Use stop windows.
      /// </summary>
      UseWindows = 0x01,
      
      /// <summary>
      /// Use timed traffic.
      /// </summary>
      UseTimedTraffic = 0x02
   };
}
