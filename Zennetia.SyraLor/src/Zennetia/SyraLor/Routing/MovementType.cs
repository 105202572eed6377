using System;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	///     Defines a type of movement for a note.  These could describe movements such as a right hand turn or a 3rd gear change etc
	/// </summary>
	[Flags]
	public enum MovementType
     : int
   {
      //low order nibble represents gears
      None = 0x00,    
      /// <summary>
      /// Gears are numbers in the low nibble, not bits. Third (0x03) equals First | Second, so read
      /// the gear with (value &amp; 0x0F) and compare for equality.
      /// </summary>
      First = 0x01,   //gear's
      Second = 0x02,   
      Third = 0x03,    
      Fourth = 0x04,   
      Fifth = 0x05,    
      Sixth = 0x06,    

      //turns
      Left = 0x0020,        // also indicates an exit
      /// <summary>
      /// The turn and ferry flags start at 0x20, so they can be combined with a gear without
      /// overlapping the low nibble.
      /// </summary>
      Right = 0x0040,         // also indicates an exit
      Merge = 0x0080,       // use with a turn

      //driving side
      DrivingSide = 0x0100,    //walking only

      Turn = 0x0800,         // generic - intersection
      UTurn = 0x1000,        // intersection
      Roundabout = 0x2000,   // roundabout

      
      EmbarkFerry = 0x004000,
      DisembarkFerry = 0x008000,
      ChangeFerry = 0x010000,

      LeaveFreeway = 0x020000,
      JoinFreeway = 0x040000,
      ChangeFreeways = 0x080000,

      Depart = 0x100000,   
      Arrive = 0x200000,  

      Split = 0x400000,

      SkipBypass = 0x800000,
      ExitRamp = 0x1000000,  // the ramp leaves on the exit side (not set for left exits)
      RampMovement = ChangeFreeways, // freeway to freeway ramp
      Exit = LeaveFreeway,   // freeway to street ramp
   }
}
