/*
 * Exposes forward and reverse geocoding as JSON-RPC methods, each tagged with its RPC name and an
 * expected processing time. Every forward overload turns its parameters into a GeoCodeArgs
 * subclass, parsing the country name case-insensitively, and hands it to ExecuteGeoCode.
 * ExecuteGeoCode notifies user when it is set, creates a cancel token, and runs the geocode
 * through Timing.Measure with a per-request GeoCodeRequestState that carries the results to the
 * logging callback. The reverse methods call GeoCoder directly, notify user only when a result was
 * found, and count the request in GeoStreamStatistics whether or not anything was found.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class JSONGeocoder : JSONHandler
	{
		/// <summary>
		/// Per-request holder shared by the two delegates given to Timing.Measure: RunGeoCode
		/// writes Results and LogCompletion reads them, so both must work on the same instance.
		/// Args and CancelState must be set before RunGeoCode is called.
		/// </summary>
		private sealed class GeoCodeRequestState
		{
			public GeocodeAddress[] Results;
			public GeoCodeArgs Args;
			/// <summary>
			/// Token created from the request's GeocodingCancellation and handed to Args.GeoCode
			/// along with the request.
			/// </summary>
			public GeocodingCancellation.CancelToken CancelState;
			
			internal void RunGeoCode()
			{
			    // Replaces the empty array that ExecuteGeoCode preset with whatever Args.GeoCode
			    // returns.
			    Results = Args.GeoCode(CancelState);
			}
			
			/// <summary>
			/// Builds the stats list with the result count in every case, and with the top result's
			/// formatted address and confidence only when at least one result exists, so an empty
			/// result set never indexes Results[0]. For example, two results give three entries:
			/// Results=2, TopResult and TopConfidence.
			/// </summary>
			internal void LogCompletion(TimeSpan processingTime)
			{
				var stats = new List<Pair<string, object>>();
				stats.Add(new Pair<string, object>("Results", Results.Length));
				if (Results.Length > 0)
				{
					stats.Add(new Pair<string, object>("TopResult", Results[0].FormattedAddress));
					stats.Add(new Pair<string, object>("TopConfidence", Results[0].Confidence));
				}
				// Logs the geocoder name, the elapsed time, the address components joined with ",
				// ", LatLon.Empty in place of a location, the single country wrapped in a
				// one-element array, and the stats list.
				GeoStreamSettings.LogGeocodingResult(Args.GeoCoderName, processingTime, string.Join(", ", Args.ComponentsForLogging), LatLon.Empty, new[] {Args.Country}, stats);
				// The processing time measured for this request is also recorded as its geocode
				// time.
				GeoStreamStatistics.RecordGeocodeTime(processingTime);
			}
		}
		/// <summary>
		/// Expected upper bound of 5000 ms, that is 5 seconds, applied to every forward-geocode
		/// method; the reverse methods use NoTimeLimit instead.
		/// </summary>
		private const int MaximumExpectedProcessingTimeMilliseconds = 5000;
		
		public JSONGeocoder()
		{
		}

		/// <summary>
		/// RPC name GeoCode with just an address line and a country name. Enum.Parse with
		/// ignoreCase true matches a Country member name in any casing, and an unknown or null name
		/// throws before any geocoding or user notification happens. Both geocoder flags keep their
		/// OneLineGeoCodeArgs defaults.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] GeoCode(string address, string country, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);
#pragma warning disable 0618
            return ExecuteGeoCode(new OneLineGeoCodeArgs { OneLineAddress = address, Country = parsedCountry }, context);
#pragma warning restore 0618
		}
		
		/// <summary>
		/// Same RPC name as the two-argument overload, plus a mode that decides which geocoder flag
		/// is switched off.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] GeoCode(string address, string country, ExternalGeoCodeMode mode, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);
#pragma warning disable 0618
		    var args = new OneLineGeoCodeArgs { OneLineAddress = address, Country = parsedCountry };
			// EXTERNALONLY turns off the internal geocoder, and EXTERNALFALLBACK leaves both flags
			// at their defaults. Any other mode, including a value outside the named members,
			// turns off the external geocoder.
			switch (mode)
			{
				case ExternalGeoCodeMode.EXTERNALONLY:
				    args.UseInternalGeocoder = false;
					break;
				case ExternalGeoCodeMode.EXTERNALFALLBACK:
					break;
				default:
                    args.UseExternalGeocoder = false;
					break;
			}
#pragma warning restore 0618

            return ExecuteGeoCode(args, context);
		}
        
		/// <summary>
		/// GeoCodeTruncate caps the result count at maxResults and always disables the external
		/// geocoder.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("GeoCodeTruncate", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] GeoCode(string address, string country, int maxResults, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);
#pragma warning disable 0618
            return ExecuteGeoCode(new OneLineGeoCodeArgs { OneLineAddress = address, Country = parsedCountry, MaxResults = maxResults, UseExternalGeocoder = false }, context);
#pragma warning restore 0618
		}
	    
		/// <summary>
		/// Accepts a ready-built GeoCodeArgs of any subclass and passes it through unchanged, so
		/// the caller decides the country, the result limit and the geocoder flags.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
        [JsonRpcMethod("GeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
        internal GeocodeAddress[] GeoCode(GeoCodeArgs args, GeocodingCancellation cancelToken)
        {
            return ExecuteGeoCode(args, cancelToken);
        }
        
        /// <summary>
        /// Common path for every forward geocode. The order matters: the state must hold Args and
        /// CancelState before Timing.Measure invokes RunGeoCode, and the returned array is whatever
        /// that call left in state.Results.
        /// </summary>
        private GeocodeAddress[] ExecuteGeoCode(GeoCodeArgs args, GeocodingCancellation cancellation)
        {
            var state = new GeoCodeRequestState
            {
                Args = args,
            };
            
#pragma warning disable 618
			// user is told about the requested country before the geocode runs, so the call is
			// recorded even if the geocode finds nothing or throws.
			if (user != null) {
				user.GeoCodeDone(args.Country);
			}
#pragma warning restore 618
			
			// A fresh token for each request, taken from the caller's cancellation context.
			state.CancelState = cancellation.CreateToken();
            
			// Preset to an empty array so that, if RunGeoCode does not assign Results, both
			// LogCompletion and the caller read zero results rather than null.
			state.Results = new GeocodeAddress[0];
			
            // RunGeoCode and LogCompletion are passed as delegates bound to the same state object.
            // LogCompletion takes a TimeSpan, which it both logs and records as the geocode time.
            Timing.Measure(state.RunGeoCode, state.LogCompletion);
            
            return state.Results;
        }
        
		/// <summary>
		/// GeoCodeExtended builds structured args from separate address, city, region and
		/// postal-code fields. No result limit is set here, unlike GeoCodeExtendedTruncate below.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("GeoCodeExtended", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] GeoCode(string address, string city, string region, string postalcode, string country, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);

#pragma warning disable 0618
			return ExecuteGeoCode(new StructuredGeoCodeArgs
			{
				Address = address,
				City = city,
				Region = region,
				PostalCode = postalcode,
				Country = parsedCountry,
			}, context);
#pragma warning restore 0618
		}
        
		/// <summary>
		/// Same fields as GeoCodeExtended plus maxResults. Unlike GeoCodeTruncate, it leaves both
		/// geocoder flags at their defaults.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("GeoCodeExtendedTruncate", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] GeoCode(string address, string city, string region, string postalcode, string country, int maxResults, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);

#pragma warning disable 0618
			return ExecuteGeoCode(new StructuredGeoCodeArgs
			{
				Address = address,
				City = city,
				Region = region,
				PostalCode = postalcode,
				Country = parsedCountry,
				MaxResults = maxResults
			}, context);
#pragma warning restore 0618
		}
		
		/// <summary>
		/// Splits the street into house number, prefix, street type before and after the name, and
		/// suffix. It is the only forward method that builds ExtendedStructuredGeoCodeArgs.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeMilliseconds)]
		[JsonRpcMethod("StructuredGeoCode", false, AutoCancelTimeKey = "GeocodingTimeLimit", Cancellable = true)]
		internal GeocodeAddress[] StructuredGeoCode(int number, string prefix, string typeBefore, string name, string typeAfter, string suffix, string city, string region, string postalCode, string country, int maxResults, GeocodingCancellation context)
		{
			var parsedCountry = (Country)Enum.Parse(typeof(Country), country, true);

			return ExecuteGeoCode(new ExtendedStructuredGeoCodeArgs
			{
				Number = number,
				Prefix = prefix,
				StreetTypeBefore = typeBefore,
				Name = name,
				StreetTypeAfter = typeAfter,
				Suffix = suffix,
				City = city,
				Region = region,
				PostalCode = postalCode,
				Country = parsedCountry,
				MaxResults = maxResults
			}, context);
		}

		/// <summary>
		/// Reverse methods pass true as the second JsonRpcMethod argument, which sets
		/// IsSynchronous, and declare no time limit or cancellation. They share one pattern: look
		/// up the point, notify user only when both user and a result exist, then count the reverse
		/// geocode even when the result is null.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[JsonRpcMethod("ReverseGeoCode", true)]
		public Address ReverseGeoCode(LatLon location)
		{
			Address address = GeoCoder.ReverseGeoCode(location);
			
#pragma warning disable 618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Country);
#pragma warning restore 618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		/// <summary>
		/// ReverseGeoCodeWithDistance returns a two-element array holding the address and the
		/// distance from the queried point to the result's intersection, both null when nothing is
		/// found. units is matched case-insensitively against DistanceUnit, and an unknown name
		/// throws before any lookup.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[JsonRpcMethod("ReverseGeoCodeWithDistance", true)]
#pragma warning disable 618
		[Obsolete("Calculate distance in client code")]
#pragma warning restore 618
		public object[] ReverseGeoCode(LatLon location, string units)
		{
			var distanceUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), units, true);
			GeoCodeFull result = GeoCoder.ReverseGeoCodeFull(location);
			// The distance is left null when no result was found.
			object distance = result != null ? (object)result.Intersection.DistanceTo(location, distanceUnit) : null;
			
#pragma warning disable 618
			if (user != null && result != null)
				user.ReverseGeoCodeDone(result.Address.Country);
#pragma warning restore 618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return new object[]
			       	{
			       		result != null ? result.Address : null,
			       		distance
			       	};
		}
        
#pragma warning disable 618
		/// <summary>
		/// Builds the lookup from the current location, its heading and the names of lastAddress,
		/// and returns only the Address part of the full result. lastAddress must be non-null
		/// because its Names are read while the args are built.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[Obsolete]
		[JsonRpcMethod("ReverseGeoCodeVector", true)]
		public Address ReverseGeoCode(Vector location, Vector lastLocation, Address lastAddress)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location.Location)
			                                                  {
			                                                  	Heading = location.Heading,
			                                                  	LastNames = lastAddress.Names
			                                                  });
#pragma warning restore 618

			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address != null ? address.Address : null;
		}
		
		/// <summary>
        /// Backwards compatability
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[JsonRpcMethod("ReverseGeoCodeFull", true)]
#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location)
		{
			// Only the point is set, and every other ReverseGeoCodeArgs field keeps its default.
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(location);
			
#pragma warning disable 618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
#pragma warning restore 618

			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		/// <summary>
		/// Shares the RPC name ReverseGeoCodeFull with the LatLon overload above. Here the caller
		/// supplies every reverse-geocode option in one ReverseGeoCodeArgs.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[JsonRpcMethod("ReverseGeoCodeFull", true)]
        public GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(args);
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
        }
        
		/// <summary>
		/// Resolves the point to a LogicalStreetLink instead of an address, so the country passed
		/// to user comes from the link itself.
		/// </summary>
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
        [JsonRpcMethod("ReverseGeoCodeToLink", true)]
        public LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args)
        {
            LogicalStreetLink result = GeoCoder.ReverseGeoCodeToLink(args);
            
            if (user != null && result != null)
                user.ReverseGeoCodeDone(result.Country);
            
            GeoStreamStatistics.ReverseGeocodePerformed();
            return result;
        }

		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
		[JsonRpcMethod("ReverseGeoCodeFullHeading", true)]
#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, double heading)
		{
			// Adds only Heading to the point.
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		Heading = heading
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618

			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

	    /// <summary>
	    /// The numbered Extended variants each set one more ReverseGeoCodeArgs field than the one
	    /// before: this one sets LastNames, Extended2 adds MaxDistance, Extended3 adds Global, and
	    /// Extended4 adds Mode.
	    /// </summary>
	    [JsonRpcMethod("ReverseGeoCodeFullExtended", true)]
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
	#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
	#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		LastNames = lastNames,
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		[JsonRpcMethod("ReverseGeoCodeFullExtended2", true)]
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
	#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
	#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		LastNames = lastNames,
			                                                  		MaxDistance = maxDist
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		[JsonRpcMethod("ReverseGeoCodeFullExtended3", true)]
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
	#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
	#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, bool globalFallback)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		LastNames = lastNames,
			                                                  		MaxDistance = maxDist,
			                                                  		Global = globalFallback
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618

			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		[JsonRpcMethod("ReverseGeoCodeFullExtended4", true)]
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
	#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
	#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, bool globalFallback, ReverseGeoCodeMode mode)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		LastNames = lastNames,
			                                                  		MaxDistance = maxDist,
			                                                  		Global = globalFallback,
			                                                  		Mode = mode
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618

			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}

		/// <summary>
		/// Extended7 sets LastNames, MaxDistance, Heading, Global, Mode and CrossStreetDist. Its
		/// parameter order puts heading before globalFallback, so callers cannot reuse the argument
		/// order of Extended3 or Extended4.
		/// </summary>
		[JsonRpcMethod("ReverseGeoCodeFullExtended7", true)]
		[MaximumExpectedProcessingTime(MaximumExpectedProcessingTimeAttribute.NoTimeLimit)]
	#pragma warning disable 618
		[Obsolete("RGCFull calls now use a struct for the parameters")]
	#pragma warning restore 618
		public GeoCodeFull ReverseGeoCodeFull(LatLon location, string[] lastNames, double maxDist, double heading, bool globalFallback, ReverseGeoCodeMode mode, double crossStreetDist)
		{
			GeoCodeFull address = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location)
			                                                  	{
			                                                  		LastNames = lastNames,
			                                                  		MaxDistance = maxDist,
			                                                  		Heading = heading,
			                                                  		Global = globalFallback,
			                                                  		Mode = mode,
			                                                  		CrossStreetDist = crossStreetDist
			                                                  	});
			
			#pragma warning disable 0618
			if (user != null && address != null)
				user.ReverseGeoCodeDone(address.Address.Country);
			#pragma warning restore 0618
			
			GeoStreamStatistics.ReverseGeocodePerformed();
			return address;
		}
	}
}
