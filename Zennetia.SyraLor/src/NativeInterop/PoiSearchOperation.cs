/*
 * Searches points of interest by category. The query is matched to POI types, and only when some
 * match are suggestions fetched for those types near the location hint.
 */
namespace NativeInterop
{
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Addresses;
    using Zennetia.SyraLor.Geocoding;
    using Zennetia.SyraLor.Internal;

    class PoiSearchOperation : LocationSearchOperation
    {
        LocationSearchArgs _args;

        public PoiSearchOperation(LocationSearchArgs args)
        {
            _args = args;
        }

        public override LocationSearchResult FindResults()
        {
            var suggestions = new LocationSearchSuggestion[0];

            var types = PoiLookup.FindPoiTypes(_args.Query, _args.PoiTypes, true);
            if (types.Length != 0)
            {
                suggestions = PoiLookup.SearchSuggestions(null, _args.LocationHint, types, _args.Countries, _args.ResultsLimit, 
                    LocationSearch.ResultType.LocalPointOfInterestCategory, _args.SearchDepth);
            }
            // Status is Searching whenever fewer suggestions than ResultsLimit were found: with a
            // limit of 5, three results or none give Searching, and five give SearchCompleted.
            return new LocationSearchResult()
            {
                Suggestions = suggestions,
                Errors = new string[0],
                Status = suggestions.Length < _args.ResultsLimit ? SearchResult.Searching : SearchResult.SearchCompleted
            };
        }

        public override bool TryCancel()
        {
            return true;
        }
    }
}
