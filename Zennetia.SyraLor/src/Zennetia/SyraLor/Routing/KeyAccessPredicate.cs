using System;

namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Base function called when checking if a key is accessible. Allows checking against a supplied LatLon path for constraints and accessibility.
   /// </summary>
   public delegate bool KeyAccessPredicate( LatLon constraintStart, LatLon constraintEnd, ulong linkId, DateTime time, TimeZone timezone );
}
