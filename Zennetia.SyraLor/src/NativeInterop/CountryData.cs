namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor;

    /// <summary>
    /// The drill-down geocoding data of one country in one data file: its regions (by level) and
    /// the streets in them. Subclasses read a particular index format; the searches of this class
    /// are built on theirs.
    /// </summary>
    internal abstract class CountryData : IDisposable
    {
        private bool disposed;

        protected CountryData(uint fileNo, Country country)
        {
            FileNo = fileNo;
            Country = country;
        }

        /// <summary>
        /// The id of the data file (repository) the data comes from.
        /// </summary>
        internal uint FileNo { get; private set; }

        internal Country Country { get; private set; }

        internal Country RoadMapCountry
        {
            get { return Country; }
        }

        /// <summary>
        /// The number of region levels below the country.
        /// </summary>
        internal int MaxDepth { get; set; }

        /// <summary>
        /// The number of levels above the first region level (the country levels).
        /// </summary>
        internal int DepthOffset { get; set; }

        internal int NumLevels
        {
            get { return MaxDepth; }
        }

        /// <summary>
        /// The number of levels the data holds beside the region levels: the levels stored above
        /// level 0 (searched as levels -1 … -ExtraLevels).
        /// </summary>
        internal int ExtraLevels
        {
            get { return DepthOffset; }
        }

        /// <summary>
        /// How far below level 0 the region levels go: suburbs are kept as the levels
        /// -1 … -SuburbLevel, so a search over all kinds runs down to -SuburbLevel.
        /// </summary>
        internal int SuburbLevel
        {
            get { return DepthOffset; }
        }

        internal abstract RegionData[] FindRegions(int level, RegionBucket region, string name, DetailLevel detail, uint maxResults,
            bool includeAbove, Func<bool> cancelCheck, out SearchResult result, GeocodingCancellation.CancelToken cancellation);

        internal abstract RegionBucket GetRegionByOffset(RegionBucket region);

        internal abstract BoundingBox[] GetBoundingBoxes(RegionBucket region);

        internal abstract List<string> ListEntryNames();

        internal abstract uint[] GetFakeZipOffsets(RegionBucket region);

        internal abstract uint[] GetFakeZipOffsetsByRegion(RegionBucket region);

        internal abstract SearchResult SearchByName(string query, int limit, GeocodingCancellation.CancelToken cancellation,
            List<StreetSegment> localities, List<RegionBucket> regions, string label, bool includeAll, string zip, bool includeNeighbours);

        internal abstract SearchResult SearchAndCollect(string query, List<StreetSegment> results, GeocodingCancellation.CancelToken cancellation, string postcode);

        /// <summary>
        /// The regions at <paramref name="level"/> (and, with <paramref name="includeAbove"/> at
        /// level 0, the levels above) whose names match, under <paramref name="region"/> when one
        /// is given.
        /// </summary>
        internal RegionData[] GetRegions(int level, RegionBucket region, string name, DetailLevel detail, uint maxResults,
            bool includeAbove, Func<bool> cancelCheck, out SearchResult result, GeocodingCancellation.CancelToken cancellation = null)
        {
            return FindRegions(level, region, name, detail, maxResults, includeAbove, cancelCheck, out result,
                cancellation ?? new GeocodingCancellation().CreateToken());
        }

        /// <summary>
        /// <see cref="GetRegions"/> with an int limit (a negative limit finds nothing) and no
        /// cancellation token.
        /// </summary>
        internal RegionData[] SearchForRegion(int level, RegionBucket region, string name, DetailLevel detail, int maxResults,
            bool includeAbove, Func<bool> cancelCheck, out SearchResult result)
        {
            return GetRegions(level, region, name, detail, maxResults < 0 ? 0u : (uint)maxResults, includeAbove, cancelCheck, out result);
        }

        /// <summary>
        /// The country-level entries whose names match.
        /// </summary>
        internal RegionData[] GetRegionDataForPossibleCountries(string name, uint maxResults, DetailLevel detail, GeocodingCancellation.CancelToken cancellation)
        {
            SearchResult unused;
            return FindRegions(0, null, name, detail, maxResults, true, () => false, out unused,
                cancellation ?? new GeocodingCancellation().CreateToken());
        }

        /// <summary>
        /// The streets named <paramref name="query"/> in postcode <paramref name="postcode"/>.
        /// </summary>
        internal SearchResult SearchForStreets(string query, List<StreetSegment> results, GeocodingCancellation.CancelToken cancellation, string postcode)
        {
            return SearchAndCollect(query, results, cancellation, postcode);
        }

        /// <summary>
        /// The streets named <paramref name="query"/> in the given regions.
        /// </summary>
        internal SearchResult SearchForStreet(string query, int limit, GeocodingCancellation.CancelToken cancellation, List<StreetSegment> localities,
            List<RegionBucket> regions, string label, bool includeAll, string zip, bool includeNeighbours)
        {
            return SearchByName(query, limit, cancellation, localities, regions, label, includeAll, zip, includeNeighbours);
        }

        /// <summary>
        /// The offsets of the postcodes ("fake zips") that <paramref name="postcode"/> names;
        /// <paramref name="exact"/> tells whether it is a whole postcode rather than a prefix.
        /// </summary>
        internal int[] GetZipOffsets(string postcode, out bool exact)
        {
            using (var lookup = new PostcodeLookup((int)FileNo, Country))
            {
                exact = lookup.IsValidPostcode(postcode);
                return lookup.GetFakeZipOffsets(postcode);
            }
        }

        /// <summary>
        /// Whether this data holds <paramref name="postcode"/>: the postcode lookup of the data
        /// file finds at least one postcode area for it.
        /// </summary>
        internal bool HasPostcode(string postcode)
        {
            if (string.IsNullOrEmpty(postcode))
                return false;
            using (var lookup = new PostcodeLookup((int)FileNo, Country))
            {
                return lookup.GetFakeZipOffsets(postcode).Length > 0;
            }
        }

        internal LatLon GetLatLonForPostcode(string postcode)
        {
            using (var lookup = new PostcodeLookup((int)FileNo, Country))
            {
                return lookup.GetLatLon(postcode);
            }
        }

        /// <summary>
        /// Adds a street found in a locality search. Unless <paramref name="includeAll"/>, one
        /// street of each name is kept (a street with mile markers replaces one without), and a
        /// <paramref name="zipFilter"/> keeps only streets in a postcode starting with it.
        /// </summary>
        internal static void AddLocality(bool includeAll, List<StreetSegment> localities, bool hasMileMarker,
            Dictionary<string, StreetSegment> localitiesByName, ref int count, string zipFilter, uint offset, uint[] zips, StreetSegment segment)
        {
            if (!string.IsNullOrEmpty(zipFilter))
            {
                bool inZip = false;
                foreach (var postcode in segment.Postcodes)
                {
                    if (postcode != null && postcode.Replace(" ", string.Empty).ToLower().StartsWith(zipFilter, StringComparison.Ordinal))
                    {
                        inZip = true;
                        break;
                    }
                }
                if (!inZip)
                    return;
            }

            if (!includeAll)
            {
                var key = segment.CollatedName ?? string.Empty;
                StreetSegment existing;
                if (localitiesByName.TryGetValue(key, out existing))
                {
                    if (hasMileMarker && !existing.HasMileMarker)
                    {
                        localities[localities.IndexOf(existing)] = segment;
                        localitiesByName[key] = segment;
                    }
                    return;
                }
                localitiesByName[key] = segment;
            }

            localities.Add(segment);
            count++;
        }

        protected void CheckNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }
}
