#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;

using NativeInterop;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
#endregion

namespace Zennetia.SyraLor
{
    /// <summary>
    /// The class provides single access to all the searching related functionality within SyraLor,
    /// such as searching for street segments by street name, and searching for regions.
    /// The region to search in is chosen by setting the global region,
    /// @see SetRegion(RegionData), or by setting a postcode, @see SetPostcode(String).
    /// </summary>
    public class DrillDownGeoCoder : IDisposable, IRegionSearcher
    {
        internal const int StreetResultLimit = 220;
        internal const int DefaultMaxResults = 100;
        internal const int UnlimitedResults = Int32.MaxValue;

        internal readonly List<CountryData> Countries;
        private RegionData globalRegion;
        private Boolean[] levelSet;
        private int countryRegionLevel;

        internal bool disposed = true;

        private readonly LazyValue<DDGCStreetSearcher> streetSearchLimiter;
        private readonly LazyValue<DDGCRegionSearcher> regionSearchLimiter;

        private bool searchNeighbouringRegions = true;
        private readonly DrillDownSearchWorker<StreetSegment> getStreetsLimiter;
        private readonly DrillDownSearchWorker<RegionData> getRegionsLimiter;
        private static char[] splitChars;
        private CountryData postCodeDataSet = null;
        private String postcode = null;

        internal bool Disposing = false;

        /// <summary>
        /// Constructor. Creates a new DrillDownGeoCoder for
        /// the given country.
        /// </summary>
        /// <param name="country">Initalise searching for this country</param>
        public DrillDownGeoCoder(Country country)
        {
            // Drill-down search needs a LocalRepository, which the casts below depend on.
            if (Repository.IsUsingGeoStream)
            {
                throw new NotSupportedException("Cannot use a drill-down geocoder with a GeoStream repository");
            }

            // The licence is checked before any country data is touched.
            SyraLorLicense.RequireGeocoding();
            
            Country = country;
            countryRegionLevel = 0;
            LocalRepository currentRepository = (LocalRepository)Repository.CurrentThreadRepository;
            Countries = new List<CountryData>(currentRepository.GetCountryDatasets(country));

            // countryRegionLevel keeps the largest level count across the datasets.
            // NumRegionLevels itself uses only the first dataset.
            foreach (CountryData t in Countries)
            {
                if (t.NumLevels > countryRegionLevel)
                {
                    countryRegionLevel = t.NumLevels;
                }
            }

            // An empty dataset list would make NumRegionLevels fail later, so the constructor
            // rejects it here.
            if (Countries.Count == 0) { throw new CountryUnavailableException(String.Format("Data is not installed for {0}", Country)); }

            streetSearchLimiter = new LazyValue<DDGCStreetSearcher>(() => new DDGCStreetSearcher(new StreetSearchable(this)));
            regionSearchLimiter = new LazyValue<DDGCRegionSearcher>(() => new DDGCRegionSearcher(this));
            // The street worker ignores the level it is given.
            getStreetsLimiter = new DrillDownSearchWorker<StreetSegment>(this, (searchstring, results, level) => InternalGetStreets(searchstring, results));
            getRegionsLimiter = new DrillDownSearchWorker<RegionData>(this, InternalGetRegions);
            // The workers are started in the constructor, so Dispose must be called to stop them.
            getStreetsLimiter.Start();
            getRegionsLimiter.Start();
            // Created last because NumRegionLevels and ExtraLevels read Countries[0], which is
            // only guaranteed to exist after the check above.
            levelSet = new bool[NumRegionLevels + ExtraLevels];
        }

        /// <summary>
        /// Gets the characters used to split search input, read once from the native library.
        /// </summary>
        [Unobfuscated]
        internal static char[] SplitChars
        {
            get
            {
                // The native string is read on first use and cached for every instance.
                if (splitChars == null)
                {
                    IntPtr handle = NativeMethods2.DdgcSplitChars();
                    string chars = NativeMemory.ReadString(handle);
                    splitChars = chars.ToCharArray();
                }
                return splitChars;
            }
        }

        /// <summary>
        /// Gets the streets searcher for this instance of the drill down geocoder.
        /// </summary>
        public DDGCStreetSearcher GetStreetSearcher()
        {
            return streetSearchLimiter.Value;
        }

        public DDGCRegionSearcher GetRegionSearcher()
        {
            return regionSearchLimiter.Value;
        }

        /// <summary>
        /// Gets a value indicating whether the specified country contains a drill down geocoder.
        /// </summary>
        public static bool HasDrillDownGeoCoder(Country country)
        {
            // A GeoStream repository never has a drill-down geocoder, which is the same rule the
            // constructor enforces.
            if (Repository.IsUsingGeoStream)
            {
                return false;
            }

            return ((LocalRepository)Repository.CurrentThreadRepository).SupportsCountry(country);
        }

        /// <summary>
        /// Indicates whether to search neighbouring regions during region search or not.
        /// </summary>
		public Boolean SearchNeighbouringRegions
		{
			get { return searchNeighbouringRegions; }
            set { searchNeighbouringRegions = value; }
		}

        private Func<bool> SearchNeighbouringRegionsFunction
        {
            // The delegate reads the field each time it is called, so a change made while a search
            // is running is seen from then on.
            get { return delegate { return searchNeighbouringRegions; }; }
        }

        /// <summary>
        /// Gets or sets the country that is currently in scope - searches will only take place within this country.
        /// </summary>
        public Country Country { get; private set; }

        private int GetDataSetLevel(int level)
        {
            // Maps a public level (0 is the country) to the dataset's own numbering, which runs
            // the other way. With NumRegionLevels of 4, level 0 becomes 3 and level 3 becomes 0.
            return NumRegionLevels - level - 1;
        }

        /// <summary>
        /// Get the number of levels of abstraction in the current
        /// installed region data for the country selected.
        /// </summary>
        public int NumRegionLevels
        {
            get
            {
                return Countries[0].NumLevels;
            }
        }

        /// <summary>
        /// Get the number of extra levels held by the currently loaded
        /// country data in addition to the region levels.
        /// </summary>
        internal int ExtraLevels
        {
            get
            {
                return Countries[0].ExtraLevels;
            }
        }

        /// <summary>
        /// Returns true if the global region or a postcode has been set.
        /// </summary>
        public Boolean CanGetStreet()
        {
            return globalRegion != null || postcode != null;
        }
        /// <summary>
        /// Indicates the regional Level of the last
        /// level that has had a description entered for it.
        /// </summary>
        /// <returns>The largest (i.e globally speaking) level that has been set
        /// using one of the SetRegion() methods.  If no levels have been set,
        /// this will return 0.</returns>
        public int GetLargestUnsetLevel()
        {
            // With no global region, this is 0.
            if (globalRegion == null) return 0;
            // The dataset level of the set region, plus one, which is the public level just below
            // it.
            return GetDataSetLevel(globalRegion.Kind) + 1;
        }

        /// <summary>
        /// Searches for regions at the given level without a limit on the number of results.
        /// </summary>
        internal RegionSearchResult FindRegions(int level, string searchTerm)
        {
            return InternalGetRegions(level, searchTerm, (uint)UnlimitedResults, DetailLevel.Level2);
        }

        /// <summary>
        /// Returns a <see cref="RegionSearchResult">RegionSearchResult</see> containing an array of
        /// <see cref="Zennetia.SyraLor.RegionData">RegionData</see> objects found when searching for the
        /// given level and string
        /// </summary>
        /// <param name="level">The level of the region that will be returned in the results array.</param>
        /// <param name="searchTerm">The search string. It is momentarily assumed
        /// that this is a region name at the given level.</param>
        /// <returns>A <see cref="RegionSearchResult">RegionSearchResult</see> containing an array of matching regions
        /// (or Subregions if Level is greater than zero)</returns>
        public RegionSearchResult GetRegions(int level, string searchTerm)
        {
            return GetRegions(level, searchTerm, DefaultMaxResults);
        }

        /// <summary>
        /// Returns a <see cref="RegionSearchResult">RegionSearchResult</see> containing an array of
        /// <see cref="Zennetia.SyraLor.RegionData">RegionData</see> objects found when searching for the
        /// given level and string.
        /// </summary>
        /// <param name="level">The level of the region that will be returned in the results array.</param>
        /// <param name="searchTerm">The search string. It is momentarily assumed
        /// that this is a region name at the given level.</param>
        /// <param name="maxResults">The maximum amount of results to return.</param>
        /// <returns>A <see cref="RegionSearchResult">RegionSearchResult</see> containing an array of matching regions
        /// (or Subregions if Level is greater than zero)</returns>
        public RegionSearchResult GetRegions(int level, string searchTerm, int maxResults)
        {
            // An empty term means "list this level", so it uses Level3 rather than the Level1 used
            // for name matching.
            return InternalGetRegions(level, searchTerm, (uint)maxResults, string.IsNullOrEmpty(searchTerm) ? DetailLevel.Level3 : DetailLevel.Level1);
        }

        /// <summary>
        /// Returns a list of the top level regions, up to a default maximum of results.
        /// </summary>
        public RegionSearchResult GetRegions()
        {
            return GetRegions(0);
        }

        /// <summary>
        /// Returns a list of the regions on a certain level.
        /// </summary>
        /// <param name="level">The region level to list regions for.</param>
        /// <returns>RegionSearchResult containing an array of
        /// regions (or Subregions if Level is greater than zero). Up to a default maximum of results.</returns>
        public RegionSearchResult GetRegions(int level)
        {
            return GetRegions(level, DefaultMaxResults);
        }

        /// <summary>
        /// Returns a list of the regions on a certain level.
        /// </summary>
        /// <param name="level">The region level to list regions for.</param>
        /// <param name="maxResults">The maximum amount of results to return.</param>
        /// <returns>RegionSearchResult containing an array of
        /// regions (or Subregions if Level is greater than zero). Up to a range of maximum results.</returns>
        public RegionSearchResult GetRegions(int level, int maxResults)
        {
            return InternalGetRegions(level, String.Empty, (uint)maxResults, DetailLevel.Level3);
        }

        private RegionSearchResult InternalGetRegions(int level, String searchTerm, UInt32 maxResults, DetailLevel searchMode)
        {
            // The token comes from the region worker's shared state. A new BeginGetRegions or
            // AbortGetRegions therefore also cancels a blocking GetRegions that is running on
            // another thread.
            GeocodingCancellation.CancelToken token = getRegionsLimiter.searchState.GetToken();

            string searchstringToSet = searchTerm;
            // Null and empty terms skip normalising and are passed on unchanged. Other terms are
            // normalised, trimmed and upper-cased before matching.
            if (!String.IsNullOrEmpty(searchTerm))
            {
                StringUtil.NormalizeInPlace(ref searchstringToSet);
                searchstringToSet = searchstringToSet.Trim();
                searchstringToSet = searchstringToSet.ToUpper();
            }
            List<RegionData> results = new List<RegionData>();
            RegionSearchResult result = new RegionSearchResult();
            SearchResult searchResult = SearchResult.SearchCompleted;
            int dataSetSearchLevel = GetDataSetLevel(level);
            // There are three cases. With no global region and a level below the country, every
            // dataset is searched with no parent. At level 0, the country names themselves are
            // matched. Otherwise, only under each record of the global region in each dataset.
            if (globalRegion == null && level != 0)
            {
                foreach (CountryData t in Countries)
                {
                    results.AddRange(t.GetRegions(dataSetSearchLevel, null, searchstringToSet, searchMode, maxResults, MixSuburbsAndCities, SearchNeighbouringRegionsFunction, out searchResult, token));
                }
            }
            else if (level == 0)
            {
                foreach (CountryData t in Countries)
                {
                    results.AddRange(t.GetRegionDataForPossibleCountries(searchstringToSet, maxResults, searchMode, token));
                }
            }
            else
            {
                foreach (var datasetPair in globalRegion.RecordsByKey)
                {
                    foreach (var region in datasetPair.Value)
                    {
                        results.AddRange(datasetPair.Key.GetRegions(dataSetSearchLevel, region, searchstringToSet, searchMode, maxResults, MixSuburbsAndCities, SearchNeighbouringRegionsFunction, out searchResult, token));
                    }
                }
            }
            // Results are sorted by ordinal name before MergeRegions runs, so that regions with
            // the same name across datasets end up next to each other.
            results.Sort((c, d) => string.CompareOrdinal(c.Name, d.Name));
            result.Results = results.ToArray();

            result.Results = RegionData.MergeRegions(result.Results, SearchNeighbouringRegionsFunction);

            // Cancellation takes priority over any status from the datasets. Without cancellation,
            // searchResult holds the status from the last GetRegions call, since each call
            // overwrites it.
            result.Status = token.IsCancelled ? SearchResult.SearchCancelled : searchResult;

            // The cap is applied only after sorting and merging, so the kept results are the first
            // maxResults by name, not the first ones found. With maxResults 100 and 130 merged
            // regions, the first 100 are kept and the status becomes TooManyResults. A maxResults
            // of 0 applies no cap. UnlimitedResults cast to uint is 2147483647, so in practice it
            // never truncates.
            if (maxResults > 0 && result.Results.Length > maxResults)
            {
                result.Status = SearchResult.TooManyResults;
                RegionData[] maxResultsArray = new RegionData[maxResults];
                Array.Copy(result.Results, maxResultsArray, maxResults);
                result.Results = maxResultsArray;
            }
            return result;
        }

        /// <summary>
        /// Begins a search for regions.
        /// </summary>
        /// <param name="searchstring">The asynchronous results are the equivalent of GetRegions(), all the parameters mirror
        /// those of GetRegions() with the addition of the AsyncCallback, and the AsyncState.</param>
        public IAsyncResult BeginGetRegions(int level, String searchstring, AsyncCallback asyncCallback, Object asyncstate)
        {
            // Any running region search is cancelled before waiting for idle. Without this, the
            // wait could last for the whole previous search.
            getRegionsLimiter.searchState.Cancel();

            if (getRegionsLimiter.currentSearch != getRegionsLimiter.idleSearch)
            {
                // Yields the thread once so the worker can notice the cancellation before this
                // thread blocks on idleEvent.
                Thread.Sleep(0);
            }
            getRegionsLimiter.idleEvent.WaitOne();
            // The search, string and level are swapped under syncLock so that the worker never
            // sees a new search paired with an old string or level.
            lock (getRegionsLimiter.syncLock)
            {
                getRegionsLimiter.currentSearch = new AsyncSearch<RegionData>
                {
                    AsyncCallback = asyncCallback,
                    AsyncState = asyncstate,
                };
                getRegionsLimiter.currentSearchString = searchstring;
                getRegionsLimiter.Level = level;
            }
            // The worker is signalled only after the new search is fully stored and the lock is
            // released.
            getRegionsLimiter.workAvailableEvent.Set();


            return getRegionsLimiter.currentSearch;
        }

        /// <summary>
        /// Ends a search for regions.
        /// </summary>
        public RegionSearchResult EndGetRegions(IAsyncResult result)
        {
            lock (getRegionsLimiter.syncLock)
            {
                // If a search has not completed and has been replaced or aborted, an empty
                // cancelled result is returned at once instead of waiting on a handle that may
                // never be set.
                if (
                    !result.IsCompleted 
                    && 
                    (
                    getRegionsLimiter.currentSearch == getRegionsLimiter.idleSearch || result != getRegionsLimiter.currentSearch)
                   )
                {
                    return new RegionSearchResult { Results = new RegionData[0], Status = SearchResult.SearchCancelled };
                }
                // This blocks while holding syncLock, so a Begin or Abort call for regions from
                // another thread waits until this returns.
                result.AsyncWaitHandle.WaitOne();
                return new RegionSearchResult { Results = (result as AsyncSearch<RegionData>).ResultsFound.ToArray(), Status = (result as AsyncSearch<RegionData>).Result };
            }
        }

        public bool AbortGetRegions(IAsyncResult asyncresult)
        {
            getRegionsLimiter.searchState.Cancel();
            if (getRegionsLimiter.currentSearch != getRegionsLimiter.spareSearch && !getRegionsLimiter.currentSearch.IsCompleted)
            {
                if (getRegionsLimiter.currentSearch == getRegionsLimiter.spareSearch)
                {
                    return false;
                }
                ((ManualResetEvent) getRegionsLimiter.currentSearch.AsyncWaitHandle).Set();

                lock (getRegionsLimiter.syncLock)
                {
                    getRegionsLimiter.currentSearch = getRegionsLimiter.spareSearch;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts an asynchronous (non-blocking) search for streets matching searchstring.
        /// </summary>
        /// <param name="searchstring">The street name to search for.</param>
        public IAsyncResult BeginGetStreets(String searchstring, AsyncCallback asyncCallback, Object asyncstate)
        {
            // Cancels any running street search before waiting for idle, as BeginGetRegions does.
            getStreetsLimiter.searchState.Cancel();

            if (getStreetsLimiter.currentSearch != getStreetsLimiter.idleSearch)
            {
                Thread.Sleep(0);
            }
            getStreetsLimiter.idleEvent.WaitOne();
            // Search and string are replaced together under syncLock so that the worker reads a
            // consistent pair.
            lock (getStreetsLimiter.syncLock)
            {
                getStreetsLimiter.currentSearch = new AsyncSearch<StreetSegment>
                {
                    AsyncCallback = asyncCallback,
                    AsyncState = asyncstate,
                };
                getStreetsLimiter.currentSearchString = searchstring;
            }
            getStreetsLimiter.workAvailableEvent.Set();


            return getStreetsLimiter.currentSearch;
        }

        /// <summary>
        /// Ends the existing async search for street segments, and returns the results via an array. This blocks the owner thread if there is an existing search in progress.
        /// </summary>
        /// <returns>Array of StreetData objects that were found in the async search</returns>
        public StreetSearchResult EndGetStreets(IAsyncResult result)
        {
            lock (getStreetsLimiter.syncLock)
            {
                // A superseded or aborted street search that has not completed returns an empty
                // cancelled result instead of blocking.
                if (!result.IsCompleted && (getStreetsLimiter.currentSearch == getStreetsLimiter.idleSearch || result != getStreetsLimiter.currentSearch))
                {
                    return new StreetSearchResult { Results = new StreetData[0], Status = SearchResult.SearchCancelled };
                }

                result.AsyncWaitHandle.WaitOne();

                return new StreetSearchResult
                {
                    Results = (result as AsyncSearch<StreetSegment>).ResultsFound.ToArray(), 
                    Status = (result as AsyncSearch<StreetSegment>).Result
                };
            }
        }

        /// <summary>
        /// Aborts the current asynchronous search for streets.
        /// </summary>
        /// <returns>True if a running search was aborted.</returns>
        public bool AbortGetStreets(IAsyncResult asyncresult)
        {
            // Cancelling first makes the worker stop. The handle is then set so that EndGetStreets
            // callers waiting on it are released.
            getStreetsLimiter.searchState.Cancel();
            if (getStreetsLimiter.currentSearch != getStreetsLimiter.idleSearch && !getStreetsLimiter.currentSearch.IsCompleted)
            {
                getStreetsLimiter.MarkCompleted();
                if (getStreetsLimiter.currentSearch == getStreetsLimiter.idleSearch)
                {
                    return false;
                }
                ((ManualResetEvent) getStreetsLimiter.currentSearch.AsyncWaitHandle).Set();

                // Returning the worker to idleSearch makes later End calls on the aborted result
                // take the cancelled path.
                lock (getStreetsLimiter.syncLock)
                {
                    getStreetsLimiter.currentSearch = getStreetsLimiter.idleSearch;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches for regions at the given level and adds them to the results.
        /// </summary>
        private SearchResult InternalGetRegions(string searchstring, List<RegionData> results, int level)
        {
            RegionSearchResult srch;
            srch = GetRegions(level, searchstring);
            results.AddRange(srch.Results);
            return srch.Status;
        }

        private SearchResult InternalGetStreets(string searchstring, List<StreetSegment> results)
        {
            // A set postcode takes precedence over the global region. The global region is then
            // used only to fill in the address names.
            if (postcode != null)
            {
                var result = postCodeDataSet.SearchForStreets(searchstring, results, getStreetsLimiter.searchState.GetToken(), postcode);
                UpdatePostCodeSearchResults(results, searchstring, postCodeDataSet);
                return result;

            }

            if (globalRegion != null)
            {
                // Region street searches are limited to StreetResultLimit (220) results.
                return globalRegion.SearchRegions(searchstring, StreetResultLimit, getStreetsLimiter.searchState.GetToken(), results);
            }

            // Returned when neither a postcode nor a global region has been set, matching
            // CanGetStreet returning false.
            return SearchResult.NothingToSearchFor;
        }

        private void UpdatePostCodeSearchResults(List<StreetSegment> results, string street, CountryData postCodeSubSet)
        {
            var countryRegionNames = new List<string>();

            // Names come from the global region's first record in the postcode's dataset. If there
            // is no such record, every name field stays empty.
            if (globalRegion != null &&
                globalRegion.RecordsByKey.TryGetValue(postCodeSubSet, out var regions) && regions.Count > 0)
            {
                countryRegionNames = globalRegion.RecordsByKey[postCodeSubSet][0].GetReversedNames();
            }
            
            // The reversed list puts the largest region last. With 5 names, state is [4], county
            // [3] and city [2], and [0] and [1] become Subregions. With 2 names, city is empty.
            var state = countryRegionNames.Count > 0 ? countryRegionNames[countryRegionNames.Count - 1] : string.Empty;
            var county = countryRegionNames.Count > 1 ? countryRegionNames[countryRegionNames.Count - 2] : string.Empty;
            var city = countryRegionNames.Count > 2 ? countryRegionNames[countryRegionNames.Count - 3] : string.Empty;
            string[] remainingRegions = new string[0];
            if (countryRegionNames.Count > 3)
            {
                countryRegionNames.RemoveRange(countryRegionNames.Count - 3, 3);
                remainingRegions = countryRegionNames.ToArray();
            }

            foreach (var result in results)
            {
                // Every segment in the list gets a new RawAddress. Its StreetNames holds the
                // search string as typed, not the matched name.
                result.RawAddress = new StructuredAddressData
                    {
                        StreetNames = new[] { street },  
                        County = county,
                        State = state,
                        PostCode = postcode,
                        City = city,
                        Subregions = remainingRegions,
                        Country = this.Country
                    };
            }
        }

        /// <summary>
        /// Does an entire search within a country for streets matching the given street name.
        /// This is a blocking call.
        /// </summary>
        /// <param name="streetName">Name of street to match</param>
        /// <returns>Array of matching StreetData objects</returns>
        public StreetSearchResult GetStreets(String streetName)
        {
            return GetStreets(streetName, -1);
        }

        /// <summary>
        /// Does an entire search within a country for streets matching the given street name.
        /// If the timeout is reached before the search ends, the search is canceled.
        /// </summary>
        /// <param name="streetName">Name of street to match</param>
        /// <param name="timeOut">Timeout in milliseconds, or -1 for none.</param>
        public StreetSearchResult GetStreets(String streetName, int timeOut)
        {

            // A timeOut of -1 gives an infinite due time, so the timer never fires. The period of
            // -1 means it fires at most once. When it fires, it cancels the street worker's shared
            // state, which also stops a background street search.
            Timer t = new Timer(StopStreetsSearch, null, TimeSpan.FromMilliseconds(timeOut), TimeSpan.FromMilliseconds(-1));

            var results = new List<StreetSegment>();
            var searchResult = InternalGetStreets(streetName, results);
            // The timer is disarmed before returning, so a late callback cannot cancel a later
            // street search.
            t.Change(Timeout.Infinite, Timeout.Infinite);
            
            return new StreetSearchResult { Results = results.ToArray(), Status = searchResult };
        }

        private void StopStreetsSearch(object state)
        {
            getStreetsLimiter.searchState.Cancel();
        }
        /// <summary>
        /// Determines whether the given regional level has already been set
        /// </summary>
        /// <param name="level">Index of the region level to check wether it had
        /// yet been set, region level 0 being the global level.</param>
        public Boolean IsSet(int level)
        {
            if (globalRegion == null) return false;

            // A level counts as set when the global region's Kind is at or below that level.
            if (globalRegion.Kind <= level)
                return true;
            return false;
        }

        public bool MixSuburbsAndCities { get; set; } = true;

        /// <summary>
        /// Returns a list of the hierarchy selected for the global region.
        /// </summary>
        public RegionData[] ListSetRegions()
        {
            RegionData[] result = new RegionData[0];
            if (globalRegion != null)
            {
                // The array has Level + 1 slots, and the ancestor chain is copied into its start.
                result = new RegionData[globalRegion.Level + 1];
                RegionData[] searched = globalRegion.GetAncestorChain();
                Array.Copy(searched, result, searched.Length);
            }

            return result;
        }

        /// <summary>
        /// Resets the global region data
        /// </summary>
        public void Reset()
        {
            globalRegion = null;
            // The flags are rebuilt with the same size as in the constructor.
            levelSet = new bool[NumRegionLevels + ExtraLevels];
        }

        /// <summary>
        /// Sets the global region to the given region. This will be used by default (unless no region is found matching the given search results)
        /// for searching for ResolvedAddresses.
        /// </summary>
        /// <param name="rd">The region to search in.</param>
        public void SetRegion(RegionData rd)
        {
            if (rd == null)
            {
                throw new NullRegionException();
            }

            globalRegion = rd;
            // The flag is indexed by dataset level, not by public level.
            levelSet[GetDataSetLevel(rd.Kind)] = true;
        }

        /// <summary>
        /// Resets the global region data at the given level, setting all lower levels to
        /// 'not set'.
        /// Level must be less than or equal to NumRegionLevels-1.
        /// </summary>
        /// <param name="level">The region level to reset from.</param>
        public void Reset(int level)
        {
            // Valid levels run from 0 to NumRegionLevels + ExtraLevels - 1. Anything outside that
            // range throws even when no region is set.
            if (level < 0 || level > NumRegionLevels + ExtraLevels - 1) throw new InvalidLevelNumberException();
            if (globalRegion == null) return;
            // A global region above the level has nothing set there and is left unchanged.
            if (globalRegion.Level < level) return;
            // The level and every deeper level become unset.
            Array.Clear(levelSet, level, levelSet.Length - level);
            // Falls back to the nearest lower level that is still set and makes its ancestor the
            // global region. If none is set, everything is reset.
            for (int i = level - 1; i >= 0; i--)
            {
                if (levelSet[i])
                {
                    RegionData[] regions = globalRegion.GetAncestorChain();
                    globalRegion = regions[i];
                    return;
                }
            }
            Reset();
        }

        /// <summary>
        /// Sets the current postcode. If the dataset of the
        /// postcode is in the current country, postcode results will be returned when
        /// searching for ResolvedAddresses.
        /// </summary>
        /// <param name="postcode">The postcode to search in.</param>
        public void SetPostcode(String postcode)
        {
            // The old postcode is cleared first, so a blank or unmatched postcode leaves no
            // postcode set.
            postCodeDataSet = null;
            this.postcode = null;
            if (postcode == null || postcode.Trim().Length == 0) return;
            foreach (var data in Countries)
            {
                // The first dataset that holds the postcode wins, and later datasets are not
                // checked.
                if (data.HasPostcode(postcode))
                {
                    postCodeDataSet = data;
                    this.postcode = postcode;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the current postcode, or returns null if there is none.
        /// </summary>
        public String GetCurrentPostcode()
        {
            return postcode;
        }

        /// <summary>
        /// Returns the lat/lon of the current postcode that is set, or returns empty LatLon
        /// if no postcode is set.
        /// </summary>
        public LatLon GetPostCodeLocation()
        {
            if (postcode == null)
            {
                return LatLon.Empty;
            }
            return postCodeDataSet.GetLatLonForPostcode(postcode);
        }

        internal RegionData[] FindRegionsAcrossCountries(String searchstring, uint candidateSplitBounds, int maxResults)
        {
            List<RegionData> candidateRegions = new List<RegionData>();
            foreach (CountryData subset in Countries)
            {
                SearchResult unused;
                // The status from each dataset is discarded, and there is no cancellation token.
                candidateRegions.AddRange(subset.GetRegions(maxResults, null, searchstring, DetailLevel.Level1, candidateSplitBounds, MixSuburbsAndCities, SearchNeighbouringRegionsFunction, out unused));
            }
            return candidateRegions.ToArray();
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Setting Disposing and signalling both workers lets them wake and see that they
                // should exit.
                disposed = false;
                Disposing = true;
                getStreetsLimiter.workAvailableEvent.Set();
                getRegionsLimiter.workAvailableEvent.Set();
                // Each worker gets up to 10 seconds, so Dispose can block for up to about 20
                // seconds.
                getStreetsLimiter.WaitForCompletion(TimeSpan.FromSeconds(10));
                getRegionsLimiter.WaitForCompletion(TimeSpan.FromSeconds(10));
            }
        }

        ~DrillDownGeoCoder()
        {
            // The finalizer does no work because the workers are only stopped on the disposing
            // path.
            Dispose(false);
        }

        /// <summary>
        /// Stops the background search workers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
