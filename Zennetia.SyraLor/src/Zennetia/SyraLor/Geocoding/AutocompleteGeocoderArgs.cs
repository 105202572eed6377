using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// AutocompleteGeocoder args
    /// </summary>
    [JSONSerializable]
    public class AutocompleteGeocoderArgs : AutocompleteGeocoderBaseArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutocompleteGeocoderArgs"/> class.
        /// </summary>
        public AutocompleteGeocoderArgs()
        {
            // Starting with an empty string keeps ToString from returning null for a default-built
            // instance.
            Query = String.Empty;
            // This starts as an empty array rather than null, so code reading Countries after
            // default construction gets zero items, not a null reference.
            Countries = new Country[0];
            // Null here means no zone was given, in contrast with Countries, which is never left
            // null by this constructor.
            CountriesZone = null;
            LocationHint = LatLon.Empty;
            // A zero span is the starting value; the constructors that take a timeout copy the
            // caller's value as is.
            Timeout = TimeSpan.Zero;
            // Five results are returned unless the caller sets a different limit.
            ResultsLimit = 5;
            ExcludedResultTypes = AutocompleteGeocoder.ExcludedResults.None;
            SearchDepth = AutocompleteGeocoder.SearchDepth.Medium;
            AllowedMatches = AutocompleteGeocoder.AllowedMatches.Permissive;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutocompleteGeocoderArgs"/> class.
        /// </summary>
        /// <param name="query">Address text query.</param>
        /// <param name="country">Limit results to this <see cref="Country"/> if specified.</param>
        /// <param name="locationHint">Preferred results are closer to this <see cref="LatLon"/> if specified.</param>
        /// <param name="timeout">Use default if specified.</param>
        /// <param name="incrementalResultsCallback">Callback for when incremental results are available. These are more complete than incremental job results.</param>
        /// <param name="resultsHint">For the <see cref="Geocoding.Service"/> to use while calculating the results.</param>
        [Obsolete("Incremental results callbacks and result hints are deprecated. Use another constructor instead.")]
        public AutocompleteGeocoderArgs(string query, Country country, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint) : this()
        {
            Query = query;
            // As in the non-callback overload, only the Country side is set and CountriesZone
            // stays null.
            Country = country;
            LocationHint = locationHint;
            Timeout = timeout;
            // The callback and the results hint are set only by the obsolete constructors; the
            // other constructors leave them as the base class sets them.
            IncrementalResultsCallback = incrementalResultsCallback;
            ResultsHint = resultsHint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutocompleteGeocoderArgs"/> class.
        /// </summary>
        /// <param name="query">Address text query.</param>
        /// <param name="countriesZone">Limit results to this <see cref="BoundingBox"/> if specified. Use this to limit by countries or zone.</param>
        /// <param name="locationHint">Preferred results are closer to this <see cref="LatLon"/> if specified.</param>
        /// <param name="timeout">Use default if specified.</param>
        /// <param name="incrementalResultsCallback">Callback for when incremental results are available. These are more complete than incremental job results.</param>
        /// <param name="resultsHint">For the <see cref="Geocoding.Service"/> to use while calculating the results.</param>
        [Obsolete("Incremental results callbacks and result hints are deprecated. Use another constructor instead.")]
        public AutocompleteGeocoderArgs(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint) : this()
        {
            Query = query;
            CountriesZone = countriesZone;
            LocationHint = locationHint;
            Timeout = timeout;
            IncrementalResultsCallback = incrementalResultsCallback;
            ResultsHint = resultsHint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutocompleteGeocoderArgs"/> class.
        /// </summary>
        /// <param name="query">Address text query.</param>
        /// <param name="country">Limit results to this <see cref="Country"/> if specified.</param>
        /// <param name="locationHint">Preferred results are closer to this <see cref="LatLon"/> if specified.</param>
        /// <param name="timeout">Use default if specified.</param>
        public AutocompleteGeocoderArgs(string query, Country country, LatLon locationHint, TimeSpan timeout)
            : this()
        {
            // Every overload first runs this(), so anything it does not set keeps the defaults:
            // five results, no excluded types, Medium depth and Permissive matches.
            Query = query;
            // Only Country is set here; CountriesZone keeps the null given by the default
            // constructor.
            Country = country;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutocompleteGeocoderArgs"/> class.
        /// </summary>
        /// <param name="query">Address text query.</param>
        /// <param name="countriesZone">Limit results to this <see cref="BoundingBox"/> if specified. Use this to limit by countries or zone.</param>
        /// <param name="locationHint">Preferred results are closer to this <see cref="LatLon"/> if specified.</param>
        /// <param name="timeout">Use default if specified.</param>
        public AutocompleteGeocoderArgs(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout)
            : this()
        {
            Query = query;
            // Only the zone is set here; Countries keeps the empty array given by the default
            // constructor.
            CountriesZone = countriesZone;
            LocationHint = locationHint;
            Timeout = timeout;
        }

        /// <summary>
        /// User for a user created geocoding query. Locates either a place by query text or a location attributes by Lat, Lon; or both.
        /// </summary>
        [Serialize]
        public string Query
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the <see cref="Query"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This returns Query unchanged, so it is null when a constructor was given a null
            // query; the default constructor starts it as an empty string instead.
            return Query;
        }
    }
}
