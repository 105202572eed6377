/*
 * Runs full-address geocoding through GeoCoder for free-text and structured searches.
 * GeocoderSearchSource accepts only Full searches deeper than Fast that name at least one country,
 * and it creates a GeocodeSearchOperation for each. FindResults first turns away inputs too short
 * to search, returning TooGeneric without calling the geocoder. It then builds one-line or
 * structured geocoder args from the first country, runs the query with a token from its
 * cancellation object, converts the results and drops suggestions that don't match the requested
 * result types.
 */
namespace NativeInterop
{
    using System;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Geocoding;
    using Zennetia.SyraLor.Addresses;
    using Zennetia.SyraLor.Internal;

    class GeocodeSearchOperation : LocationSearchOperation
    {
        /// <summary>
        /// Shortest text, in characters, that counts as searchable: "Main" (4) is searched, while
        /// "Mai" (3) returns TooGeneric.
        /// </summary>
        const int MinCharacters = 4;

        LocationSearchBaseArgs _args;
        GeocodingCancellation _cancelToken;
        public GeocodeSearchOperation(LocationSearchBaseArgs args)
        {
            _args = args;
            _cancelToken = new GeocodingCancellation();
        }
        public override LocationSearchResult FindResults()
        {
            GeoCodeArgs args;

            if (_args is LocationSearchArgs)
            {
                var largs = _args as LocationSearchArgs;
                if (largs.Query.Length < MinCharacters)
                    return new LocationSearchResult
                    {
                        Suggestions = new LocationSearchSuggestion[0],
                        Errors = new string[0],
                        Status = SearchResult.TooGeneric
                    };
                args = GetGeoCodeArgs(largs);
            }
            else
                if (_args is StructuredLocationSearchArgs)
                {
                    var sargs = _args as StructuredLocationSearchArgs;
                    // TooGeneric only when street name, postcode, every subregion and every region
                    // are each missing or shorter than MinCharacters. One field reaching 4
                    // characters lets the search run. StreetNumber, CrossStreet and Units aren't
                    // checked.
                    if ((sargs.StreetName == null || sargs.StreetName.Length < MinCharacters) &&
                        (sargs.Postcode == null || sargs.Postcode.Length < MinCharacters) &&
                        (ArrayUtils.IsNullOrEmpty(sargs.Subregions) || ArrayUtils.All(sargs.Subregions, s => s == null || s.Length < MinCharacters)) &&
                        (ArrayUtils.IsNullOrEmpty(sargs.Regions) || ArrayUtils.All(sargs.Regions, s => s == null || s.Length < MinCharacters)))
                    {
                        return new LocationSearchResult
                        {
                            Suggestions = new LocationSearchSuggestion[0],
                            Errors = new string[0],
                            Status = SearchResult.TooGeneric
                        };
                    }
                    args = GetGeoCodeArgs(sargs);
                }
                else
                {
                    throw new ArgumentException("Expected search args to be either LocationSearchArgs or StructuredLocationSearchArgs.");
                }
            
            // The token comes from the same object TryCancel signals, so cancelling reaches this
            // GetGeoCodeResults call.
            var cancelToken = _cancelToken.GetToken();
            var results = GeoCoder.GetGeoCodeResults(args, cancelToken);
            var suggestions = SuggestionBuilder.ConvertToSuggestions(results, _args);

            // Keeps only suggestions that SuggestionBuilder.MatchesResultTypes accepts for these
            // args.
            suggestions = ArrayUtils.FindAll(suggestions, IsValidResult);

            string[] errors = new string[0];
            // Both arg builders send only Countries[0], so extra countries produce this warning
            // while the status stays SearchCompleted.
            if (_args.Countries.Length > 1)
                errors = new[] { "Geocoding with LocationSearch.QueryForm.Full does not support multiple countries. Only the first country was used." };

            return new LocationSearchResult
            {
                Suggestions = suggestions,
                Errors = errors,
                Status = SearchResult.SearchCompleted
            };
        }

        /// <summary>
        /// Relies on Countries having at least one entry, which
        /// GeocoderSearchSource.IsApplicableToSearch requires.
        /// </summary>
        OneLineGeoCodeArgs GetGeoCodeArgs(LocationSearchArgs args)
        {
            return new OneLineGeoCodeArgs
            {
                OneLineAddress = args.Query,
                MaxResults = args.ResultsLimit,
                Country = args.Countries[0]
            };
        }

        ExtendedStructuredGeoCodeArgs GetGeoCodeArgs(StructuredLocationSearchArgs args)
        {
            var binaryargs = new ExtendedStructuredGeoCodeArgs
            {
                Name = args.StreetName,
                PostalCode = args.Postcode,
                MaxResults = args.ResultsLimit,
                Country = args.Countries[0]
            };

            // Parse the Street Number
            int number;
            // A value that doesn't parse as an integer, such as "12A" or null, leaves Number
            // unset.
            if (Int32.TryParse(args.StreetNumber, out number))
                binaryargs.Number = number;

            // With two or more regions, the first is the city and the last is the region, and
            // subregions are ignored: ["A","B","C"] gives City "A" and Region "C". Otherwise City
            // comes from the first subregion and Region from a lone region, each only if present.
            if (!ArrayUtils.IsNullOrEmpty(args.Regions) && args.Regions.Length >= 2)
            {
                binaryargs.City = args.Regions[0];
                binaryargs.Region = args.Regions[args.Regions.Length - 1];
            }
            else
            {
                if (!ArrayUtils.IsNullOrEmpty(args.Subregions))
                {
                    binaryargs.City = args.Subregions[0];
                }
                if (!ArrayUtils.IsNullOrEmpty(args.Regions))
                {
                    binaryargs.Region = args.Regions[0];
                }
            }

            return binaryargs;
        }

        public override bool TryCancel()
        {
            _cancelToken.Cancel();
            return true;
        }

        bool IsValidResult(LocationSearchSuggestion r)
        {
            return SuggestionBuilder.MatchesResultTypes(r, _args);
        }
    }

    internal class GeocoderSearchSource : LocationSearchSource
    {
        public GeocoderSearchSource() { }

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new GeocodeSearchOperation(args);
        }

        public override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            // Requires a Full query, a depth above Fast and at least one country; the last
            // condition keeps Countries[0] valid in the arg builders.
            return args.QueryForm == LocationSearch.QueryForm.Full
                && args.SearchDepth > LocationSearch.SearchDepth.Fast
                && !ArrayUtils.IsNullOrEmpty(args.Countries);
        }

        public override LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.AllAddresses; }
        }

        public override int PriorityForSearch(LocationSearchBaseArgs args)
        {
            return 50;
        }

        public override string Name
        {
            get { return "Geocoder"; }
        }
    }
}
