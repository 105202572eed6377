using System.Collections.Generic;
using System.Web.Services;
using NativeInterop;
using Zennetia.SyraLor.Geocoding;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Geocoding methods
    /// </summary>
    public class JSONLocationSearch : JSONHandler
    {
        // Default time limit of 10 seconds
        private const int DefaultTimeout = 10 * 1000; // in ms

        /// <summary>
        /// Searches a street address given in free-text format.
        /// </summary>
        /// <param name="args">Arguments to search with, including search string.</param>
        /// <param name="search">
        /// Optional parameter which passes search settings.
        /// Can be used to customise the search process.
        /// See LocationSearch.GetCustomSearchArgs() for more information on this.
        /// </param>
        /// <returns>The result of the geocoding search.</returns>
        [MaximumExpectedProcessingTime(10 * 1000)]
        [JsonRpcMethod("Search", false, AutoCancelTimeKey="GeocodingTimeLimit", Cancellable=true)]
        public LocationSearchResult Search(LocationSearchBaseArgs args, LocationSearch search)
        {
            // Assigned inside the measured action so the completion callback and the return
            // statement can both read it.
            LocationSearchResult result = null;
            // The first delegate is the timed work; the second receives the elapsed ticks and does
            // the logging, so logging time is not counted in the measurement.
            Timing.Measure(
                () =>
                {
                    // The arguments are set on the caller-supplied search object before running
                    // it, so any custom settings it carries are combined with these arguments.
                    if (search == null)
                        search = new LocationSearch();
                    search.Args = args;
                    result = search.Search();
                },
                (ticksTaken) =>
                {
                    List<Pair<string, object>> extraInfo = new List<Pair<string, object>>()
                    {
                        new Pair<string, object>("Form", args.QueryForm.ToString()),
                        new Pair<string, object>("ResultTypes", args.ResultTypes.ToString()),
                        new Pair<string, object>("Depth", args.SearchDepth.ToString()),
                        new Pair<string, object>("Results", result.Suggestions.Length)
                    };

                    // Top result and confidence are logged only when there is at least one
                    // suggestion; indexing an empty array would throw.
                    if (result.Suggestions.Length > 0)
                    {
                        extraInfo.Add(new Pair<string, object>("TopResult", result.Suggestions[0].ToString()));
                        extraInfo.Add(new Pair<string, object>("TopConfidence", result.Suggestions[0].Confidence));
                    }

                    extraInfo.Add(new Pair<string, object>("Status", result.Status.ToString()));

                    // Structured searches are logged under their own type name so they can be told
                    // apart from free-text searches.
                    string searchType = args is StructuredLocationSearchArgs ?
                        "StructuredLocationSearch" : "LocationSearch";

                    GeoStreamSettings.LogGeocodingResult(searchType, ticksTaken, args.ToString(), args.LocationHint,
                        args.Countries, extraInfo);
                    // The same tick count sent to the geocoding log is also recorded as a
                    // location search sample.
                    GeoStreamStatistics.RecordLocationSearchTime(ticksTaken);
                });
            return result;
        }

        /// <summary>
        /// Gets information about customisable arguments for a given location search.
        /// </summary>
        /// <returns>A list of customisable arguments</returns>
        [JsonRpcMethod("GetCustomSearchArgs", false)]
        public CustomArg[] GetCustomSearchArgs()
        {
            return LocationSearch.GetCustomSearchArgs();
        }
    }
}
