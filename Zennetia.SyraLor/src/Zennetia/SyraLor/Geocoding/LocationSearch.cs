using System;
using System.Collections.Generic;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Geocoding
{
    /// <summary>
    /// Searches for addresses, places, points of interest and coordinates. A search runs every
    /// LocationSearchSource that is applicable to its arguments, highest priority first, and
    /// merges their suggestions by confidence.
    /// </summary>
    [JSONSerializable]
    public class LocationSearch
    {
        /// <summary>
        /// How the query is to be read.
        /// </summary>
        public enum QueryForm
        {
            /// <summary>The query may be the start of what is searched for (typed so far).</summary>
            Prefix,
            /// <summary>The query is complete.</summary>
            Full,
        }

        /// <summary>
        /// How hard to search. The values other than Fast match AutocompleteGeocoder.SearchDepth.
        /// </summary>
        public enum SearchDepth
        {
            Fast = -10,
            Low = 0,
            Medium = 10,
            High = 20,
        }

        /// <summary>
        /// The kinds of results.
        /// </summary>
        [Flags]
        public enum ResultType
        {
            None = 0x0,
            Street = 0x1,
            Region = 0x2,
            PostCode = 0x4,
            Crossroads = 0x8,
            ReverseGeocode = 0x10,
            IndividualPointOfInterest = 0x20,
            PointOfInterestCategory = 0x40,
            IndividualLocalPointOfInterest = 0x80,
            LocalPointOfInterestCategory = 0x100,
            RelativePointOfInterest = 0x200,
            RelativeLocalPointOfInterest = 0x400,

            Relative = RelativePointOfInterest | RelativeLocalPointOfInterest,
            AdministrativeHierarchy = Region | PostCode,
            AllAddresses = Street | Region | PostCode | Crossroads,
            All = AllAddresses | ReverseGeocode | IndividualPointOfInterest | PointOfInterestCategory |
                  IndividualLocalPointOfInterest | LocalPointOfInterestCategory | Relative,
        }

        /// <summary>
        /// The built in sources.
        /// </summary>
        static readonly LocationSearchSource[] sources = new LocationSearchSource[]
        {
            new CoordinatesSearchSource(),
            new GeocoderSearchSource(),
            new AutocompleteSearchSource(),
            new LocalPoiSearchSource(),
            new LocalPoiCategorySearchSource(),
            new LocalRelativePoiSource(),
        };

        static int lastSearchId;

        readonly object cancelLock = new object();
        readonly List<LocationSearchOperation> running = new List<LocationSearchOperation>();
        bool cancelled;

        /// <summary>
        /// For deserialization; Args must be set before searching.
        /// </summary>
        public LocationSearch()
        {
        }

        public LocationSearch(LocationSearchBaseArgs args)
        {
            Args = args;
        }

        /// <summary>
        /// The arguments of the search.
        /// </summary>
        public LocationSearchBaseArgs Args { get; set; }

        /// <summary>
        /// Orders suggestions by confidence, highest first.
        /// </summary>
        internal static int CompareByConfidence(LocationSearchSuggestion first, LocationSearchSuggestion second)
        {
            return second.Confidence.CompareTo(first.Confidence);
        }

        /// <summary>
        /// The custom arguments of all sources, each named with its source's prefix.
        /// </summary>
        public static CustomArg[] GetCustomSearchArgs()
        {
            List<CustomArg> result = new List<CustomArg>();
            Set<string> seen = new Set<string>();
            foreach (LocationSearchSource source in sources)
            {
                if (!seen.Add(source.GroupOrName))
                    continue;
                foreach (CustomArg arg in source.GetCustomSearchArgs())
                {
                    result.Add(arg.CloneArgWithName(source.GroupOrName + arg.Name));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Cancels the search; a search that is running returns SearchCancelled.
        /// </summary>
        public void Cancel()
        {
            lock (cancelLock)
            {
                cancelled = true;
                foreach (LocationSearchOperation operation in running)
                {
                    operation.TryCancel();
                }
            }
        }

        /// <summary>
        /// Runs the search.
        /// </summary>
        public LocationSearchResult Search()
        {
            LocationSearchBaseArgs args = Args;
            if (args == null)
                throw new InvalidOperationException("LocationSearch.Args must be set before searching.");
            if (args.ResultsLimit <= 0)
                throw new ArgumentOutOfRangeException("Results limit must be greater than zero");

            args.SearchID = Interlocked.Increment(ref lastSearchId);

            // Every applicable source with wanted result types, one per group, by priority.
            List<Pair<LocationSearchSource, LocationSearchBaseArgs>> applicable = new List<Pair<LocationSearchSource, LocationSearchBaseArgs>>();
            List<int> priorities = new List<int>();
            ResultType ignored = ResultType.None;
            foreach (LocationSearchSource source in sources)
            {
                LocationSearchBaseArgs sourceArgs = args.CloneForSource(source);
                if ((source.HandledResultTypes & args.ResultTypes) == 0 || !source.IsApplicableToSearch(sourceArgs))
                    continue;
                int priority = source.PriorityForSearch(sourceArgs);
                if (priority == int.MinValue)
                    continue;

                ignored |= source.GetIgnoredTypesForApplicableSearches(sourceArgs) | source.GetIgnoredTypesForMatchingSearches(sourceArgs);

                int index = 0;
                while (index < priorities.Count && priorities[index] >= priority)
                    index++;
                applicable.Insert(index, new Pair<LocationSearchSource, LocationSearchBaseArgs>(source, sourceArgs));
                priorities.Insert(index, priority);
            }

            Timer timeoutTimer = null;
            bool timedOut = false;
            if (args.Timeout > TimeSpan.Zero)
            {
                timeoutTimer = new Timer(_ => { timedOut = true; Cancel(); }, null, args.Timeout, TimeSpan.FromMilliseconds(-1));
            }

            List<string> errors = new List<string>();
            List<LocationSearchOperation> operations = new List<LocationSearchOperation>();
            List<List<LocationSearchSuggestion>> suggestionsBySource = new List<List<LocationSearchSuggestion>>();
            Set<string> groupsRun = new Set<string>();
            bool exhausted = false;
            int found = 0;
            try
            {
                foreach (bool remotePass in new[] { false, true })
                {
                    foreach (Pair<LocationSearchSource, LocationSearchBaseArgs> entry in applicable)
                    {
                        LocationSearchSource source = entry.first;
                        if (source.SearchesRemotely != remotePass)
                            continue;
                        // Remote sources only run when the local ones left room for more results.
                        if (remotePass && found >= args.ResultsLimit)
                            continue;
                        if ((source.HandledResultTypes & args.ResultTypes & ~ignored) == 0)
                            continue;
                        if (groupsRun.Contains(source.GroupOrName))
                            continue;

                        LocationSearchOperation operation = source.CreateSearchOperation(entry.second);
                        if (operation == null)
                            continue;
                        groupsRun.Add(source.GroupOrName);

                        lock (cancelLock)
                        {
                            if (cancelled)
                                break;
                            running.Add(operation);
                        }

                        LocationSearchResult result;
                        try
                        {
                            result = operation.FindResults();
                        }
                        finally
                        {
                            lock (cancelLock)
                            {
                                running.Remove(operation);
                            }
                        }

                        if (result == null)
                            continue;
                        if (result.Errors != null)
                            errors.AddRange(result.Errors);
                        if (result.Status == SearchResult.TooManyResults)
                            exhausted = true;

                        List<LocationSearchSuggestion> suggestions = new List<LocationSearchSuggestion>();
                        if (result.Suggestions != null)
                        {
                            foreach (LocationSearchSuggestion suggestion in result.Suggestions)
                            {
                                if ((suggestion.ResultType & ignored) == 0)
                                    suggestions.Add(suggestion);
                            }
                        }
                        found += suggestions.Count;
                        operations.Add(operation);
                        suggestionsBySource.Add(suggestions);
                    }
                }
            }
            finally
            {
                if (timeoutTimer != null)
                    timeoutTimer.Change(-1, -1);
            }

            // Each source sees the others' suggestions before the merge.
            List<LocationSearchSuggestion> merged = new List<LocationSearchSuggestion>();
            for (int i = 0; i < operations.Count; i++)
            {
                List<LocationSearchSuggestion> others = new List<LocationSearchSuggestion>();
                for (int j = 0; j < suggestionsBySource.Count; j++)
                {
                    if (j != i)
                        others.AddRange(suggestionsBySource[j]);
                }
                operations[i].PreprocessResultsBeforeMerge(others, suggestionsBySource[i]);
            }
            foreach (List<LocationSearchSuggestion> suggestions in suggestionsBySource)
            {
                merged.AddRange(suggestions);
            }

            // A stable sort, so equal confidences keep the order of the source priorities.
            LocationSearchSuggestion[] all = merged.ToArray();
            int[] order = new int[all.Length];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (a, b) =>
            {
                int c = CompareByConfidence(all[a], all[b]);
                return c != 0 ? c : a.CompareTo(b);
            });

            int count = Math.Min(all.Length, args.ResultsLimit);
            LocationSearchSuggestion[] trimmed = new LocationSearchSuggestion[count];
            for (int i = 0; i < count; i++)
                trimmed[i] = all[order[i]];

            SearchResult status;
            if (timedOut)
                status = SearchResult.Timeout;
            else if (cancelled)
                status = SearchResult.SearchCancelled;
            else if (exhausted || all.Length > args.ResultsLimit)
                status = SearchResult.TooManyResults;
            else
                status = SearchResult.SearchCompleted;

            return new LocationSearchResult
            {
                Suggestions = trimmed,
                Errors = errors.ToArray(),
                Status = status
            };
        }
    }
}
