using System;

namespace Zennetia.SyraLor.Transactional
{
	/// <summary>
	/// Properties that transaction items can have.
	/// </summary>
	public enum DataType
	{
		/// <summary>
		/// The property isn't known, this will only be used with data received from a remote source.
		/// </summary>
		Unknown,

		/// <summary>
		/// The property will be interpreted as a string.
		/// </summary>
		String,

		/// <summary>
		/// The property will be interpreted as a time.
		/// </summary>
		Time,

		/// <summary>
		/// The property will be interpreted as an integer.
		/// </summary>
		Integer,

		/// <summary>
		/// The property will be interpreted as a polygon string.
		/// </summary>
		Polygon,

		/// <summary>
		/// The property will be interpreted as a latlon.
		/// </summary>
		LatLon,

		/// <summary>
		/// The property will be interpreted as a text file.
		/// </summary>
		Text
	}
}
