using System.Runtime.CompilerServices;
namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// An enumeration of possible routing cost types
	/// </summary>	
	public enum RouteCostUnits
      : int
   {
		/// <summary>
		/// Time in seconds
		/// </summary>
		Seconds = 0, 

		/// <summary>
		/// Distance in meters
		/// </summary>
		Meters = 1,

		/// <summary>
		/// Distance in kilometers
		/// </summary>
		Kilometers = 2,

		/// <summary>
		/// Distance in yards
		/// </summary>
		Yards = 3,

		/// <summary>
		/// Distance in miles
		/// </summary>
		Miles = 4, 
		
		/// <summary>
		/// An abstract currency
		/// </summary>
		Currency = 5,

		/// <summary>
		/// Custom route cost.
		/// </summary>
		Custom = 6,

		
	};
}
