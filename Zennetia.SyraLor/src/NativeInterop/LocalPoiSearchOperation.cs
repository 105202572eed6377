using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor;

namespace NativeInterop
{
    // Represents a search for points of interest near the location hint
    internal class LocalPoiSearchOperation : LocationSearchOperation
    {
        private const int
        DefaultResultsLimit = 10;
        private LocationSearchArgs searchArgs;

        public LocalPoiSearchOperation(LocationSearchArgs args)
        {
            searchArgs = args;
        }

        public override LocationSearchResult FindResults()
        {
            // An empty type list is passed on as null rather than as an empty array.
            PoiType[] poiTypes = (searchArgs.PoiTypes.IsNullOrEmpty()) ? null : searchArgs.PoiTypes;

            LocationSearchSuggestion[] suggestions = PoiLookup.SearchSuggestions(searchArgs.Query, searchArgs.LocationHint,
                poiTypes, searchArgs.Countries, searchArgs.ResultsLimit,
                LocationSearch.ResultType.IndividualLocalPointOfInterest, searchArgs.SearchDepth);

            // Getting fewer suggestions than ResultsLimit means the lookup ran out of matches;
            // reaching the limit reports TooManyResults, so more may exist.
            return new LocationSearchResult()
            {
                Suggestions = suggestions,
                Errors = new string[0],
                Status = (suggestions.Length < searchArgs.ResultsLimit) ? SearchResult.SearchCompleted : SearchResult.TooManyResults
            };
        }
        /// <summary>
        /// There is nothing to stop mid-way, so cancelling always reports success.
        /// </summary>
        public override bool TryCancel() { return true; }
    }
}
