using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Holds the settings used to identify and requirements relating to a requested tile
	/// </summary>
	public class TileCacheSettings
	{
		/// <summary>
		/// MaxValue on both fields means the entry never expires; the setters keep that sentinel
		/// instead of adding it to now, which would overflow.
		/// </summary>
		private TimeSpan expiry = TimeSpan.MaxValue;
		private DateTime absoluteExpiry = DateTime.MaxValue;

		/// <summary>
		/// Gets or sets a value indicating what type of tile is requested.
		/// </summary>
		/// <value> The type of the tile request.</value>
		public TileRequestType TileRequestType;
		/// <summary>
		/// Gets or sets the key used to identify the tile in the Object Stores.
		/// </summary>
		/// <value> The key.</value>
		public string Key;

		/// <summary>
		/// Gets or sets the absolute expiry date for an object, after which it should be considered invalid.
		/// Setting it also updates the lifetime.
		/// </summary>
		/// <value> The expiry expressed as an absolute value.</value>
		public DateTime Expiry { get { return absoluteExpiry; } set { absoluteExpiry = value; expiry = value == DateTime.MaxValue ? TimeSpan.MaxValue : value - DateTime.UtcNow; } }

		/// <summary>
		/// Gets or sets the lifetime of an object, after which it should be considered invalid.
		/// Setting it also updates the absolute expiry.
		/// </summary>
		/// <value>The lifetime represented as a Timespan.</value>
		internal TimeSpan Lifetime { get { return expiry; } set { expiry = value; absoluteExpiry = value == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + value; } }

		/// <summary>
		/// Gets or sets a value indicating whether this request is for seeding. 
		/// </summary>
		/// <value> <c>true</c> if this this request is to seed the tile cache; otherwise, <c>false</c>.</value>
		public bool IsSeeding;
	}
}
