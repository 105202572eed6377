namespace Zennetia.SyraLor
{
    using System;
    
    
    /// <summary>
    ///IAsyncSearchable is an object which performs searches that could take an
    ///extended length of time to complete.
    ///</summary>
    [Zennetia.SyraLor.Internal.Unobfuscated()]
    internal interface IAsyncSearchable<ResultElementT>
            where ResultElementT : ISearchResult
    {
        /// <summary>
        ///Returns true if the search method can accept an empty search string.
        ///This is useful if the IAsyncSearchable can return a set of default results
        ///if there is no search term (eg. recent addresses).
        ///</summary>
        bool CanSearchEmptyString {
            // When false, callers should not begin a search with an empty query.
            get;
        }
        
        /// <summary>
        /// Obsolete as a warning only, so existing uses still compile.
        /// </summary>
        [System.Obsolete("DrillDownGeocoder now starts a search immediately, as it can be terminated, rather than de" +
            "laying its start")]
        int SearchDelay {
            get;
            set;
        }
        
        /// <summary>
        ///Method to begin a search using the given query.
        ///callback is a method that will be invoked when the results are ready to be
        ///returned.
        ///</summary>
        void BeginSearch(string query, System.Action callback);
        
        /// <summary>
        ///A results object. If not available immediately, this is not null and
        ///has its Finished property set to false. Call BeginSearch and provide a delegate
        ///to be notified when results are ready, if not immediately available.
        ///</summary>
        Result<ResultElementT> GrabResults();
        
        /// <summary>
        /// Ends a search in progress that was started with BeginSearch.
        /// </summary>
        void AbortSearch();
    }
}
