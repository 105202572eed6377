using System;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// Enum Describing the way a vehicle can cross a road
	/// </summary>
	public enum RoadCrossingBehavior
	{
		/// <summary>
		/// The crossing is allowed
		/// </summary>
		Allowed,

		/// <summary>
		/// The crossing is discouraged
		/// </summary>
		Discouraged,
		
		/// <summary>
		/// The crossing is forbidden
		/// </summary>
		Forbidden
	}
}
