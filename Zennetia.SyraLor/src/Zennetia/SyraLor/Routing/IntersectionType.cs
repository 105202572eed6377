using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
	[Unobfuscated]
	internal enum IntersectionType
	{
		int_None = 0, // Intersection from an anomaly in the network.
		TJunction, 
		int_YSplit, 
		int_YJoin,
		FourWay,			
		int_Complex,		// 4 or more links
		int_SkipBypass = 6,	// Essentially a junction where you have to continue, or backtrack.

		int_RoundAboutEntry = 7,
		int_RoundAboutInside,   // no intersection - special case so that the roundabout exits are counted correctly in the vehicle
		int_RoundAboutExit,
		
		int_RampExit = 10,
		int_RampEntry,

		int_IntersectionEntry = 12, // Driving into an intersection, shouldn't really be called an intersection.
		int_IntersectionExit,       // Driving out of an intersection, shouldn't really be called an intersection.

		int_ChangeFerry = 14,		// Must change ferries at terminal
		int_UTurn,
		int_InsideIntersection,

		/// <summary>
		/// The implicit values run from 14: int_UTurn is 15, int_InsideIntersection is 16,
		/// int_Split is 17 and int_Continue is 18. The explicit 19 that follows must stay
		/// consistent with this.
		/// </summary>
		int_Split,					// Route Continues down one link of many

		int_Continue,
		
		int_EmbarkFerry = 19,
		int_DisembarkFerry,

		int_Departure = 21, // not visibly rendered - used for calculations only
		
		/// <summary>
		/// Takes the value 22, following int_Departure = 21.
		/// </summary>
		int_EndPoint, // End of a road.
	}
}
