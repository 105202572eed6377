using System;
using JetBrains.Annotations;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// The information providing to the process routing delegate for custom routing
	/// </summary>
	public class CustomRoutingInfo
	{
        /// <summary>
        /// Internal constructor from the information givin by the native process routing delegate.
        /// </summary>
        /// <param name="start">The start location of this link.</param>
        /// <param name="end">The end location of this link.</param>
        /// <param name="length">The length of this link(m)</param>
        /// <param name="ptr">The pointer to the route flags of this link.</param>
        /// <param name="ptr2">The pointer to the route flags of the last link.</param>
        /// <param name="linkId">The link id.</param>
        /// <param name="cumulativeCost">The cumulative routing cost</param>
        /// <param name="file">The feature holding this link.</param>
        /// <param name="timestamp">The timestamp corrisponding to starting the link.</param>
		internal CustomRoutingInfo(
			LatLon start, 
			LatLon end, 
			float length,
			IntPtr ptr, 
			IntPtr ptr2,
			ulong linkId,
			LinkCost cumulativeCost,
			FeatureInfo file,
		    uint streetId,
		    long timestamp,
			int TimeZoneFile)
		{
			// Flags, timezone, time and extra data are all loaded lazily on first access and then
			// cached.
			Start = start;
			End = end;
			Length = length;
			LinkId = linkId;
			CumulativeCost = cumulativeCost;
			_strId = streetId;
			_flagsPtr = ptr;
			_flagsPtr2 = ptr2;
			_feature = file;
			_stampSecs = timestamp;
			_tzFileId = TimeZoneFile;
			_timezoneLoaded = false;
			_time = DateTime.MinValue;
			_flags = null;
			_flags2 = null;
		}

		/// <summary>
		/// The start need not have changed since the last CustomNodeInfo instance recievied by this delegate.
		/// </summary>
		public LatLon Start
		{
			get;
			private set;
		}

		public LatLon End
		{
			get;
			private set;
		}

		/// <summary>
		/// This is a straightline distance, not the distance travelled on the link.
		/// </summary>
		public float Length
		{
			get; private set;
		}

		public ulong LinkId
		{
			get; private set;
		} 

		public LinkCost CumulativeCost
		{
			get; private set;
		}

		/// <summary>
		/// The route flags corrisponding to this link.
		/// </summary>
		[NotNull]
		public RouteFlag Flags
		{
			// Wraps the native flags pointer; the pointer must still be valid when this is first
			// read.
			get { return _flags ?? (_flags = new RouteFlag(FileId, _flagsPtr)); }
		}

		/// <summary>
		/// The route flags corrisponding to the last link.
		/// </summary>
		[NotNull]
		public RouteFlag LastFlags
		{
			get { return _flags2 ?? (_flags2 = new RouteFlag(FileId, _flagsPtr2)); }
		}

		/// <summary>
		/// Get the timezone for this link, can return null if missing for any reason.
		/// </summary>
		public TimeZone? Timezone
		{
			get 
			{
				// A separate loaded flag is used because a null timezone is a valid cached result
				// and must not trigger another lookup.
				if(!_timezoneLoaded)
				{
					_timezone = TimeZone.GetTimeZone(FileId, _tzFileId);
					_timezoneLoaded = true;
				}
				return _timezone;
			}
		}

		/// <summary>
		/// The time corrisponding to the _startings timestamp.
		/// </summary>
		[NotNull]
		public DateTime Time
		{
			get 
			{
				// Seconds since the Unix epoch in UTC; e.g. 86400 gives 1970-01-02 00:00 UTC. A
				// stamp that maps to MinValue would be recomputed each read.
				if (_time == DateTime.MinValue)
					_time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_stampSecs);
				return _time;
			}
		}
		
		/// <summary>
		/// The extra link data for this link.
		/// </summary>
		public LinkExtraData ExtraData
		{
			get
			{
				if(!_extraData.HasValue)
				{
					LinkExtraData tmp;
					// Native lookup by feature and street id, made once per instance.
					NativeMethods2.GetLinkExtraData(_feature, _strId, out tmp);
					_extraData = tmp;
				}
				return _extraData.Value;
			}
		}
		/// <summary>
		/// The feature's file number doubles as the id for flag and timezone lookups.
		/// </summary>
		private int FileId { get { return (int) _feature.file; } }

		uint _strId;    
		IntPtr _flagsPtr;    
		IntPtr _flagsPtr2;    
		FeatureInfo _feature;
		long _stampSecs;
		DateTime _time;
		int _tzFileId;
		bool _timezoneLoaded;
        LinkExtraData? _extraData;
		TimeZone? _timezone;
		private RouteFlag _flags;
		private RouteFlag _flags2;
	}
}
