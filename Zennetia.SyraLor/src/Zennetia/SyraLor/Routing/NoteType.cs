using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internal;


namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// There a number of types of data that need to report any changes throughout a route,
	/// all of this data is of a type note.  
	/// </summary>
	public enum NoteType
	{
		/// <summary>
		/// The vehicle is moving onto a new state.  
		/// All Mations assoiciated with the indicate state change should be reported 
		/// along with any other attributes possible (the name of the state for example)
		/// </summary>
		StateChange	= 0,

		/// <summary>
		/// Specific to  a note - The vehicle has joined a tollway
		/// </summary>
		TollwayBegins=1,

		/// <summary>
		/// Specific to  a note - The vehicle has left a tollway
		/// </summary>
		TollwayEnds = 2,

		/// <summary>
		/// Specific to  a note - The street name changes
		/// </summary>
		NameChange = 3,

		/// <summary>
		/// Specific to  a note - The freeway ends
		/// </summary>
		FreewayEnds = 4,

		/// <summary>
		/// Entering the vicinity of a waypoint
		/// </summary>
		WayPointApproaching = 5,

		/// <summary>
		/// passing a waypoint
		/// </summary>
		WayPointPassed = 6,

		/// <summary>
		/// A forced break in the route according to the vehicle specifications
		/// </summary>
		DrivingBreak = 7
	}
}
