using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Used to perform ordered street searches. Please use DrillDownGeoCoder.GetStreetsAsync
    /// </summary>
    public class DDGCStreetSearcher : AsyncSearcher<StreetData, StreetSearchResult>
    {
        internal DDGCStreetSearcher(IAsyncSearchable<StreetData> searchable) : base(searchable) { }
    }

    /// <summary>
    /// Used to perform ordered region (e.g. localities, states, postcodes) searches.
    /// Please use DrillDownGeoCoder.GetRegionsAsync
    /// </summary>
    public class DDGCRegionSearcher : AsyncSearcher<RegionData, RegionSearchResult>
    {
        /// <summary>
        /// This property determines the type of region to be searched for.
        /// </summary>
        public int Level
        {
            // This assumes the searchable is a RegionSearchable, which the constructor below
            // guarantees.
            get { return (Searchable as RegionSearchable).Level; }
            set { (Searchable as RegionSearchable).Level = value; }
        }

        /// <summary>
        /// Region searchers always wrap a new RegionSearchable, which also turns on the cache-only
        /// refinement in the base class.
        /// </summary>
        internal DDGCRegionSearcher(DrillDownGeoCoder drillDownGeoCoder) : base(new RegionSearchable(drillDownGeoCoder)) { }
    }
}
