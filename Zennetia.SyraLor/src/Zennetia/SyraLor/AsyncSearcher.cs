/*
 * Turns a changing search string into a stream of OnFoundResults events, backed by one
 * IAsyncSearchable. ChangeSearchTerm aborts the running search and deals with empty queries. If
 * the new query extends the last one, it filters the cached results. Otherwise it starts a new
 * search, whose callback keeps grabbing results into the shared cache until the status stops being
 * Searching. _lastQuery and _cachedResults link one call to the next.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Unobfuscated = Zennetia.SyraLor.Internal.UnobfuscatedAttribute;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A base class for search classes constructed using <see cref="GeocoderService"/> classes.
    /// </summary>
    /// <typeparam name="ResultElementT"></typeparam>
    /// <typeparam name="ResultT"></typeparam>
    [Unobfuscated]
    public class AsyncSearcher<ResultElementT, ResultT>
        where ResultElementT : ISearchResult
        where ResultT : Result<ResultElementT>, new()
    {
        /// <summary/>
        [Obsolete("Please use the Result.Status member of the object passed to subscribers of the OnFoundResults event.")]
        public SearchResult Status { get; private set; }

        /// <summary/>
        public event Action<ResultT> OnFoundResults = r => { };
        internal readonly IAsyncSearchable<ResultElementT> Searchable;
        private readonly bool _previousSearchMayBeFiltered;

        List<ResultElementT> _cachedResults = new List<ResultElementT>();

        private string _lastQuery = string.Empty;

        internal AsyncSearcher(IAsyncSearchable<ResultElementT> searchable)
        {
            Searchable = searchable;
            // Only region searches trust a filtered cache as final. Street searches treat
            // filtering as a preview and still run a full search.
            _previousSearchMayBeFiltered = searchable is RegionSearchable;
        }

        [Obsolete("DrillDownGeocoder now starts a search immediately, as it can be terminated, rather than delaying its start")]
        public int SearchDelay { get { return 0; } set { } }

        /// <summary>
        /// Raises the <see cref="AsyncSearcher&lt;ResultElementT,ResultT&gt;.OnFoundResults"/> event.
        /// </summary>
        /// <param name="result">A <typeparamref name="ResultT"/> representing a new set of results.</param>
        protected void RaiseOnFoundResults(ResultT result)
        {
            OnFoundResults(result);
        }

        /// <summary>
        /// Changes the search text. Subscribers to the <see cref="AsyncSearcher&lt;ResultElementT,ResultT&gt;.OnFoundResults"/>
        /// will receive a new set of results.
        /// </summary>
        /// <param name="query">The text to search for.</param>
        public virtual void ChangeSearchTerm(string query)
        {
            // Any running search is aborted first, whatever the new query turns out to be.
            Searchable.AbortSearch();

            if (!Searchable.CanSearchEmptyString && string.IsNullOrEmpty(query))
            {
                var queryResult = new ResultT { Results = new ResultElementT[] { }, Status = SearchResult.NothingToSearchFor };
                OnFoundResults(queryResult);
                return;
            }

            var newResult = new ResultT();

            // Checking for cached results
            if ((!string.IsNullOrEmpty(_lastQuery) || Searchable.CanSearchEmptyString)
                && query.StartsWith(_lastQuery, StringComparison.Ordinal) && _cachedResults.Count > 0)
            {
                // Example: after "Ma", typing "Mai" filters the cached items. Regions get
                // SearchCompleted and stop there. Streets get FilteringComplete, and a fresh
                // search follows. When _lastQuery is empty, only searchables that accept empty
                // strings reach this branch, and every query starts with "".
                newResult.Status = _previousSearchMayBeFiltered ? SearchResult.SearchCompleted : SearchResult.FilteringComplete;
                lock (_cachedResults)
                    newResult.Results = _cachedResults.FindAll(c => c.MatchesQuery(query)).ToArray();
            }
            else
            {
                newResult.Status = SearchResult.Searching;
                newResult.Results = new ResultElementT[] { };
            }
            OnFoundResults(newResult);
            // The cache is emptied after subscribers have seen the result. It is then refilled
            // with the filtered items (completed path) or with grabbed batches (search path).
            _cachedResults.Clear();
            if (newResult.Status == SearchResult.SearchCompleted)
            {
                _lastQuery = query;
                _cachedResults.AddRange(newResult.Results);
                return;
            }

            Searchable.BeginSearch(query, () =>
            {
                SearchResult status = SearchResult.Searching;
                // GrabResults is called repeatedly. Each batch is appended to the cache, and every
                // reply carries all items gathered so far, not just the latest batch. The loop
                // ends at the first status other than Searching.
                while (status == SearchResult.Searching)
                {
                    var grabbedResults = Searchable.GrabResults();
                    lock (_cachedResults)
                        _cachedResults.AddRange(grabbedResults.Results);
                    var reply = new ResultT
                    {
                        Status = grabbedResults.Status,
                        Results = _cachedResults.ToArray()
                    };
                    status = reply.Status;
                    OnFoundResults(reply);
                }
            });
            // Set as soon as the search is started, before its callback fires, so the next call
            // compares against this query.
            _lastQuery = query;
        }
    }
}
