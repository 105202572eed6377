using System;

namespace Zennetia.SyraLor.Traffic
{
	/// <summary>
	/// Interface representing a general source of traffic estimates
	/// </summary>
	public interface ITrafficSource
      : IGenericTrafficSource
	{
      /// <summary>
		/// Gets the traffic speed of the requested tmc at the given time.  
		/// </summary>
      /// <param name="tmc">A valid Tmc code to query the speed of.</param>
		/// <returns>The traffic speed for the requested tmc and time</returns>
		TrafficInfo GetTrafficInfo( string tmc, DateTime time );
		
      /// <summary>
      /// Gets the traffic speed of the requested tmc at the given time and time zone.  
      /// </summary>
      /// <param name="tmc">A valid Tmc code to query the speed of.</param>
      /// <param name="timezone">
      /// The time zone the traffic speed is being queried for. Some Traffic sources ignore this property.
      /// </param>
      /// <returns>The traffic speed for the requested tmc and time</returns>
      TrafficInfo GetTrafficInfo( string tmc, DateTime time, TimeZone timezone );


      /// <summary>
      /// The time that the traffic source was created.
      /// </summary>
      DateTime CreatedTime
      {
         // Lets callers tell how old the source's estimates are.
         get;
      }
	}
}
