/*
 * Wraps a geocoder in two search adapters, one for streets and one for regions, so a generic
 * searcher can start, collect and abort a search without knowing which kind it is. BeginSearch
 * starts the lookup and keeps the handle the geocoder hands back to its completion callback.
 * GrabResults ends the search through that handle. AbortSearch cancels it and drops the handle.
 */
using System;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal class StreetSearchable : IAsyncSearchable<StreetData>
    {
        readonly DrillDownGeoCoder drillDownGeoCoder;
        /// <summary>
        /// Set only inside the BeginSearch callback and cleared by AbortSearch, so null means no
        /// search has reported back since the last start or abort.
        /// </summary>
        IAsyncResult iasyncStreetSearchResult;
        int searchDelay;

        internal StreetSearchable(DrillDownGeoCoder drillDownGeoCoder)
        {
            this.drillDownGeoCoder = drillDownGeoCoder;
        }

        public void BeginSearch(string query, Action callback)
        {
            drillDownGeoCoder.BeginGetStreets(query, asyncResult => {
                // The handle is stored before the caller's callback runs, because that callback
                // calls GrabResults, which needs the handle.
                iasyncStreetSearchResult = asyncResult;
                callback();
            }, null);
        }

        public Result<StreetData> GrabResults()
        {
            // With no handle, the search counts as cancelled and returns an empty array instead of
            // calling EndGetStreets.
            if (iasyncStreetSearchResult == null)
                return new StreetSearchResult { Results = new StreetData[0], Status = SearchResult.SearchCancelled };
            return drillDownGeoCoder.EndGetStreets(iasyncStreetSearchResult);
        }
        public void AbortSearch()
        {
            drillDownGeoCoder.AbortGetStreets(iasyncStreetSearchResult);
            // Clearing the handle makes any later GrabResults report SearchCancelled.
            iasyncStreetSearchResult = null;
        }
        public int SearchDelay { get { return searchDelay; } set { searchDelay = value; } }
        /// <summary>
        /// Street searches refuse empty queries, so AsyncSearcher answers those with
        /// NothingToSearchFor. Region searches, below, accept them.
        /// </summary>
        public bool CanSearchEmptyString { get { return false; } }
    }

    internal class RegionSearchable : IAsyncSearchable<RegionData>
    {
        readonly DrillDownGeoCoder drillDownGeoCoder;
        IAsyncResult iasyncRegionSearchResult;
        int searchDelay;

        /// <summary>
        /// Read when BeginSearch runs, so a change applies only to the next search started.
        /// </summary>
        internal int Level { get { return level; } set { level = value; } }
        int level;

        internal RegionSearchable(DrillDownGeoCoder drillDownGeoCoder)
        {
            this.drillDownGeoCoder = drillDownGeoCoder;
        }

        public void BeginSearch(string query, Action callback)
        {
            drillDownGeoCoder.BeginGetRegions(Level, query, asyncResult =>
            {
                iasyncRegionSearchResult = asyncResult;
                callback();
            }, null);
        }

        public Result<RegionData> GrabResults()
        {
            if (iasyncRegionSearchResult == null)
                return new RegionSearchResult { Status = SearchResult.SearchCancelled, Results = new RegionData[0] };
            return drillDownGeoCoder.EndGetRegions(iasyncRegionSearchResult);
        }
        public void AbortSearch()
        {
            drillDownGeoCoder.AbortGetRegions(iasyncRegionSearchResult);
            iasyncRegionSearchResult = null;
        }
        public int SearchDelay { get { return searchDelay; } set { searchDelay = value; } }
        public bool CanSearchEmptyString { get { return true; } }
    }
}
