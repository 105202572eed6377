/*
 * Runs location searches through AutocompleteGeocoder. AutocompleteSearchSource decides whether a
 * search fits and creates one AutocompleteSearchOperation per search. The operation turns the
 * generic args into free-text or structured autocomplete args, calls GeocodeCore with its own
 * cancellation object, and converts the returned suggestions. TryCancel signals that same object,
 * so it can stop a FindResults call that is already running.
 */
namespace NativeInterop
{
    using System;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Geocoding;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Addresses;

    class AutocompleteSearchOperation : LocationSearchOperation
    {
        LocationSearchBaseArgs _args;
        /// <summary>
        /// Created once per operation and passed to GeocodeCore, so TryCancel reaches the call this
        /// operation started.
        /// </summary>
        GeocodingCancellation _cancelToken;
        public AutocompleteSearchOperation(LocationSearchBaseArgs args)
        {
            _args = args;
            _cancelToken = new GeocodingCancellation();
        }
        public override LocationSearchResult FindResults()
        {
            var args = GetAutoCompleteArgs(_args);
            var result = AutocompleteGeocoder.GeocodeCore(args, _cancelToken);
            var suggestions = SuggestionConverter.ToLocationSuggestions(result.Suggestions);
            // Errors is always empty here, and Status comes straight from the autocomplete result
            // instead of being fixed to completed.
            return new LocationSearchResult
                {
                    Suggestions = suggestions,
                    Errors = new string[0],
                    Status = result.Status
                };
        }

        AutocompleteGeocoderBaseArgs GetAutoCompleteArgs(LocationSearchBaseArgs args)
        {
            // Only the two concrete args types are accepted; any other subclass reaches the
            // ArgumentException below.
            if (args is LocationSearchArgs)
            {
                var sargs = args as LocationSearchArgs;
                // Free-text queries take their depth from GetAutocompleteGeocoderSearchDepth,
                // which can raise Fast to Medium; the structured branch below casts SearchDepth
                // directly without that adjustment.
                return new AutocompleteGeocoderArgs
                    {
                        Query = sargs.Query,
                        Countries = args.Countries,
                        LocationHint = args.LocationHint,
                        ResultsLimit = args.ResultsLimit,
                        ExcludedResultTypes = SuggestionConverter.GetExcludedResults(args),
                        SearchDepth = GetAutocompleteGeocoderSearchDepth()
                    };
            }
            if (args is StructuredLocationSearchArgs)
            {
                var sargs = args as StructuredLocationSearchArgs;
                return new StructuredAutocompleteGeocoderArgs
                    {
                        Units = sargs.Units,
                        StreetNumber = sargs.StreetNumber,
                        CrossStreet = sargs.CrossStreet,
                        StreetName = sargs.StreetName,
                        Subregions = sargs.Subregions,
                        Regions = sargs.Regions,
                        Postcode = sargs.Postcode,
                        Countries = args.Countries,
                        LocationHint = args.LocationHint,
                        ResultsLimit = args.ResultsLimit,
                        ExcludedResultTypes = SuggestionConverter.GetExcludedResults(args),
                        SearchDepth = (AutocompleteGeocoder.SearchDepth)args.SearchDepth
                    };
            }
            throw new ArgumentException("Expected either LocationSearchArgs or StructuredLocationSearchArgs.");
        }

        /// <summary>
        /// Maps the depth by casting, so the two SearchDepth enums must share numeric values. The
        /// one exception is a Fast search with a Full query form, which becomes Medium: Fast with
        /// Full gives Medium, while Fast with Prefix stays Fast. It reads _args, not a parameter.
        /// </summary>
        AutocompleteGeocoder.SearchDepth GetAutocompleteGeocoderSearchDepth()
        {
            return _args.SearchDepth == LocationSearch.SearchDepth.Fast &&
                   _args.QueryForm == LocationSearch.QueryForm.Full
                       ? AutocompleteGeocoder.SearchDepth.Medium
                       : (AutocompleteGeocoder.SearchDepth)_args.SearchDepth;
        }

        public override bool TryCancel()
        {
            _cancelToken.Cancel();
            // Returns true whether or not a search is running.
            return true;
        }
    }

    internal class AutocompleteSearchSource : LocationSearchSource
    {
        public AutocompleteSearchSource() { }

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new AutocompleteSearchOperation(args);
        }

        /// <summary>
        /// True for prefix queries, Fast searches or searches with no countries. A Prefix query is
        /// accepted here and refused by GeocoderSearchSource, while a Full, Medium search with one
        /// country is refused here and accepted there.
        /// </summary>
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            return args.QueryForm == LocationSearch.QueryForm.Prefix
                   || args.SearchDepth == LocationSearch.SearchDepth.Fast
                   || ArrayUtils.IsNullOrEmpty(args.Countries);
        }

        public override LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.AllAddresses; }
        }

        /// <summary>
        /// Fixed priority that ignores args; GeocoderSearchSource returns the same value.
        /// </summary>
        public override int PriorityForSearch(LocationSearchBaseArgs args)
        {
            return 50;
        }

        public override string Name
        {
            get { return "ACGC"; }
        }
    }
}
