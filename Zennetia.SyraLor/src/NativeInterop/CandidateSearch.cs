using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    /// <summary>
    /// The autocomplete search of one query in one grid (data set) of a country. Streets and
    /// locations (regions and postcodes) are searched in steps; each step continues where the
    /// last one stopped and adds its suggestions to ResultsOutputList.
    /// </summary>
    internal class CandidateSearch : IDisposable
    {
        private const int MaxStreetsPerStep = 50;
        private const int MaxLinksPerStep = 500;

        private readonly AutocompleteCore core;
        private readonly GeocodingCancellation.CancelToken cancelToken;
        private readonly Country country;
        private readonly LatLon locationHint;
        private readonly AutocompleteGeocoder.SearchDepth searchDepth;
        private readonly AutocompleteGeocoder.AllowedMatches allowedMatches;
        private readonly AutocompleteGeocoder.ExcludedResults excludedResults;
        private readonly CachedStreetData streetData;
        private readonly Set<string> foundStreets = new Set<string>();
        private readonly Set<string> foundLocations = new Set<string>();

        private AutocompleteSession streetSession;
        private LocationAutocompleteSession locationSession;
        private bool streetsFinished;
        private bool locationsFinished;

        internal CandidateSearch(AutocompleteCore core, AutocompleteQuery parsedQuery, GeocodingCancellation.CancelToken cancelToken,
            Country country, LatLon locationHint, AutocompleteGeocoder.SearchDepth searchDepth,
            AutocompleteGeocoder.AllowedMatches allowedMatches, AutocompleteGeocoder.ExcludedResults excludedResults)
        {
            this.core = core;
            this.cancelToken = cancelToken;
            this.country = country;
            this.locationHint = locationHint;
            this.searchDepth = searchDepth;
            this.allowedMatches = allowedMatches;
            this.excludedResults = excludedResults;
            // The shared query was just resolved for this grid; the copy keeps that state.
            Query = parsedQuery.Duplicate();
            core.ExpandQuery(Query, searchDepth, allowedMatches);
            streetData = new CachedStreetData(country, new string[0]);
            CurrentMaxCost = int.MaxValue;
        }

        /// <summary>The query as resolved for this grid.</summary>
        internal AutocompleteQuery Query { get; private set; }

        /// <summary>The number of results this search may add in all.</summary>
        internal int MaxCost { get; set; }

        /// <summary>The list the suggestions are added to.</summary>
        internal List<AutocompleteGeocoderSuggestion> ResultsOutputList { get; set; }

        /// <summary>The number of suggestions added so far.</summary>
        internal int ResultsPeeked
        {
            get { return TotalConsumedStreetCharacters + TotalConsumedLocationCharacters; }
        }

        /// <summary>Suggestions costing more than this are not added.</summary>
        internal int CurrentMaxCost { get; set; }

        internal int TotalConsumedStreetCharacters { get; private set; }

        internal int TotalConsumedLocationCharacters { get; private set; }

        /// <summary>How many more street suggestions this search may still add.</summary>
        internal int MaximumStreetCharactersToExpand
        {
            get { return streetsFinished ? 0 : Math.Max(0, MaxCost - TotalConsumedStreetCharacters); }
        }

        /// <summary>How many more location suggestions this search may still add.</summary>
        internal int MaximumRegionCharactersToExpand
        {
            get { return locationsFinished ? 0 : Math.Max(0, MaxCost - TotalConsumedLocationCharacters); }
        }

        /// <summary>
        /// Ends the street search and takes the streets found from the budget.
        /// </summary>
        internal void ConsumeStreetCharacters(ref int budget)
        {
            streetsFinished = true;
            budget = Math.Max(0, budget - TotalConsumedStreetCharacters);
        }

        /// <summary>
        /// Searches streets until resultsLimit more are found or maxCost would be passed.
        /// TooManyResults means that more can be found with another step.
        /// </summary>
        internal SearchResult SearchOnStreetsByCost(ref int resultsLimit, int maxCost)
        {
            if (streetsFinished || cancelToken.IsCancelled)
                return cancelToken.IsCancelled ? SearchResult.SearchCancelled : SearchResult.SearchCompleted;

            int limit = Math.Max(1, Math.Min(resultsLimit, maxCost));
            if (streetSession == null)
                streetSession = core.CreateQueryGraph();

            int before = TotalConsumedStreetCharacters;
            SearchResult status = streetSession.Search(Query, locationHint, searchDepth, allowedMatches,
                core.CreateSearchLimitProvider(searchDepth), cancelToken, excludedResults, streetData,
                MaxStreetsPerStep, MaxLinksPerStep, limit, CreateLocationSession,
                found =>
                {
                    foreach (CachedStreetData street in found)
                        AddStreet(street);
                    return true;
                });
            resultsLimit -= TotalConsumedStreetCharacters - before;

            if (status != SearchResult.TooManyResults || MaximumStreetCharactersToExpand == 0)
                streetsFinished = status != SearchResult.SearchCancelled;
            return streetsFinished && status == SearchResult.TooManyResults ? SearchResult.SearchCompleted : status;
        }

        /// <summary>
        /// Searches regions and postcodes until resultsLimit more are found or maxCost would be
        /// passed. TooManyResults means that more can be found with another step.
        /// </summary>
        internal SearchResult SearchOnLocationsByCost(ref int resultsLimit, int maxCost)
        {
            if (locationsFinished || cancelToken.IsCancelled)
                return cancelToken.IsCancelled ? SearchResult.SearchCancelled : SearchResult.SearchCompleted;

            int limit = Math.Max(1, Math.Min(resultsLimit, maxCost));
            int before = TotalConsumedLocationCharacters;
            SearchResult status = CreateLocationSession().Search(Query, locationHint, searchDepth, allowedMatches,
                cancelToken, limit, AddLocation);
            resultsLimit -= TotalConsumedLocationCharacters - before;

            if (status != SearchResult.TooManyResults || MaximumRegionCharactersToExpand == 0)
                locationsFinished = status != SearchResult.SearchCancelled;
            return locationsFinished && status == SearchResult.TooManyResults ? SearchResult.SearchCompleted : status;
        }

        private LocationAutocompleteSession CreateLocationSession()
        {
            if (locationSession == null)
                locationSession = core.CreateQueryContext(searchDepth);
            return locationSession;
        }

        private void AddStreet(CachedStreetData street)
        {
            int cost = street.Group != null ? AutocompleteCore.CombineErrors(street.Tags ?? new List<MatchScore>(), street.Group).TotalCost : 0;
            if (cost > CurrentMaxCost)
                return;

            AutocompleteGeocoderSuggestion suggestion = new AutocompleteGeocoderSuggestion
            {
                ResultType = AutocompleteGeocoder.ResultType.Street,
                StreetData = street,
                Country = street.Country,
                Location = street.GetLocation(),
                AddressFormatFlags = Query.AddressFormatFlags,
                SearchCost = cost,
                Confidence = ConfidenceOf(cost),
            };
            string[] postcodes = street.Postcodes;
            if (postcodes.Length > 0)
                suggestion.PostCode = postcodes[0];
            if (street.HouseNumber >= 0)
            {
                suggestion.StreetNumberFull = street.Suffix;
                suggestion.StreetNumber = street.HouseNumber;
            }
            suggestion.UpdateStreetName();

            if (!foundStreets.Add(suggestion.Name + "|" + suggestion.StreetNumberFull + "|" + suggestion.PostCode + "|" + suggestion.Location))
                return;
            TotalConsumedStreetCharacters++;
            Add(suggestion);
        }

        private bool AddLocation(PlaceInfo place)
        {
            bool isPostcode = place.Category != null;
            if ((excludedResults & (isPostcode ? AutocompleteGeocoder.ExcludedResults.PostCodes : AutocompleteGeocoder.ExcludedResults.Regions)) != 0)
                return false;

            int cost = place.Route != null ? AutocompleteCore.CombineErrors(place.Links ?? new List<MatchScore>(), place.Route).TotalCost : place.Rank;
            if (cost > CurrentMaxCost)
                return false;

            AutocompleteGeocoderSuggestion suggestion = new AutocompleteGeocoderSuggestion
            {
                ResultType = isPostcode ? AutocompleteGeocoder.ResultType.PostCode : AutocompleteGeocoder.ResultType.Region,
                Name = place.Name,
                RegionSuggestion = place,
                RegionLevel = place.Tier,
                Regions = place.Tags,
                Country = place.Country == Country.Unknown ? country : place.Country,
                Location = place.Location,
                BoundingBox = place.Bounds,
                AddressFormatFlags = Query.AddressFormatFlags,
                SearchCost = cost,
                Confidence = ConfidenceOf(cost),
            };
            if (isPostcode)
                suggestion.PostCode = place.Name;

            if (!foundLocations.Add(place.Offset + "|" + place.Name))
                return false;
            TotalConsumedLocationCharacters++;
            Add(suggestion);
            return true;
        }

        /// <summary>
        /// Adds the suggestion in order of cost, so the list stays sorted cheapest first.
        /// </summary>
        private void Add(AutocompleteGeocoderSuggestion suggestion)
        {
            if (ResultsOutputList == null)
                return;
            int index = ResultsOutputList.Count;
            while (index > 0 && ResultsOutputList[index - 1].SearchCost > suggestion.SearchCost)
                index--;
            ResultsOutputList.Insert(index, suggestion);
        }

        private static double ConfidenceOf(int cost)
        {
            return 1.0 / (1.0 + Math.Max(0, cost) / 100.0);
        }

        public void Dispose()
        {
            if (streetSession != null)
                streetSession.Dispose();
            if (locationSession != null)
                locationSession.Dispose();
        }
    }
}
