/*
 * Represents one named region (city, suburb or other kind) built from one or more RegionBucket
 * records, grouped by the CountryData they came from. Searches create RegionData objects per
 * bucket, and MergeRegions then folds them into one object per name, kind and overlapping area.
 * Subregion and street searches walk every bucket in RecordsByKey and call into each CountryData.
 * Location and bounding boxes are derived from the buckets and cached on first use, so buckets
 * must all be added before either is read.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Util;

namespace Zennetia.SyraLor
{
    public class RegionData : IRegionSearcher, ISearchResult, IComparable
    {
        /// <summary>
        /// Cap on the combined street result count; once the caller's list plus the pending results
        /// exceed it, SearchRegions stops and reports TooManyResults.
        /// </summary>
        private const int MaxResultsPerSearch = 220;

        /// <summary>
        /// Region kind from the first bucket: 0 marks a city and negative values mark suburbs, so a
        /// city with Kind 0 searches kinds -1, -2 and so on for its subregions.
        /// </summary>
        internal readonly int Kind;
        public readonly bool IsCity;
        public readonly bool IsSuburb;

        /// <summary>
        /// Passed on to every RegionData and country search created from this one.
        /// </summary>
        private Func<bool> _dataOutOfDateCheck;

        private string _name;

        /// <summary>
        /// Country data mapped to the buckets it holds for this region; the constructor adds one
        /// bucket, so the map is never empty after construction.
        /// </summary>
        internal readonly Dictionary<CountryData, List<RegionBucket>> RecordsByKey = new Dictionary<CountryData, List<RegionBucket>>();

        private readonly GeocodingCancellation _cancellation = new GeocodingCancellation();

        /// <summary>
        /// Built from RecordsByKey on first access; buckets added after that are not reflected.
        /// </summary>
        private readonly LazyValue<List<BoundingBox>> _boundingBoxes;

        /// <summary>
        /// Cached location; LatLon.Empty means it has not been resolved yet.
        /// </summary>
        private LatLon _Location = LatLon.Empty;
        private int _level;


        internal RegionData(RegionBucket structure, Func<bool> dataOutOfDateCheck)
        {
            // Adding the bucket first guarantees that GetFirstRoadMapHandle, and so CountryId and
            // Country, find an entry.
            AddRegionData(structure);
            Level = structure.Level;
            Kind = structure.Kind;
            _name = structure.Name;
            IsCity = structure.Kind == 0;
            IsSuburb = structure.Kind < 0;

            _dataOutOfDateCheck = dataOutOfDateCheck;
            _boundingBoxes = new LazyValue<List<BoundingBox>>(CalculateBoundingBoxes);
        }

        private void AddRegionData(RegionBucket data)
        {
            if (!RecordsByKey.ContainsKey(data.CountryData))
            {
                RecordsByKey[data.CountryData] = new List<RegionBucket>();
            }
            RecordsByKey[data.CountryData].Add(data);
        }

        /// <summary>
        /// Returns the first key in dictionary enumeration order; it relies on RecordsByKey holding
        /// at least one key.
        /// </summary>
        private CountryData GetFirstRoadMapHandle()
        {
            var enumerator = RecordsByKey.Keys.GetEnumerator();
            enumerator.MoveNext();
            return enumerator.Current;
        }

        internal int CountryId => (int)GetFirstRoadMapHandle().FileNo;
        internal Country Country => GetFirstRoadMapHandle().RoadMapCountry;

        public int Level
        {
            get { return _level; }
            private set { _level = value; }
        }

        public string Name => _name;


        public override string ToString()
        {
            return Name;
        }

        public string HierarchyString
        {
            get
            {
                var suffix = IsCity ? " (city)" : (IsSuburb ? " (suburb)" : string.Empty);

                string text;
                var parentRegions = GetParentRegions();
                // A single parent gives "Name (city), Parent", while several give "Name (city), [A
                // / B]"; each parent's own HierarchyString recurses, so the text carries the full
                // chain.
                if (parentRegions.Length > 0)
                {
                    var parentRegionName = string.Join(" / ",
                        ArrayUtils.ConvertAll(parentRegions, d => d.HierarchyString));
                    if (parentRegions.Length > 1)
                        text = string.Format("{0}{1}, [{2}]", Name, suffix, parentRegionName);
                    else
                    {
                        text = string.Format("{0}{1}, {2}", Name, suffix, parentRegionName);
                    }
                }
                else
                {
                    text = string.Format("{0}{1}", Name, suffix);
                }

                return text;
            }
        }

        public BoundingBox[] GetBoundingBoxes()
        {
            // Returns a fresh array, so callers cannot change the cached list.
            return _boundingBoxes.Value.ToArray();
        }

        /// <summary>
        /// Merges in two phases: regions are first grouped by name plus kind, then each group's
        /// buckets are clustered by intersecting bounds, and each cluster becomes one output
        /// RegionData.
        /// </summary>
        internal static RegionData[] MergeRegions(RegionData[] results, Func<bool> dataOutOfDateCheck)
        {
            Dictionary<string, List<RegionBucket>> rawData = new Dictionary<string, List<RegionBucket>>();

            foreach (RegionData r in results)
            {
                // Concatenates the name with Kind, so "Springfield" with Kind 0 gives the key
                // "Springfield0".
                string regionName = GetUniqueRegionString(r);

                List<RegionBucket> l;
                if (!rawData.TryGetValue(regionName, out l))
                    rawData[regionName] = l = new List<RegionBucket>();


                foreach (List<RegionBucket> list in r.RecordsByKey.Values)
                    l.AddRange(list);
            }


            List<RegionData> output = new List<RegionData>(results.Length);


            List<List<RegionBucket>> mapLists = new List<List<RegionBucket>>();

            foreach (var l in rawData)
            {
                foreach (RegionBucket region in l.Value)
                {
                    // Finds every existing cluster with at least one bucket overlapping this
                    // bucket's bounds.
                    var regionList = mapLists.FindAll(regions => regions.Exists(r2 => r2.Bounds.Intersects(region.Bounds)));

                    if (regionList.Count == 0)
                        mapLists.Add(new List<RegionBucket>(new[] { region }));
                    else
                    {
                        // When a bucket overlaps several clusters, they are all merged into the
                        // first one; the emptied lists stay in mapLists and are skipped below.
                        var list = regionList[0];
                        for (int i = 1; i < regionList.Count; i++)
                        {
                            list.AddRange(regionList[i]);
                            regionList[i].Clear();
                        }
                        list.Add(region);
                    }
                }

                foreach (List<RegionBucket> list in mapLists)
                {
                    if (list.Count == 0)
                        continue;
                    // The first bucket in the cluster seeds the region, so its Name, Kind and
                    // Level define the merged result.
                    RegionData region = new RegionData(list[0], dataOutOfDateCheck);
                    foreach (var internalStructure in ArrayUtils.Skip(list, 1))
                    {
                        region.AddRegionData(internalStructure);
                    }

                    output.Add(region);
                    foreach (var datalist in region.RecordsByKey)
                    {
                        // Sorts each country's buckets by ascending area; the difference is
                        // truncated to int, so areas such as 0.3 and 0.9 compare as equal.
                        datalist.Value.Sort((a, b) => (int)(a.Bounds.Height * a.Bounds.Width - b.Bounds.Height * b.Bounds.Width));
                    }
                }
                // Clearing the clusters here keeps buckets from different names from ever being
                // merged.
                mapLists.Clear();
            }
            return output.ToArray();
        }

        private static string GetUniqueRegionString(RegionData region)
        {
            return region._name + region.Kind;
        }

        public RegionSearchResult GetSubregion(string searchString)
        {
            // Normalizes, upper-cases and trims the text before it reaches the country search.
            StringUtil.NormalizeInPlace(ref searchString);
            searchString = searchString.ToUpper().Trim();

            var resultStatus = SearchResult.SearchCompleted;
            var results = new List<RegionData>();

            foreach (var cleanedRegions in RecordsByKey)
            {
                // Each bucket is searched for every kind from Kind - 1 down to -SuburbLevel. For
                // example, Kind 0 with SuburbLevel 2 searches kinds -1 and -2. An empty string
                // adds LeaveCountryOpen, and resultStatus keeps only the status of the last call.
                foreach (RegionBucket region in cleanedRegions.Value)
                    for (var regionType = Kind - 1; regionType >= -cleanedRegions.Key.SuburbLevel; regionType--)
                        results.AddRange(cleanedRegions.Key.SearchForRegion(regionType, region, searchString,
                                                DetailLevel.PartialMatch | (string.IsNullOrEmpty(searchString) ? DetailLevel.LeaveCountryOpen : 0),
                                                int.MaxValue, false, _dataOutOfDateCheck,
                                                out resultStatus));
            }


            // Merging turns the many per-bucket hits into one region per name, kind and
            // overlapping area.
            return new RegionSearchResult
            {
                Results = MergeRegions(results.ToArray(), _dataOutOfDateCheck),
                Status = resultStatus
            };
        }

        public RegionSearchResult GetRegions(int level, string searchstring)
        {
            RegionSearchResult regions = GetSubregion(searchstring);
            // Keeps only the merged subregions whose Level equals the requested level.
            regions.Results = ArrayUtils.FindAll(regions.Results, d => d.Level == level);

            return regions;
        }

        public RegionSearchResult GetRegions(int level)
        {
            return GetRegions(level, string.Empty);
        }

        internal SearchResult SearchRegions(string searchString, int searchType, GeocodingCancellation.CancelToken cancelToken,
                                           List<StreetSegment> resultDataList)
        {
            // Returned unchanged only when RecordsByKey is empty.
            var flags = SearchResult.NothingToSearchFor;

            var subResults = new List<StreetSegment>();

            foreach (var data in RecordsByKey)
            {
                CountryData map = data.Key;


                // Each country's search appends its hits into the shared subResults list.
                flags = map.SearchForStreet(searchString, searchType, cancelToken, subResults, data.Value,
                                            string.Empty, false, string.Empty, _dataOutOfDateCheck());

                // After a timeout or cancellation, the loop exits and the partial results are
                // still added below.
                if (flags == SearchResult.Timeout || flags == SearchResult.SearchCancelled)
                    break;
                if (resultDataList.Count + subResults.Count > MaxResultsPerSearch)
                {
                    flags = SearchResult.TooManyResults;
                    break; // can stop searching now - it's impossible to return complete results for this search
                }
                // If a country search itself reported TooManyResults, its results are added and
                // the search returns at once.
                if (flags != SearchResult.TooManyResults)
                    continue;
                AddResults(resultDataList, subResults);
                return flags;
            }
            AddResults(resultDataList, subResults);

            return flags;
        }

        private void AddResults(List<StreetSegment> resultDataList, List<StreetSegment> subResults)
        {
            // Each segment is split by zip code before it is added, and the whole list is sorted
            // afterwards.
            foreach (var subresult in subResults)
            {
                resultDataList.AddRange(subresult.SplitByZip());
            }
            resultDataList.Sort();
        }

        /// <summary>
        /// Gets a list of streets from the current regions.
        /// </summary>
        /// <param name="search">Search string.</param>
        /// <returns>
        /// A StreetSearchResult object containing a list of streets and the search status.
        /// </returns>
        public StreetSearchResult GetStreets(string search)
        {
            // A null or empty search returns no streets with NothingToSearchFor instead of
            // searching.
            if (string.IsNullOrEmpty(search))
            {
                return new StreetSearchResult { Results = new StreetData[0], Status = SearchResult.NothingToSearchFor };
            }

            // Allocates and zeroes a 4-byte native integer for the search call and frees it as
            // soon as the call returns.
            var searchTime = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
            System.Runtime.InteropServices.Marshal.WriteInt32(searchTime, 0);
            var results = SearchStreets(search, -1, searchTime, 0);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(searchTime);
            return results;
        }

        internal StreetSearchResult SearchStreets(string search, int searchType, IntPtr searchTime, int resultType)
        {
            var results = new List<StreetSegment>();
            // Object initializer assignments run in order, so Status fills the list before Results
            // copies it.
            StreetSearchResult searchResults = new StreetSearchResult
            {
                Status = SearchRegions(search, MaxResultsPerSearch, _cancellation.GetToken(), results),
                Results = results.ToArray()
            };
            return searchResults;
        }

        /// <summary>
        /// Creates one new RegionData per bucket that has a parent; these are not merged, so one
        /// parent can appear several times.
        /// </summary>
        public RegionData[] GetParentRegions()
        {
            var parents = new List<RegionData>();
            foreach (var cleanedRegions in RecordsByKey)
            {
                foreach (var region in cleanedRegions.Value)
                    if (region.Parent != null)
                        parents.Add(new RegionData(region.Parent, _dataOutOfDateCheck));
            }
            return parents.ToArray();
        }

        /// <summary>
        /// Follows the first parent at each step and then reverses the list, so a suburb in a city
        /// in a state yields [state, city, suburb].
        /// </summary>
        internal RegionData[] GetAncestorChain()
        {
            var hierarchy = new List<RegionData>();

            for (var region = this;
                 region != null;
                 region = region.GetParentRegions()[0])
            {
                hierarchy.Add(region);
                if (region.GetParentRegions().Length == 0)
                    break;
            }

            hierarchy.Reverse();

            return hierarchy.ToArray();
        }

        /// <summary>
        /// Filters the chain by Kind, not by Level.
        /// </summary>
        internal RegionData[] GetAncestorsAtDepth(int toLevel)
        {
            var regionsHierarchy = GetAncestorChain();
            // keep only the regions of the target depth
            return ArrayUtils.FindAll(regionsHierarchy, region => region.Kind == toLevel);
        }

        /// <summary>
        /// Climbs through the first parent at each step until it reaches a region with none.
        /// </summary>
        private RegionData GetTopmostRegion()
        {
            RegionData region = this;

            while (region.GetParentRegions().Length > 0)
            {
                region = region.GetParentRegions()[0];
            }

            return region;
        }
        /// <summary>
        /// Treats the topmost ancestor's name as the country and queries each bucket's bounds in
        /// turn. The first result inside its box is cached and returned. When every box misses and
        /// the last result is invalid, it returns the first bucket's centre without caching it.
        /// </summary>
        private LatLon DoGetCityLocation()
        {
            var country = GetTopmostRegion().Name;
            var name = Name;
            StringUtil.NormalizeInPlace(ref country);
            StringUtil.NormalizeInPlace(ref name);

            foreach (var kvp in RecordsByKey)
            {
                var data = RecordsByKey[kvp.Key];
                var result = LatLon.Empty;
                foreach (var region in data)
                {
                    var box = region.Bounds;
                    // The country id and country always come from the first key in RecordsByKey.
                    result = GBMarshalHelper.GetCityLocation(new[] { CountryId }, name, country, this.Country, box);
                    if (result.IsWithin(box.BottomLeft, box.TopRight))
                    {
                        _Location = result;
                        return _Location;
                    }
                }

                if (!result.IsValid)
                    return data[0].Bounds.Center;
            }

            return LatLon.Empty;
        }

        public LatLon Location
        {
            get
            {
                if (_Location != LatLon.Empty)
                    return _Location;

                // Cities and suburbs are resolved through a lookup, while other kinds use the
                // centre of the first bucket, which is cached.
                if (IsCity || IsSuburb)
                {
                    return DoGetCityLocation();
                }
                else
                {
                    foreach (var key in RecordsByKey.Keys)
                    {
                        var list = RecordsByKey[key];
                        foreach (RegionBucket data in list)
                        {
                            _Location = data.Bounds.Center;
                            return _Location;
                        }
                    }
                }

                // Reached only if RecordsByKey holds no bucket at all.
                throw new Exception("Unexpected behaviour");
            }
        }

        public bool MatchesQuery(string query)
        {
            // Both strings are normalized and then compared as an ordinal prefix match.
            string name = Name;
            StringUtil.NormalizeInPlace(ref name);
            StringUtil.NormalizeInPlace(ref query);

            return name.StartsWith(query, StringComparison.Ordinal);
        }

        public int CompareTo(object obj)
        {
            // The cast throws for any object that is not a RegionData; names are then compared
            // ordinally.
            RegionData d = (RegionData)obj;
            return string.CompareOrdinal(Name, d.Name);
        }

        /// <summary>
        /// Collects one box per bucket, following dictionary order and then each list's order.
        /// </summary>
        private List<BoundingBox> CalculateBoundingBoxes()
        {
            var output = new List<BoundingBox>();
            foreach (var key in RecordsByKey)
            {
                var val = key.Value;
                foreach (RegionBucket data in val)
                    output.Add(data.Bounds);
            }
            return output;
        }
    }
}
