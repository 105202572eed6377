using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Internal;
namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// General types of speed sources that can be specified on a link.
	/// </summary>
	[MakeNativeEnum("speed_limit_source.h", "SpeedLimitSource")]
	public enum SpeedLimitSource
		: int
	{
		/// <summary>
		/// Posted.
		/// </summary>
		Posted = 'Y',

		/// <summary>
		/// Estimated.
		/// </summary>
		Estimated = 'E',

		/// <summary>
		/// Vehicle specification restriction.
		/// </summary>
		VehicleConstraint = 'V',

		/// <summary>
		/// Time dependent restriction.
		/// </summary>
		TimeDependentConstraint = 'T',

		/// <summary>
		/// Governmental/Regional/Country/State/State/District/Municipal government speed limit policy restrictions.
		/// </summary>
		RegionalPolicy = 'R',  

		/// <summary>
		/// Governmental/Regional/Country/State/State/District/Municipal government speed limit policy adjusted for time of day.
		/// </summary>
		TimeDependentRegionalPolicy = 'X',  

		/// <summary>
		/// Manual restriction.
		/// </summary>
		RoadEdit = 'D', 

		/// <summary>
		/// No speed limit.
		/// </summary>
		None = 'N',


		/// <summary>
		/// Unset speed limit source.
		/// </summary>
		Invalid = 0
	}
}
