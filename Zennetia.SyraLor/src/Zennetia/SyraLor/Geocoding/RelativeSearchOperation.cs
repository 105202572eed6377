/*
 * Answers queries of the form "<outer> near <inner>" in two stages. RelativeSource splits the
 * query, and an inner LocationSearch finds up to 10 places for the inner part. A subclass then
 * searches for outer matches around each place in turn. Each match is scored against all inner
 * places and merged into a list capped at ResultsLimit. Inner results are cached per SearchID and
 * computed under a per-search lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennetia.SyraLor.Geocoding
{
    // Represents a search for relative locations, eg "petrol stations near cape town", or "cape town in cape town"
    public abstract class RelativeSearchOperation : LocationSearchOperation
    {
        /// <summary>
        /// An inner part shorter than 3 characters, as in "cafes near ab", ends the search with no
        /// suggestions.
        /// </summary>
        private const int MinInnerQueryLength = 3;
        private const int
        InnerResultsLimit = 10;
        private LocationSearch innerSearch = null;
        /// <summary>
        /// Set in FindSuggestions before any confidence is computed. GetSuggestionConfidence reads
        /// it to score every outer match.
        /// </summary>
        private LocationSearchResult innerSearchResult = null;
        private RelativeSource.RelativeQueryType relativeQueryType;
        private bool cancelled = false;
        private LocationSearchArgs searchArgs;
        /// <summary>
        /// Guards innerSearch, so TryCancel either cancels the running inner search or, if it runs
        /// first, stops one from being started.
        /// </summary>
        private object cancelLock = new object();
        private List<String> errors = new List<string>();
        /// <summary>
        /// Search IDs share 100 lock objects by remainder, so IDs 7 and 107 use the same lock.
        /// </summary>
        const int LockStripeCount = 100;
        private const int
        InnerResultCacheSize = 20;
        /// <summary>
        /// Static and keyed by SearchID, so operations for the same search reuse one inner result.
        /// It holds up to 20 entries.
        /// </summary>
        static NativeInterop.BoundedCache<int,LocationSearchResult> innerResultCache = new NativeInterop.BoundedCache<int,LocationSearchResult>(InnerResultCacheSize);

        public RelativeSearchOperation(LocationSearchArgs args)
        {
            SearchArgs = args;
        }

        protected LocationSearchArgs SearchArgs
        {
            get { return searchArgs; }
            set { searchArgs = value; }
        }

        public PoiType[] PoiTypesForOuterQuery(string outerQuery)
        {
            return NativeInterop.PoiLookup.FindPoiTypes(outerQuery, SearchArgs.PoiTypes, false);
        }
        /// <summary>
        /// Reaching ResultsLimit is reported as TooManyResults, because merging stops once the list
        /// is full. Errors come from subclasses through AddError.
        /// </summary>
        public sealed override LocationSearchResult FindResults()
        {
            LocationSearchSuggestion[] suggestions = FindSuggestions();
            return new LocationSearchResult()
            {
                Suggestions = suggestions,
                Errors = errors.ToArray(),
                Status = (suggestions.Length < SearchArgs.ResultsLimit) ? SearchResult.SearchCompleted : SearchResult.TooManyResults
            };
        }

        LocationSearchSuggestion[] FindSuggestions()
        {
            string outerQuery;
            string innerQuery;
            if (!RelativeSource.TrySplitOuterQuery(SearchArgs.Query, out outerQuery, out innerQuery, out relativeQueryType)
                || innerQuery.Length < MinInnerQueryLength
                || !PrepareForQuery(outerQuery))
            {
                return new LocationSearchSuggestion[0];
            }

            innerSearchResult = FindInnerResult(innerQuery, relativeQueryType);

            if (innerSearchResult == null || innerSearchResult.Suggestions.Length == 0 || cancelled)
            {
                return new LocationSearchSuggestion[0];
            }

            LocationSearchSuggestion[] suggestions = new LocationSearchSuggestion[] { };
            foreach (LocationSearchSuggestion innerSuggestion in innerSearchResult.Suggestions)
            {
                LocationSearchSuggestion[] innerOuterSuggestions = SearchNearInnerSuggestion(outerQuery, innerSuggestion, relativeQueryType);
                foreach (LocationSearchSuggestion suggestion in innerOuterSuggestions)
                {
                    // Each outer suggestion is scored against all inner places, not only the one
                    // whose search found it.
                    suggestion.Confidence = GetSuggestionConfidence(suggestion);
                }
                suggestions = MergeSuggestions(suggestions, innerOuterSuggestions, SearchArgs.ResultsLimit);

                if (suggestions.Length >= SearchArgs.ResultsLimit || cancelled)
                {
                    break;
                }
            }

            return suggestions;
        }
        /// <summary>
        /// Additions whose Location equals one already present are dropped, but duplicates within
        /// the additions are kept. With 8 existing, 5 new and a limit of 10, all 13 are sorted by
        /// CompareByConfidence and the first 10 kept.
        /// </summary>
        LocationSearchSuggestion[] MergeSuggestions(LocationSearchSuggestion[] existing, LocationSearchSuggestion[] additions, int limit)
        {
            LocationSearchSuggestion[] uniqueAdditions = additions.FindAll(
                suggestion => !existing.Exists(
                    existingSuggestion => existingSuggestion.Location == suggestion.Location));

            LocationSearchSuggestion[] all = existing.Concat(uniqueAdditions);
            Array.Sort(all, LocationSearch.CompareByConfidence);

            all = all.SubArray(0, MathUtil.Min(all.Length, limit));

            return all;
        }

        static object GetSearchLock(int searchId)
        {
            int slot = searchId % LockStripeCount;
            lock (searchLocks)
            {
                if (searchLocks[slot] == null)
                {
                    searchLocks[slot] = new object();
                }
                return searchLocks[slot];
            }
        }

        static object[] searchLocks = new object[LockStripeCount];

        LocationSearchResult FindInnerResult(string innerQuery,
            RelativeSource.RelativeQueryType relativeType)
        {
            // Holding the per-search lock across the whole inner search makes a second operation
            // with the same SearchID wait. It then takes the cached result instead of searching
            // again.
            lock (GetSearchLock(SearchArgs.SearchID))
            {
                LocationSearchResult innerResult;
                if (!innerResultCache.TryGetValue(SearchArgs.SearchID, out innerResult))
                {
                    LocationSearchArgs innerArgs = (LocationSearchArgs)SearchArgs.CloneForSource(null);
                    innerArgs.Query = innerQuery;
                    innerArgs.ResultsLimit = InnerResultsLimit;
                    if (relativeType == RelativeSource.RelativeQueryType.In)
                    {
                        // For In queries the inner search keeps only administrative hierarchy
                        // result types and masks out the rest.
                        innerArgs.ResultTypes &= LocationSearch.ResultType.AdministrativeHierarchy; // remove all non-administrative matches
                    }
                    lock (cancelLock)
                    {
                        // Returning here skips the cache, so a cancelled operation leaves nothing
                        // behind for others with the same SearchID.
                        if (cancelled)
                        {
                            return null;
                        }

                        innerSearch = new LocationSearch(innerArgs);
                    }

                    innerResult = innerSearch.Search();
                    innerResultCache.Add(SearchArgs.SearchID, innerResult);
                    lock (cancelLock)
            {
                innerSearch = null;
            }
        }
                return innerResult;
            }
        }

        /// <summary>
        /// Example: inner places with confidence 0.9 and 0.5 and outer confidences 0.4 and 1.0 give
        /// products 0.36 and 0.5, so the result is 0.5.
        /// </summary>
        double GetSuggestionConfidence(LocationSearchSuggestion suggestion)
        {
            return ArrayUtils.Max(innerSearchResult.Suggestions, innerSuggestion =>
            {
                // Point places, and In places without a box, become a zero-size box whose two
                // corners are both the place's point.
                BoundingBox innerLocation = (relativeQueryType == RelativeSource.RelativeQueryType.In && innerSuggestion.BoundingBox != null) ? innerSuggestion.BoundingBox : new BoundingBox() { P1 = GetSuggestionLocation(innerSuggestion), P2 = GetSuggestionLocation(innerSuggestion) };

                return GetOuterConfidence(suggestion, innerLocation) * innerSuggestion.Confidence;
            });
        }

        internal LatLon GetSuggestionLocation(LocationSearchSuggestion suggestion)
        {
            // For large places like France that are defined by POLYGON() feature, LocationSearch.SuggestionForFeature() will not set a Location
            LatLon location = suggestion.Location;
            return location!=LatLon.Empty ? location : suggestion.BoundingBox.Center;
        }

        protected abstract LocationSearchSuggestion[] SearchNearInnerSuggestion(string outerQuery, LocationSearchSuggestion innerSuggestion, RelativeSource.RelativeQueryType relativeType);

        protected abstract double GetOuterConfidence(LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation);

        protected virtual bool PrepareForQuery(string outerQuery) { return true; }

        protected void AddError(string error) { errors.Add(error); }

        /// <summary>
        /// Sets the flag before taking the lock, so a search that has not yet been created sees it.
        /// True is returned in all cases.
        /// </summary>
        public override bool TryCancel()
        {
            cancelled = true;

            lock (cancelLock)
            {
                if (innerSearch != null) innerSearch.Cancel();
            }

            return true;
        }
    }
}
