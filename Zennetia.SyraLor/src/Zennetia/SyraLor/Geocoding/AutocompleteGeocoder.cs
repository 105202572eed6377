/*
 * Answers address-autocomplete queries, either by forwarding them to a remote server repository or
 * by searching the local repository's country grids in-process. The public Geocode overloads wrap
 * their inputs in an args object and pass a copy to GeocodeCore, which validates it and then picks
 * the server path or the client path. The client path first tries per-country shortcuts such as
 * mile markers. Only if they yield nothing does it build one candidate search per country grid and
 * interleave their street and location searches through a priority queue until enough results are
 * gathered. The file also holds the cached query normalization, postcode name matching and suffix
 * joining helpers that those searches use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Geocoding
{    
    /// <summary>
    /// Has no instance state; every operation is static, so concurrent callers share the
    /// cancellation object, the in-flight server call list and the normalization caches below.
    /// </summary>
    public class AutocompleteGeocoder
    {
        /// <summary>
        /// The kind of result a suggestion represents. GeocodeOnClient also reads it from the
        /// parsed query to narrow which result types are searched.
        /// </summary>
        public enum ResultType
        {
            None,
            Street,
            Region,
            PostCode,
            MileMarker
        }

        /// <summary>
        /// Shared by every client-side search that comes through Geocode. Cancel and the timeout
        /// timer both call Cancel on it, and each search takes a token from it in GeocodeCore.
        /// </summary>
        private static GeocodingCancellation geocodingCancellation = new GeocodingCancellation();
        /// <summary>
        /// Upper bound on the timer delay in GeocodeWithTimeout; a longer requested timeout is
        /// clamped to one hour.
        /// </summary>
        static readonly TimeSpan MaxTimeout = TimeSpan.FromHours(1);

        /// <summary>
        /// Guards jsonCalls. Every add, remove and the abort loop in Cancel take this lock.
        /// </summary>
        static object jsonCallSyncRoot = new object();
        /// <summary>
        /// Server calls currently in flight. Each is registered before invoking and removed in a
        /// finally block, so Cancel can abort whatever is running.
        /// </summary>
        static List<JSONCall> jsonCalls = new List<JSONCall>();

        /// <summary>
        /// The enum values are not used as numbers here; CalculateMinResultsToGet maps each level
        /// to one of the depth constants below.
        /// </summary>
        public enum SearchDepth
        {
            Low = 0,
            Medium = 10,
            High = 20,
        }

        internal const string CommaSeparator = ", ";
        internal const int MinimumPrefixLength = 2;
        /// <summary>
        /// Minimum result budgets per search depth. CalculateMinResultsToGet raises them when
        /// ResultsLimit plus ResultsLimitBuffer is larger.
        /// </summary>
        const int LowSearchDepth = 20;
        const int MediumSearchDepth = 70;
        const int HighSearchDepth = 200;
        const int ResultsLimitBuffer = 10;
        /// <summary>
        /// Added to ResultsLimit to form the cost ceiling in CalculateMaxCost. It also caps a
        /// single search step when two queued steps tie.
        /// </summary>
        const int DefaultResultsBuffer = 5;
        const int HighSearchDepthResultsBuffer = 15;

        /// <summary>
        /// Bit flags that can be combined. GeocodeOnClient ORs extra exclusions into args based on
        /// the parsed query type, and CreateCallContextQueue reads them to decide which search
        /// steps to queue.
        /// </summary>
        [Flags]
        public enum ExcludedResults
        {
            None = 0x0,
            StreetsWithoutNumberMatch = 0x1,
            Streets = 0x2,
            Regions = 0x4,
            PostCodes = 0x8,
            CrossStreets = 0x10,
            /// <summary>
            /// Not an exclusion: asks for the points of streets with a number match.
            /// </summary>
            IncludePoints = 0x20,
        }

        [Zennetia.SyraLor.Internal.JSONSerializeAsInt]
        public enum AllowedMatches
        {
            /// <summary>
            /// Strict covers bits 0x1 to 0x80. The shifted members further down (0x100 to 0x800)
            /// fall outside Strict but inside Permissive.
            /// </summary>
            Strict = 0xFF,
            Permissive = 0xFFFFFF,
            /// <summary>
            /// The single flags within Strict's low bits.
            /// </summary>
            PrefixSearch = 0x1,
            PartialMatches = 0x2,
            MustMatchSubstitutesOnly = 0x4,
            AllowPoBoxStreetMatch = 0x8,
            CascadeSegmentsIfNoResults = 0x10,
            NamedStreets = 0x20,
            /// <summary>
            /// Shifted by four, this and the next three occupy bits 0x100, 0x200, 0x400 and 0x800.
            /// </summary>
            NearbyRegions = 0x10 << 4,
            SpellingErrors = 0x20 << 4,
            WordErrors = 0x40 << 4,
            PostCodeErrors = 0x80 << 4
        }

        /// <summary>
        /// Options for MatchName. Prefix enables the prefix and edit-distance checks, Typo relaxes
        /// them, and Proximity enables the distance check against a lookup.
        /// </summary>
        [Flags]
        internal enum NameMatchOptions
        {
            None = 0,
            Prefix = 1 << 0,
            Typo = 1 << 1,
            Proximity = 1 << 2
        }

        #region Constructors

        public AutocompleteGeocoder()
        {
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Convenience overload for a single country. The three-argument variants and the Obsolete
        /// ones all funnel into Geocode(AutocompleteGeocoderBaseArgs).
        /// </summary>
        public static AutocompleteGeocoderResult Geocode(string query, Country country, LatLon locationHint, TimeSpan timeout)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, country, locationHint, timeout));
        }

        public static AutocompleteGeocoderResult Geocode(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, countriesZone, locationHint, timeout));
        }

        [Obsolete("Incremental results callbacks and result hints are deprecated. Use another Geocode method instead.")]
        public static AutocompleteGeocoderResult Geocode(string query, Country country, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, country, locationHint, timeout, incrementalResultsCallback, resultsHint));
        }

        [Obsolete("Incremental results callbacks and result hints are deprecated. Use another Geocode method instead.")]
        public static AutocompleteGeocoderResult Geocode(string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout, Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, AutocompleteGeocoderResultsHint resultsHint)
        {
            return Geocode(new AutocompleteGeocoderArgs(query, countriesZone, locationHint, timeout, incrementalResultsCallback, resultsHint));
        }

        /// <summary>
        /// Passes args.ShallowCopy() rather than the caller's object, because GeocodeCore and
        /// GeocodeOnClient assign CountriesZone and ExcludedResultTypes on the args they receive.
        /// </summary>
        public static AutocompleteGeocoderResult Geocode(AutocompleteGeocoderBaseArgs args)
        {
            return GeocodeCore(args.ShallowCopy(), geocodingCancellation);
        }

        /// <summary>
        /// On a server repository the whole batch goes out as one request. Locally each query runs
        /// in order, and once one reports SearchCancelled, the rest get empty cancelled results
        /// without being searched. For example, with four args and the second cancelled, entries
        /// three and four are never geocoded.
        /// </summary>
        public static AutocompleteGeocoderResult[] BulkGeocode(AutocompleteGeocoderArgs[] bulkArgs)
        {
            if (Repository.HostedOnServer)
            {
                var rep = Repository.CurrentThreadRepository as GeoStreamRepository;
                return BulkGeocodeOnServerNew(rep, bulkArgs);
            }

            AutocompleteGeocoderResult[] results = new AutocompleteGeocoderResult[bulkArgs.Length];

            bool cancelled = false;
            for (int i = 0; i < bulkArgs.Length; i++)
            {
                if (!cancelled)
                {
                    results[i] = Geocode(bulkArgs[i]);
                    cancelled = results[i].Status == SearchResult.SearchCancelled;
                }
                else
                {
                    results[i] = new AutocompleteGeocoderResult()
                    {
                        Suggestions = new AutocompleteGeocoderSuggestion[] {},
                        Status = SearchResult.SearchCancelled
                    };
                }
            }

            return results;
        }

        /// <summary>
        /// On the server, aborts every registered JSON call under the lock, and exceptions raised
        /// while aborting are ignored. On the client, it cancels the shared cancellation object
        /// that local searches took their tokens from.
        /// </summary>
        public static void Cancel()
        {
            if (Repository.HostedOnServer)
            {
                #region Server code

                try
                {
                    lock (jsonCallSyncRoot)
                    {
                        foreach (JSONCall call in jsonCalls)
                        {
                            call.Abort();
                        }
                    }
                }
                catch (Exception)
                {}

                #endregion Server code
            }
            else
            {
                geocodingCancellation.Cancel();
            }
        }

        #endregion Public static methods

        #region Public static param checking methods

        /// <summary>
        /// Entry point for both paths; it throws when ResultsLimit is zero or negative. When
        /// neither a country list nor a zone is given, it assigns a zone whose corners are both
        /// LatLon.Empty. GetSearchCountries later accepts a zone only if IsValid holds, and
        /// otherwise falls back to all repository countries.
        /// </summary>
        internal static AutocompleteGeocoderResult GeocodeCore(AutocompleteGeocoderBaseArgs args, GeocodingCancellation cancellation)
        {
            if (args.ResultsLimit <= 0)
            {
                throw new ArgumentOutOfRangeException("Results limit must be greater than zero");
            }

            if (args.Countries == null || args.Countries.Length == 0)
            {
                if (args.CountriesZone == null)
                {
                    args.CountriesZone = new BoundingBox() { P1 = LatLon.Empty, P2 = LatLon.Empty };
                }
            }

            if (Repository.HostedOnServer)
            {
                #region Server code

                var rep = Repository.CurrentThreadRepository as GeoStreamRepository;
                return GeocodeOnServerNew(rep, args);

                #endregion Server code
            }

            // The local path assumes the current thread's repository is a LocalRepository. A
            // repository with no countries yields a completed, empty result before any token is
            // created.
            var repo = Repository.CurrentThreadRepository as LocalRepository;

            if (repo.Countries.Length == 0)
            {
                return new AutocompleteGeocoderResult()
                {
                    Status = SearchResult.SearchCompleted,
                    Suggestions = new AutocompleteGeocoderSuggestion[0]
                };
            }

            var cancelToken = cancellation.CreateToken();

            // A zero timeout means no timer; any other value runs through GeocodeWithTimeout.
            if (args.Timeout == TimeSpan.Zero)
            {
                return GeocodeOnClient(repo, args, cancelToken);
            }

            return GeocodeWithTimeout(repo, args, cancellation, cancelToken);
        }

        /// <summary>
        /// Runs the client search under a one-shot timer whose period of -1 ms disables repeats.
        /// When the timer fires, it records the timeout and cancels the whole cancellation object,
        /// which stops the search through its token.
        /// </summary>
        private static AutocompleteGeocoderResult GeocodeWithTimeout(LocalRepository repo, AutocompleteGeocoderBaseArgs args, GeocodingCancellation cancellation, GeocodingCancellation.CancelToken cancelToken)
        {
            bool timedOut = false;

            var timeoutCallback = new TimerCallback((object _) =>
                {
                    timedOut = true;
                    cancellation.Cancel();
                });

            var timeoutTimer = new Timer(timeoutCallback, null, args.Timeout > MaxTimeout ? MaxTimeout : args.Timeout, TimeSpan.FromMilliseconds(-1));
            var returnValue = GeocodeOnClient(repo, args, cancelToken);
            // Make sure callback won't execute after the repository has been disposed of.
            timeoutTimer.Change(-1, -1);

            // A fired timer overrides whatever status the search returned, so an interrupted
            // search reports Timeout rather than SearchCancelled.
            if (timedOut)
            {
                returnValue.Status = SearchResult.Timeout;
            }

            // Only a SearchCancelled status, which comes from an explicit Cancel rather than the
            // timer, has its suggestions cleared. A Timeout result keeps whatever was found.
            if (returnValue.Status == SearchResult.SearchCancelled)
            {
                returnValue.Suggestions = new AutocompleteGeocoderSuggestion[] {};
            }
            
            return returnValue;
        }

        #endregion Public static param checking methods

        #region Server geocode methods

        /// <summary>
        /// Picks the argument shape the server understands from the args type and the server
        /// version. Structured args need a server at or above CurrentVersion. Plain args are sent
        /// whole to servers at or above LegacyVersion, and older servers get positional query, zone
        /// or country, hint and timeout. The deprecated callback and hint options are rejected up
        /// front.
        /// </summary>
        private static AutocompleteGeocoderResult GeocodeOnServerNew(GeoStreamRepository geoStreamRepository, AutocompleteGeocoderBaseArgs args)
        {
            if (args.IncrementalResultsCallback != null)
            {
                throw new NotImplementedException("Incremental results callback is no longer supported and cannot be used when using a GeoStreamRepository");
            }

            if (args.ResultsHint != null)
            {
                throw new NotImplementedException("Results hint is no longer supported and cannot be used when using a GeoStreamRepository");
            }

            object[] arguments;
            var serverVersion = new Version(geoStreamRepository.ServerVersion);
            if (args is StructuredAutocompleteGeocoderArgs && serverVersion >= AutocompleteGeocoderBaseArgs.CurrentVersion)
            {
                arguments = new object[] { args };
            }
            else if (args is AutocompleteGeocoderArgs)
            {
                var basicArgs = args as AutocompleteGeocoderArgs;
                if (serverVersion >= AutocompleteGeocoderBaseArgs.LegacyVersion)
                {
                    arguments = new object[] { args };
                }
                else if (basicArgs.CountriesZone != null)
                {
                    arguments = new object[] { basicArgs.Query, basicArgs.CountriesZone, basicArgs.LocationHint, basicArgs.Timeout };
                }
                else
                {
                    arguments = new object[] { basicArgs.Query, basicArgs.Country, basicArgs.LocationHint, basicArgs.Timeout };
                }
            }
            else
            {
                throw new NotSupportedException("Must use AutocompleteGeocoderArgs with GeoStreamRepository server version less than " + AutocompleteGeocoderBaseArgs.CurrentVersion);
            }

            return GeocodeOnServerOld(geoStreamRepository, arguments);
        }

        /// <summary>
        /// Starts from an empty completed result so that, if the call is aborted, the caller gets
        /// an empty SearchCancelled result instead of an exception. Other exceptions propagate
        /// after the call is unregistered.
        /// </summary>
        private static AutocompleteGeocoderResult GeocodeOnServerOld(GeoStreamRepository geoStreamRepository, object[] arguments)
        {
            AutocompleteGeocoderResult results = new AutocompleteGeocoderResult();
            results.Suggestions = new AutocompleteGeocoderSuggestion[] {};
            results.Status = SearchResult.SearchCompleted;

            var call = new JSONCall("autocompletegeocoder.ashx");
            // Registration must happen before Invoke so that a Cancel issued during the request
            // can find and abort this call.
            lock (jsonCallSyncRoot) { jsonCalls.Add(call); }
            try
            {
                results = (AutocompleteGeocoderResult)geoStreamRepository.Invoke(call, "Geocode", arguments);
            }
            catch (GeoStreamRequestAbortedException)
            {
                results.Status = SearchResult.SearchCancelled;
            }
            finally
            {
                lock (jsonCallSyncRoot) { jsonCalls.Remove(call); }
            }

            return results;
        }

        /// <summary>
        /// Sends every args object in one batch call, with bulkArgs as the single argument list,
        /// and maps responses back by index. An abort turns every entry into an empty cancelled
        /// result.
        /// </summary>
        private static AutocompleteGeocoderResult[] BulkGeocodeOnServerNew(GeoStreamRepository geoStreamRepository, AutocompleteGeocoderArgs[] bulkArgs)
        {
            var call = new JSONCall("autocompletegeocoder.ashx");
            AutocompleteGeocoderResult[] results = new AutocompleteGeocoderResult[bulkArgs.Length];

            lock (jsonCallSyncRoot)
            {
                jsonCalls.Add(call);
            }

            try
            {
                JSONResponse[] responses = geoStreamRepository.BatchInvoke(call, "Geocode", new object[][] { bulkArgs });

                for (int i = 0; i < responses.Length; i++)
                {
                    results[i] = (AutocompleteGeocoderResult)responses[i].result;
                }
            }
            catch (GeoStreamRequestAbortedException)
            {
                for (int i = 0; i < bulkArgs.Length; i++)
                {
                    results[i] = new AutocompleteGeocoderResult()
                    {
                        Suggestions = new AutocompleteGeocoderSuggestion[] {},
                        Status = SearchResult.SearchCancelled
                    };
                }
            }
            finally
            {
                lock (jsonCallSyncRoot)
                {
                    jsonCalls.Remove(call);
                }
            }

            return results;
        }

        #endregion Server geocode methods

        #region Client geocode methods

        /// <summary>
        /// The client pipeline. It parses the query, resolves candidate countries, narrows excluded
        /// types to match the query's result type, runs the cheap per-country searches, and falls
        /// back to grid searches only when those produced nothing. The grid search contexts are
        /// disposed in a finally block even if the search throws.
        /// </summary>
        static AutocompleteGeocoderResult GeocodeOnClient(LocalRepository repository, AutocompleteGeocoderBaseArgs args, GeocodingCancellation.CancelToken cancelToken)
        {
            AutocompleteQuery parsedQuery = QueryFactory.Create(args);
            List<Country> countries = GetSearchCountries(repository, parsedQuery, args);
            
            // A query parsed as a street excludes regions and postcodes; one parsed as a region
            // excludes streets and postcodes. Other types leave the exclusions unchanged.
            if (parsedQuery.ResultType == ResultType.Street)
            {
                args.ExcludedResultTypes = args.ExcludedResultTypes | ExcludedResults.Regions | ExcludedResults.PostCodes;
            }
            else if (parsedQuery.ResultType == ResultType.Region)
            {
                args.ExcludedResultTypes = args.ExcludedResultTypes | ExcludedResults.Streets | ExcludedResults.PostCodes;
            }

            List<AutocompleteGeocoderSuggestion> resultsList = new List<AutocompleteGeocoderSuggestion>();
            // SearchCountries replaces countries with only those that still need a grid search, so
            // GetSearchStates skips countries already answered or rejected.
            SearchResult status = SearchCountries(repository, args, parsedQuery, ref countries, resultsList);

            if (resultsList.Count == 0)
            {
                List<CandidateSearch> searchStates = GetSearchStates(repository, args, cancelToken, parsedQuery, countries);

                try
                {
                    status = SearchStates(searchStates, args, parsedQuery, status, out resultsList);
                }
                finally
                {
                    DisposeOfGeocodingContexts(searchStates);
                }
            }

            return new AutocompleteGeocoderResult()
            {
                Suggestions = resultsList.ToArray(),
                Status = status
            };
        }

        /// <summary>
        /// Drives all candidate searches over one shared results list. Every step gets the same
        /// cost ceiling, and a priority queue decides which step to advance next. The loop stops
        /// when the queue is empty, when results plus the running fetch total reach
        /// minResultsToGet, or when consumed characters reach maxCost.
        /// </summary>
        private static SearchResult SearchStates(
            List<CandidateSearch> stateContexts, AutocompleteGeocoderBaseArgs args,
            AutocompleteQuery parsedQuery, SearchResult status,
            out List<AutocompleteGeocoderSuggestion> suggestions)
        {
            var localArgs = args;
            var results = new List<AutocompleteGeocoderSuggestion>();
            suggestions = results;

            int minResultsToGet = CalculateMinResultsToGet(localArgs);
            int maxCost = CalculateMaxCost(localArgs, minResultsToGet);

            foreach (var stateContext in stateContexts)
            {
                stateContext.MaxCost = maxCost;
                stateContext.ResultsOutputList = results;
            }

            var contextQueue = CreateCallContextQueue(stateContexts, localArgs);

            int totalFetched = 0;
            int charactersConsumed = 0;
            int minResultCost = int.MaxValue;

            // Example: with ResultsLimit 10 at Medium depth, minResultsToGet is 70 and maxCost is
            // 15, so the loop stops after 70 results or 15 consumed characters.
            while (contextQueue.Count > 0 && results.Count + totalFetched < minResultsToGet && charactersConsumed < maxCost)
            {
                var context = contextQueue.Dequeue();
                // A step may expand only up to the next queued step's remaining count, which keeps
                // steps advancing in turn; with nothing else queued there is no limit.
                int maxCharsToGet = contextQueue.Count > 0 ? contextQueue.Peek().ResultsRemaining() : int.MaxValue;
                int maxResults = minResultsToGet
                                 - results.Count - totalFetched;

                // The step's previous contribution is subtracted before searching and its new one
                // added afterwards, so the running totals hold each step's latest values rather
                // than a sum over repeated searches.
                totalFetched -= context.CostOfNext();
                charactersConsumed -= context.Candidate.ResultsPeeked;

                // On a tie with the next step, the result count is capped at DefaultResultsBuffer
                // instead. Otherwise the step stops one below the next step's remaining count. For
                // example, with 12 results so far and 70 wanted, a tied step may fetch min(58, 5)
                // = 5 plus its CostOfNext.
                if (maxCharsToGet == context.ResultsRemaining())
                {
                    maxResults = Math.Min(maxResults, DefaultResultsBuffer);
                }
                else
                {
                    maxCharsToGet--;
                }

                // Each candidate's cost ceiling is tightened to the lowest ceiling any earlier
                // step ended with, so later searches do not go costlier than results already
                // found.
                context.Candidate.CurrentMaxCost = Math.Min(context.Candidate.CurrentMaxCost, minResultCost);
                SearchResult searchResult = context.Search(maxResults + context.CostOfNext(), maxCharsToGet);

                minResultCost = Math.Min(minResultCost, context.Candidate.CurrentMaxCost);

                // TooManyResults means the step has more to expand, so it goes back in the queue.
                // Any other outcome finishes the step and folds its status in.
                if (searchResult == SearchResult.TooManyResults)
                {
                    contextQueue.Enqueue(context);
                }
                else
                {
                    context.OnSearched(minResultsToGet);

                    status = CombineResults(status, searchResult);
                    if (status == SearchResult.SearchCancelled)
                    {
                        break;
                    }
                }

                charactersConsumed += context.Candidate.ResultsPeeked;
                totalFetched += context.CostOfNext();
            }

            // Steps left unsearched still get OnSearched so street candidates consume their
            // characters. Their existence marks the overall result as TooManyResults further down.
            bool contextsLeft = contextQueue.Count > 0;
            while (contextQueue.Count > 0)
            {
                var context = contextQueue.Dequeue();
                context.OnSearched(minResultsToGet);
            }

            // Drops results costing more than the lowest ceiling reached. Below High depth it also
            // drops those more than 190 above the first result's cost.
            if (results.Count > 0)
            {
                int minCost = results[0].SearchCost;
                results.RemoveAll(item => item.SearchCost > minResultCost ||
                                          localArgs.SearchDepth != SearchDepth.High && item.SearchCost > minCost + 190);
            }

            // Trims to ResultsLimit. Either trimming or leftover steps upgrades the status to
            // TooManyResults through CombineResults.
            if (contextsLeft || results.Count > localArgs.ResultsLimit)
            {
                if (results.Count > localArgs.ResultsLimit)
                {
                    results.RemoveRange(localArgs.ResultsLimit, results.Count - localArgs.ResultsLimit);
                }

                status = CombineResults(status, SearchResult.TooManyResults);
            }
            foreach (var result in results)
            {
                result.UpdateStreetName();
            }

            if (localArgs.IncrementalResultsCallback != null)
            {
                SendIncrementalResults(localArgs.IncrementalResultsCallback, results, parsedQuery);
            }

            return status;
        }

        /// <summary>
        /// Delivers the final list once as a single partial result, keyed by position, together
        /// with the parsed query's text.
        /// </summary>
        static void SendIncrementalResults(Action<AutocompleteGeocoderPartialResult> callback, List<AutocompleteGeocoderSuggestion> results, AutocompleteQuery parsedQuery)
        {
            Dictionary<int, AutocompleteGeocoderSuggestion> indexedResults = new Dictionary<int, AutocompleteGeocoderSuggestion>();
            for (int i = 0; i < results.Count; i++)
            {
                indexedResults[i] = results[i];
            }

            AutocompleteGeocoderPartialResult response = new AutocompleteGeocoderPartialResult { Suggestions = indexedResults, Query = parsedQuery.ToString() };

            callback(response);
        }

        /// <summary>
        /// Builds up to two steps per candidate: a location step when the query is complete and
        /// regions and postcodes are not both excluded, and a street step unless streets are
        /// excluded. A candidate with both excluded sets gets no step. The queue comparison looks
        /// only at each step's ResultsRemaining.
        /// </summary>
        static PriorityQueue<SearchStep> CreateCallContextQueue(List<CandidateSearch> stateContexts, AutocompleteGeocoderBaseArgs args)
        {
            PriorityQueue<SearchStep> contextQueue = new PriorityQueue<SearchStep>(
                new BinaryOperation<int, SearchStep, SearchStep>((first, second) => second.ResultsRemaining() >= first.ResultsRemaining() ? 0 : 1));

            foreach (var stateContext in stateContexts)
            {
                var candidate = stateContext;
                if (candidate.Query.IsComplete)
                {
                    if ((args.ExcludedResultTypes & (ExcludedResults.Regions | ExcludedResults.PostCodes)) != (ExcludedResults.Regions | ExcludedResults.PostCodes)) // Not both excluded
                    {                        
                        contextQueue.Enqueue(new SearchStep
                        {
                            Candidate = candidate,
                            Search = (resultsLimit, maxCost) => candidate.SearchOnLocationsByCost(ref resultsLimit, maxCost),
                            ResultsRemaining = () => candidate.MaximumRegionCharactersToExpand,
                            CostOfNext = () => candidate.TotalConsumedLocationCharacters,
                            OnSearched = (x => { })
                        });
                    }
                }
                if ((args.ExcludedResultTypes & ExcludedResults.Streets) != ExcludedResults.Streets)
                {
                    contextQueue.Enqueue(new SearchStep
                    {
                        Candidate = candidate,
                        Search = (resultsLimit, maxCost) => candidate.SearchOnStreetsByCost(ref resultsLimit, maxCost),
                        ResultsRemaining = () => candidate.MaximumStreetCharactersToExpand,
                        CostOfNext = () => candidate.TotalConsumedStreetCharacters,
                        OnSearched = (x => candidate.ConsumeStreetCharacters(ref x))
                    });
                }
            }
            return contextQueue;
        }

        /// <summary>
        /// Calculate the number of results we should attempt to get.
        /// </summary>
        static int CalculateMinResultsToGet(AutocompleteGeocoderBaseArgs args)
        {
            // Example: Medium depth with ResultsLimit 10 gives max(70, 20) = 70, while Medium with
            // ResultsLimit 100 gives max(70, 110) = 110.
            int minResultsToGet =
                (args.SearchDepth == SearchDepth.Low
                     ? LowSearchDepth
                     : args.SearchDepth == SearchDepth.High ? HighSearchDepth : MediumSearchDepth);

            // Make sure we are greedy enough to give at least ResultsLimit results or default depth, whichever is highest.
            return Math.Max(minResultsToGet, args.ResultsLimit + ResultsLimitBuffer);
        }

        /// <summary>
        /// The ceiling is ResultsLimit plus 15 at High depth and plus 5 otherwise; ResultsLimit 10
        /// gives 25 or 15. The minResultsToGet argument does not enter the result.
        /// </summary>
        static int CalculateMaxCost(AutocompleteGeocoderBaseArgs args, int minResultsToGet)
        {
            int maxCost = args.SearchDepth == SearchDepth.High
                              ? HighSearchDepthResultsBuffer
                              : DefaultResultsBuffer;

            return args.ResultsLimit + maxCost;
        }

        /// <summary>
        /// Searches each country with an even share of the remaining limit. Countries whose search
        /// returned a final status have that status combined in and are dropped; only countries
        /// still Searching are handed back through the ref list.
        /// </summary>
        private static SearchResult SearchCountries(LocalRepository repo,
            AutocompleteGeocoderBaseArgs args, AutocompleteQuery parsedQuery,
            ref List<Country> countries, List<AutocompleteGeocoderSuggestion> results)
        {
            var countriesList = new List<Country>();

            SearchResult status = SearchResult.SearchCompleted;

            for (int i = 0; i < countries.Count; i++)
            {
                Country country = countries[i];

                // Splits what is left of the limit over the countries not yet searched, rounding
                // up. With limit 10 and three countries, the first gets ceil(10/3) = 4; if it adds
                // 4 results, the second gets ceil(6/2) = 3.
                int resultsLimit = (int)Math.Ceiling((double)(args.ResultsLimit - results.Count) / (countries.Count - i));
                SearchResult countryResult = SearchCountry(repo, parsedQuery, country, 
                    args.LocationHint,
                    results, 
                    resultsLimit);

                if (countryResult != SearchResult.Searching)
                {
                    status = CombineResults(status, countryResult);
                    continue;
                }

                countriesList.Add(country);
            }

            countries = countriesList;

            return status;
        }

        /// <summary>
        /// Creates one CandidateSearch per grid of each remaining country. It re-resolves the
        /// shared parsed query against that grid's file and normalization profile before each
        /// context is built, and skips grids where the resolved primary query is shorter than two
        /// characters.
        /// </summary>
        private static List<CandidateSearch> GetSearchStates(LocalRepository repo,
            AutocompleteGeocoderBaseArgs args, GeocodingCancellation.CancelToken cancelToken,
            AutocompleteQuery parsedQuery, List<Country> countries)
        {
            List<CandidateSearch> searchStates = new List<CandidateSearch>();
            foreach (var country in countries)
            {
                AutocompleteCore[] indexSearchInfos = repo.GetCountryGrids(country);
                foreach (var indexSearchInfo in indexSearchInfos)
                {
                    parsedQuery.Resolve(repo, country, new uint?(indexSearchInfo.FileNo), indexSearchInfo.NormalizationProfile);
                    if (parsedQuery.PrimaryQueryLength < 2)
                    {
                        continue;
                    }

                    var context = new CandidateSearch(indexSearchInfo, parsedQuery, cancelToken, country, args.LocationHint, args.SearchDepth, args.AllowedMatches, args.ExcludedResultTypes);
                    searchStates.Add(context);
                }
            }

            return searchStates;
        }

        /// <summary>
        /// Called from a finally block in GeocodeOnClient, so every context created by
        /// GetSearchStates is disposed even when searching throws.
        /// </summary>
        static void DisposeOfGeocodingContexts(List<CandidateSearch> contextQueue)
        {
            foreach (CandidateSearch context in contextQueue)
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Handles the cases that need no grid search: Country.Unknown completes empty and a
        /// low-priority query is TooGeneric. A mile marker query is answered directly from the
        /// marker lookup, trimmed to resultsLimit, filtered and de-duplicated. It reports
        /// TooManyResults when more markers were found than the limit allowed.
        /// </summary>
        private static SearchResult SearchCountry(LocalRepository repo, AutocompleteQuery parsedQuery, Country country,
            LatLon locationHint, List<AutocompleteGeocoderSuggestion> results, int resultsLimit)
        {
            SearchResult status = SearchResult.Searching;

            // Searching is returned only when the query needs the grid index. Country.Unknown
            // completes at once, and a priority below 2 is reported as too generic.
            if (country == Country.Unknown)
            {
                status = SearchResult.SearchCompleted;
            }
            else if (parsedQuery.Priority < 2)
            {
                status = SearchResult.TooGeneric;
            }
            else if (parsedQuery.HasMileMarker)
            {
                List<MileMarkerLookup.MileMarkerEntry> mileMarkers =
                    MileMarkerLookup.FindMileMarkers(repo, country,
                                                     parsedQuery.PrimaryQuery.TrimmedWholeString,
                                                     parsedQuery.MileMarker);

                var suggestions = AppendMileMarkerToSuggestions(mileMarkers, parsedQuery.MileMarker, parsedQuery);
                IEnumerable<AutocompleteGeocoderSuggestion> limitedResult = ArrayUtils.Take(suggestions, resultsLimit);
                SuggestionSorter.FilterMileMarkers(limitedResult, parsedQuery, locationHint);
                limitedResult = SuggestionSorter.FilterOutDuplicateMileMarkers(limitedResult);

                results.AddRange(limitedResult);
                status = suggestions.Count > resultsLimit ? SearchResult.TooManyResults : SearchResult.SearchCompleted;
            }

            return status;
        }

        /// <summary>
        /// Turns each marker hit into a MileMarker suggestion. The matched point serves as both
        /// location and intersection, and the region is appended after a comma separator, as in ",
        /// " + region.
        /// </summary>
        private static List<AutocompleteGeocoderSuggestion> AppendMileMarkerToSuggestions(List<MileMarkerLookup.MileMarkerEntry> mileMarkers, double mileMarkerDistance, AutocompleteQuery geocoderQuery)
        {
            var suggestions = new List<AutocompleteGeocoderSuggestion>();
            foreach (MileMarkerLookup.MileMarkerEntry mileMarker in mileMarkers)
            {
                suggestions.Add(new AutocompleteGeocoderSuggestion
                                    {
                                        ResultType = ResultType.MileMarker,
                                        MileMarkerDistance = (float)mileMarkerDistance,
                                        Name = mileMarker.Highway,
                                        Suffix = CommaSeparator + mileMarker.Region,
                                        Regions = new[] { mileMarker.Region },
                                        Country = mileMarker.Country,
                                        Location = mileMarker.MatchedPoint,
                                        Intersection = mileMarker.MatchedPoint,
                                        SearchedName = geocoderQuery.PrimaryQuery.TrimmedWholeString,
                                        Units = new AddressUnit[0]
                                    });
            }

            return suggestions;
        }

        /// <summary>
        /// A valid zone wins over an explicit country list. A list keeps repository order and
        /// silently ignores countries the repository does not have. With neither, every repository
        /// country is searched.
        /// </summary>
        private static List<Country> GetSearchCountries(LocalRepository repo, AutocompleteQuery parsedQuery, AutocompleteGeocoderBaseArgs args)
        {
            List<Country> countries = new List<Country>();

            if (args.CountriesZone != null && args.CountriesZone.IsValid)
            {
                countries.AddRange(repo.GetCountriesIn(args.CountriesZone));
            }
            else if (args.Countries != null && args.Countries.Length != 0)
            {
                countries.AddRange(ArrayUtils.FindAll(repo.Countries, c => ArrayUtils.Contains(args.Countries, c)));
            }
            else
            {
                countries.AddRange(repo.Countries);
            }

            countries = FilterCountriesByCountrySuffix(countries, parsedQuery);

            return countries;
        }

        /// <summary>
        /// If the normalized query text, at least two characters long, equals a candidate country's
        /// lower-case name, the search narrows to that one country. Mile marker queries never
        /// narrow this way.
        /// </summary>
        private static List<Country> FilterCountriesByCountrySuffix(List<Country> countries, AutocompleteQuery parsedQuery)
        {
            if (countries.Count == 0)
            {
                return countries;
            }

            var countrySuffix = parsedQuery.QueryText;
            countrySuffix = !parsedQuery.HasMileMarker && countrySuffix != string.Empty ? StringUtil.Normalize(countrySuffix) : string.Empty;
            if (countrySuffix.Length >= 2)
            {
                int index = countries.FindIndex(c => countrySuffix == CountryToString.GetLowerCaseName(c));

                if (index >= 0)
                {
                    countries = countries.GetRange(index, 1);
                }
            }
            return countries;
        }

        /// <summary>
        /// Returns whichever status ranks later in the list, from SearchCompleted up to
        /// SearchCancelled. For example, TooGeneric combined with TooManyResults gives
        /// TooManyResults. A status missing from the list, such as Searching, gets index -1, so the
        /// other status wins.
        /// </summary>
        internal static SearchResult CombineResults(SearchResult first, SearchResult second)
        {
            SearchResult[] ranks = { SearchResult.SearchCompleted, SearchResult.TooGeneric, SearchResult.TooManyResults, SearchResult.Timeout, SearchResult.SearchCancelled };

            int firstIndex = ArrayUtils.FindIndex(ranks, rank => rank == first);
            int secondIndex = ArrayUtils.FindIndex(ranks, rank => rank == second);
            return ranks[Math.Max(firstIndex, secondIndex)];
        }

        #endregion Client geocode methods

        #region Normalization

        /// <summary>
        /// Flags applied by NormalizeQueryString in a fixed order: Basic, StripQuotes, Separators,
        /// StripExtraCommas, then one whitespace or trim step. DDGC is the same mask as
        /// ACGCLocationTrie.
        /// </summary>
        [Zennetia.SyraLor.Internal.Unobfuscated]
        [Flags]
        internal enum NormalizationLevel
        {
            None = 0,
            Basic = 1 << 0,
            StripQuotes = 1 << 1,
            Separators = 1 << 2,
            Whitespace = 1 << 3,
            WhitespaceWithStandardisedSpacing = 1 << 4,
            Trim = 1 << 5,
            StripExtraCommas = 1 << 6,

            ACGCLocationTrieWithQueryTreeSafeIndexing = Basic | StripQuotes | WhitespaceWithStandardisedSpacing | StripExtraCommas,
            ACGCLocationTrieQueryTreeFinalization = Separators | Trim,
            ACGCLocationTrie = Basic | StripQuotes | Separators | Whitespace,
            DDGC = ACGCLocationTrie,
            NormalizationProfileReading = StripQuotes | Separators,
            NormalizationProfileWriting = Basic | Whitespace
        }

        /// <summary>
        /// One bounded cache of up to MaxCacheSize entries per distinct normalization mask, created
        /// on first use and shared by all threads under allStringCachesSyncLock.
        /// </summary>
        static Dictionary<int, BoundedCache<string, string>> allStringCaches = new Dictionary<int, BoundedCache<string, string>>();
        static object allStringCachesSyncLock = new object();
        const int MaxCacheSize = 50;

        [Zennetia.SyraLor.Internal.Unobfuscated]
        internal static string NormalizeQueryString(string value, NormalizationLevel normalizationLevel)
        {
            if (normalizationLevel == NormalizationLevel.Trim)
            {
                return value.Trim();
            }

            BoundedCache<string, string> stringCache;
            lock (allStringCachesSyncLock)
            {
                if (!allStringCaches.ContainsKey((int)normalizationLevel))
                {
                    allStringCaches[(int)normalizationLevel] = new BoundedCache<string, string>(MaxCacheSize);
                }
                stringCache = allStringCaches[(int)normalizationLevel];
                if (stringCache.ContainsKey(value))
                {
                    return stringCache[value];
                }
            }

            string returnValue = value;

            if ((normalizationLevel & NormalizationLevel.Basic) > 0)
            {
                // Basic starts from the raw value; every later step works on the running result.
                returnValue = StringUtil.Normalize(value);
            }

            if ((normalizationLevel & NormalizationLevel.StripQuotes) > 0)
            {
                returnValue = returnValue.Replace("\"", "");
                returnValue = returnValue.Replace("'", "");
            }

            if ((normalizationLevel & NormalizationLevel.Separators) > 0)
            {
                returnValue = returnValue.Replace("-", " ");
            }

            if ((normalizationLevel & NormalizationLevel.StripExtraCommas) > 0)
            {
                returnValue = StripExtraCommas(returnValue);
            }

            // Whitespace takes precedence over WhitespaceWithStandardisedSpacing if both are set.
            // Trim applies only when neither is set, as in the Separators plus Trim mask.
            if ((normalizationLevel & NormalizationLevel.Whitespace) > 0)
            {
                returnValue = NormalizeForSearch(returnValue, false);
            }
            else if ((normalizationLevel & NormalizationLevel.WhitespaceWithStandardisedSpacing) > 0)
            {
                returnValue = NormalizeForSearch(returnValue, true);
            }
            else if ((normalizationLevel & NormalizationLevel.Trim) > 0)
            {
                returnValue = returnValue.Trim();
            }

            lock (allStringCachesSyncLock)
            {
                stringCache[value] = returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// With standardised spacing the delimiters are normalized as is. Without it, any ", " left
        /// afterwards is collapsed to a bare comma, so "a, b" becomes "a,b".
        /// </summary>
        internal static string NormalizeForSearch(string queryString, bool standardiseSpacingAroundCommas)
        {
            if (standardiseSpacingAroundCommas)
            {
                return StringUtil.NormalizeDelimiters(queryString, true);
            }
            else
            {
                return StringUtil.NormalizeDelimiters(queryString, false).Replace(CommaSeparator, ",");
            }
        }

        /// <summary>
        /// Removes a comma that follows another comma with only whitespace between, together with
        /// that whitespace. lastCommaAt holds the position just after the last kept comma, or -1
        /// once a non-space character intervenes. For example, "a, , b" becomes "a, b", and "x,,"
        /// becomes "x,".
        /// </summary>
        internal static string StripExtraCommas(string queryString)
        {
            var commaStartsAt = 0;
            var lastCommaAt = -1;

            while (commaStartsAt < queryString.Length)
            {
                if (queryString[commaStartsAt] == ',')
                {
                    if (lastCommaAt != -1)
                    {
                        // After splicing, scanning resumes at the old lastCommaAt position, so a
                        // third comma in a row is removed as well.
                        queryString = queryString.Substring(0, lastCommaAt) + queryString.Substring(commaStartsAt + 1);
                        commaStartsAt = lastCommaAt;
                        continue;
                    }
                    else
                    {
                        lastCommaAt = commaStartsAt + 1;
                    }
                }
                else if (!char.IsWhiteSpace(queryString[commaStartsAt]))
                {
                    lastCommaAt = -1;
                }
                commaStartsAt++;
            }

            return queryString;
        }

        #endregion Normalization

        /// <summary>
        /// A missing hint or box gives Double.MaxValue, so callers comparing distances rank such
        /// boxes farthest. Otherwise it returns the approximate distance from the hint to the
        /// nearest point of the box.
        /// </summary>
        internal static double GetDistanceToBounds(BoundingBox box, LatLon locationHint)
        {
            if (locationHint.Equals(LatLon.Empty) || box == null)
            {
                return Double.MaxValue;
            }

            LatLon intersectionLatLon = box.ClosestPointTo(locationHint);

            return MathUtil.QuickApproxDistanceBetween(locationHint, intersectionLatLon);
        }

        #region Postcode name resolution

        /// <summary>
        /// Uses the street's own formatted postcode when there is one and grades it against the
        /// street's region query. Failing that, it picks the best-matching sorted postcode. When
        /// neither yields a name and the street has exactly one postcode, it falls back to that
        /// postcode's value without changing step.
        /// </summary>
        internal static string ResolveStreetQuery(CachedStreetData street, out Step step)
        {
            string postcodeText;
            string result = street.FormatPostcode(out postcodeText);
            if (result != null)
            {
                step = MatchName(() => result, postcodeText, street.Region, NameMatchOptions.Prefix | NameMatchOptions.Typo, null);
                return result;
            }

            int matchCost;
            string name = TryResolveName(street.Region, street, NameMatchOptions.Prefix | NameMatchOptions.Typo, null, out step, out matchCost);
            if (name == null && street.SortedPostcodes.Length == 1)
            {
                postcodeText = street.SortedPostcodes[0];
                name = PostcodeLookup.GetPostcodeValue(street.FileNo, street.Country, postcodeText, street.HouseNumber, street.Names);
            }
            return name;
        }

        /// <summary>
        /// With no query or an empty code, it returns null with step Step10 and cost -1.
        /// </summary>
        internal static string TryResolveName(AutocompleteQuery.PostcodeQuery query, CachedStreetData street, NameMatchOptions options, PostcodeLookup lookup, out Step step, out int matchCost)
        {
            matchCost = -1;
            step = Step.Step10;
            if (query != null && !string.IsNullOrEmpty(query.Code))
            {
                return FindBestName(street, query, options, lookup, out step, out matchCost);
            }
            return null;
        }

        /// <summary>
        /// Grades each sorted postcode with MatchName and keeps the lowest step. Step0 returns
        /// immediately, and a name must beat Step9 strictly to be kept, so null comes back when
        /// nothing does. Names are resolved lazily and at most once per candidate, and matchCost is
        /// only set if the name was actually resolved.
        /// </summary>
        private static string FindBestName(CachedStreetData street, AutocompleteQuery.PostcodeQuery query, NameMatchOptions options, PostcodeLookup lookup, out Step bestStep, out int bestMatchCost)
        {
            string bestName = null;
            bestMatchCost = -1;
            bestStep = Step.Step9;

            string[] postcodes = street.SortedPostcodes;
            for (int i = 0; i < postcodes.Length; i++)
            {
                string candidate = postcodes[i];
                int matchCost = -1;
                string cachedName = null;
                Func<string> getName = () =>
                {
                    if (cachedName == null)
                    {
                        cachedName = ResolveSingleName(candidate, query, street, out matchCost);
                    }
                    return cachedName;
                };

                Step step = MatchName(getName, candidate, query, options, lookup);
                if (step == Step.Step0)
                {
                    bestStep = step;
                    bestMatchCost = matchCost;
                    return getName();
                }
                if (step < bestStep)
                {
                    bestName = getName();
                    bestStep = step;
                    bestMatchCost = matchCost;
                }
            }
            return bestName;
        }

        /// <summary>
        /// A street with a house number uses the postcode value directly. Otherwise the text of the
        /// query beyond the candidate's length is passed as the remainder; for example, an original
        /// of "ab1 2cd" with name "ab1" gives remainder " 2cd". A cost is recorded only for an
        /// incomplete match that extended the name.
        /// </summary>
        internal static string ResolveSingleName(string name, AutocompleteQuery.PostcodeQuery query, CachedStreetData street, out int matchCost)
        {
            matchCost = -1;
            string result;
            if (street.HouseNumber >= 0)
            {
                result = PostcodeLookup.GetPostcodeValue(street.FileNo, street.Country, name, street.HouseNumber, street.Names);
            }
            else
            {
                string remainder = query.Original.Length > name.Length ? query.Original.Substring(name.Length) : string.Empty;
                bool complete;
                int cost;
                result = PostcodeLookup.GetPostcodeLocation(street.FileNo, street.Country, name, remainder, street.Names, out complete, out cost);
                if (result.Length > name.Length && !complete && cost >= 0)
                {
                    matchCost = cost;
                }
            }
            return result;
        }

        /// <summary>
        /// Grades how well a postcode name matches the query, where a lower step is better. An
        /// exact prefix equality gives Step0 or Step1. A name extending the original gives Step2,
        /// or Step9 without Typo. The Prefix option adds prefix-mismatch and edit-distance grades
        /// from Step3 to Step7, and Proximity allows Step6 within 20 km. Everything else is Step9,
        /// and an empty original is Step10.
        /// </summary>
        internal static Step MatchName(Func<string> getName, string name, AutocompleteQuery.PostcodeQuery query, NameMatchOptions options, PostcodeLookup lookup)
        {
            if (string.IsNullOrEmpty(query.Original))
            {
                return Step.Step10;
            }

            string lowerName = name.ToLower();
            string original = query.Original;
            if (query.Prefix.Length > 0 && query.Prefix.Length <= query.Original.Length && lowerName == query.Prefix.ToLower())
            {
                if (original == getName().ToLower())
                {
                    return Step.Step0;
                }
                return Step.Step1;
            }

            if (lowerName.StartsWith(original, StringComparison.Ordinal))
            {
                if ((options & NameMatchOptions.Typo) == 0)
                {
                    return Step.Step9;
                }
                return Step.Step2;
            }

            if ((options & NameMatchOptions.Prefix) != 0)
            {
                if ((options & NameMatchOptions.Typo) == 0 && lowerName.Length > original.Length)
                {
                    return Step.Step9;
                }

                // mismatchLength counts the name's characters after the common prefix; a name
                // "ab12" against "ab13" shares 3 characters, leaves 1, and gives Step3.
                int mismatchLength = lowerName.Length - CommonPrefixLength(lowerName, original);
                if (mismatchLength <= 1)
                {
                    return Step.Step3;
                }

                bool truncated;
                if (IsWithinEditDistance(original, lowerName, (options & NameMatchOptions.Typo) != 0, out truncated))
                {
                    if (!truncated)
                    {
                        return Step.Step4;
                    }
                    return Step.Step7;
                }

                if (mismatchLength <= name.Length / 2)
                {
                    return Step.Step5;
                }
            }

            if (lookup != null && (options & NameMatchOptions.Proximity) != 0)
            {
                LatLon location = lookup.GetLatLon(name);
                if (location.IsValid && query.Location.IsValid && location.QuickDistanceTo(query.Location, DistanceUnit.KILOMETERS) < 20)
                {
                    return Step.Step6;
                }
            }

            return Step.Step9;
        }

        /// <summary>
        /// Allows one edit, with transpositions and a required first-character match. A query
        /// longer than the name is cut to the name's length. A partial query no longer than half
        /// the name is decided by plain string equality instead. A negative distance counts as no
        /// match.
        /// </summary>
        private static bool IsWithinEditDistance(string query, string name, bool allowPartial, out bool truncated)
        {
            truncated = false;
            bool partial = query.Length < name.Length & allowPartial;
            if (query.Length > name.Length)
            {
                query = query.Substring(0, name.Length);
            }
            else if (partial && query.Length <= name.Length / 2)
            {
                return query == name;
            }

            EditDistance.IncrementalState state = EditDistance.ComputeIncremental(name, query, MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch, 1);
            // For a partial query that the edit distance only matched in part, the match fails
            // when the name's matched portion is at most half its length. Otherwise it succeeds as
            // truncated, which MatchName grades as Step7.
            if (partial && state.ResultDistance != state.CursorCost)
            {
                if (name.Length - state.TailLength1 <= name.Length / 2)
                {
                    return false;
                }
                truncated = true;
                return state.CursorCost >= 0;
            }
            return state.ResultDistance >= 0;
        }

        /// <summary>
        /// Counts the leading characters the two strings share using ordinal comparison; "main" and
        /// "mian" give 1.
        /// </summary>
        private static int CommonPrefixLength(string first, string second)
        {
            int length = Math.Min(first.Length, second.Length);
            for (int i = 0; i < length; i++)
            {
                if (first[i] != second[i])
                {
                    return i;
                }
            }
            return length;
        }

        #endregion

        #region Name joining

        internal static string JoinParts(string[] parts, string name)
        {
            return AppendAndJoin(new List<string>(parts), name);
        }

        /// <summary>
        /// Joins the street's names, then its alternative names, then the extra name, into one
        /// suffix string.
        /// </summary>
        internal static string JoinStreetParts(string name, StreetData street)
        {
            List<string> parts = new List<string>();
            parts.AddRange(street.Names);
            parts.AddRange(street.AlternativeNames);
            return AppendAndJoin(parts, name);
        }

        /// <summary>
        /// Drops the first part only when it equals prefix exactly, so the prefix is not repeated
        /// in the suffix.
        /// </summary>
        internal static string JoinWithoutPrefix(string prefix, string[] parts)
        {
            List<string> list = new List<string>(parts);
            if (list.Count > 0 && prefix == list[0])
            {
                list.RemoveAt(0);
            }
            return JoinDistinct(list);
        }

        internal static string AppendAndJoin(List<string> parts, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                parts.Add(name);
            }
            return JoinDistinct(parts);
        }

        /// <summary>
        /// Filters the parts through StringUtil.DistinctConsecutive and prefixes the joined text
        /// with the separator, so ["a", "b"] gives ", a, b" and an empty list gives an empty
        /// string.
        /// </summary>
        private static string JoinDistinct(List<string> parts)
        {
            parts = new List<string>(StringUtil.DistinctConsecutive(parts));
            string joined = parts.Count > 0 ? CommaSeparator + string.Join(CommaSeparator, parts.ToArray()) : string.Empty;
            return joined;
        }

        #endregion

        /// <summary>
        /// One queued unit of work in SearchStates, binding a candidate to either its location
        /// search or its street search. The delegates read the candidate's live counters, so their
        /// values change as the candidate is searched.
        /// </summary>
        private class SearchStep
        {
            public CandidateSearch Candidate;
            public SearchFunc Search;
            public Func<int> ResultsRemaining;
            public Func<int> CostOfNext;
            public Action<int> OnSearched;

            public delegate SearchResult SearchFunc(int resultsLimit, int maxCost);
        }
    }
}
