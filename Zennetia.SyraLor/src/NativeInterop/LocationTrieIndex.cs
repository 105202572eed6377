/*
 * Serves region and street lookups for one country from a level-based region index, read through
 * GbfsReader, and from trie files walked by RouteSearcher. A region query looks under a given
 * parent region, scans levels, or walks the regions trie, and then wraps each index node as a
 * BoundingBoxNeighbours region. A street query normalizes the text and builds an AddressMatcher
 * with extra entries (region name tokens or a postcode). It then walks the street trie, inside a
 * bounding box when one is valid, and filters each hit's streets by those tokens or postcode
 * offsets before adding localities. The region index stream is opened in the constructor and kept
 * until Dispose, while each trie file is opened and closed within a single search.
 */
namespace  NativeInterop
{
    using System;
    using System.Collections.Generic;
    using Zennetia.SyraLor;
    using System.IO;
    using Zennetia.SyraLor.Geocoding;
    using Zennetia.SyraLor.Util;
    using Zennetia.SyraLor.Repositories;
    using Zennetia.SyraLor.Measurement;

    class LocationTrieIndex : CountryData
    {
        #region Constants and Fields
        /// <summary>
        /// Buffer size used when opening the regions index file, which stays open for the whole
        /// life of the object.
        /// </summary>
        private const int RegionsBufferSize = 256; 
        /// <summary>
        /// Buffer size for the trie files, which each search opens again and closes when it ends.
        /// </summary>
        private const int TrieBufferSize = 256;
        /// <summary>
        /// FindRegions sends a query at a level within this many of MaxDepth to a level scan
        /// instead of the trie; with MaxDepth 5, levels 3 and above are scanned.
        /// </summary>
        private const int LevelMargin = 2;
        /// <summary>
        /// Owned by this object: opened in the constructor and closed in Dispose; reader reads from
        /// it for every region lookup.
        /// </summary>
        private System.IO.Stream indexStream;
        private GbfsReader reader;
        #endregion

        private NameIndex typeBeforeDetector;
        private NameLookup typeAfterDetector;
        private PostcodeLookup locator;

        /// <summary>
        /// The country's street type and abbreviation words, the words that may end a name, and
        /// its postcodes, each made on first use.
        /// </summary>
        private NameIndex TypeBeforeDetector
        {
            // FileNo and Country are set by the base constructor, so each detector can be built on
            // any first get after construction.
            get { return typeBeforeDetector ?? (typeBeforeDetector = new NameIndex(FileNo, Country)); }
        }

        private NameLookup TypeAfterDetector
        {
            get { return typeAfterDetector ?? (typeAfterDetector = new NameLookup(FileNo, Country)); }
        }

        private PostcodeLookup Locator
        {
            get { return locator ?? (locator = new PostcodeLookup((int)FileNo, Country)); }
        }

        #region Constructors and Destructors

        public LocationTrieIndex(uint fileNo, Country country)
            : base(fileNo, country)
        {
            // Country is already set here because the base constructor runs first, and
            // OpenIndexStream reads it.
            indexStream = OpenIndexStream(fileNo);
            reader = new GbfsReader(indexStream);
            // The depth limits come from the index itself and drive the choice of reader in
            // FindRegions.
            MaxDepth = reader.MaxLevel;
            DepthOffset = reader.LevelOffset;
        }

        protected Stream OpenIndexStream(uint fileNo)
        {
            var repository = SimpleRepository.GetById(fileNo);
            return repository.OpenFileStream(AutocompleteCore.GetRegionsFileName(Country), RegionsBufferSize);
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose closes the stream; the finalizer path just calls the base.
            if (disposing)
            {
                indexStream.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds regions by name from a minimum level up to level, choosing one of three readers,
        /// and reports cancellation or a full result list through result.
        /// </summary>
        internal override RegionData[] FindRegions(int level, RegionBucket region,
                string name, DetailLevel detail, uint maxResults,
                bool includeAbove, Func<bool> cancelCheck, out SearchResult result, GeocodingCancellation.CancelToken cancellation
                )
        {
            result = SearchResult.SearchCompleted;

            CheckNotDisposed();

            name = StringUtil.Normalize(name);
            var minLevel = level;

            // With includeAbove at level 0, the range is widened down to -LevelOffset so that the
            // levels above are searched too; with LevelOffset 2 the range becomes -2..0.
            if (includeAbove && level == 0)
            {
                minLevel = -reader.LevelOffset;
            }

            List<GbfsReader.IndexNode> nodes;

            // A given parent region takes precedence: its id limits the search to nodes collected
            // under it.
            if (RegionBucket.NotEqual(region, null))
            {
                nodes = reader.CollectNodes((uint)region.Id, minLevel, level, maxResults, name, detail, cancellation);
            }
            else if (level >= MaxDepth - LevelMargin || string.IsNullOrEmpty(name))
            {
                nodes = reader.SearchLevels(minLevel, level, maxResults, name, detail, cancellation);
            }
            else
            {
                nodes = SearchTrie(name, minLevel, level, maxResults, cancellation);
            }

            // A cancelled search returns no regions at all, even if some nodes were found.
            if (cancellation.IsCancelled)
            {
                result = SearchResult.SearchCancelled;
                return new RegionData[] { };
            }

            // A count that reaches maxResults is treated as a cut-off list; the nodes are still
            // returned, flagged TooManyResults. SearchTrie stops at exactly maxResults, so a
            // cut-off trie walk always sets this flag.
            if (nodes.Count == maxResults)
            {
                result = SearchResult.TooManyResults;
            }

            return ToRegionData(nodes, cancelCheck);
        }

        /// <summary>
        /// Walks the regions trie for the name, reads each hit as a full index node and keeps only
        /// the nodes whose level lies in minLevel..maxLevel.
        /// </summary>
        private List<GbfsReader.IndexNode> SearchTrie(string query, int minLevel, int maxLevel, uint maxResults, GeocodingCancellation.CancelToken cancellation)
        {
            query = Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizeQueryString(query, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);

			// The matcher has a single entry, the normalized name, with no region or postcode
			// tokens.
			List<string> queries = new List<string>() { query };

            AddressMatcher matcher = new AddressMatcher(queries);

			List<GbfsReader.IndexNode> matches = new List<GbfsReader.IndexNode>();

            var callback = new RouteSearcher.CandidateCallback( 
				(CacheRecord record,
				out bool keepGoing, out bool stop, 
				RouteSearcher.PassageCallback passage) 
					=> 
			{
				stop = false;

				// Revision is used as the node's offset in the regions index, the same way
				// GetRegionByOffset uses region.Offset.
				var node = reader.ReadNodeFull(record.Revision);

                // Hits outside the level range are read but dropped, and they do not count toward
                // maxResults.
                if (node.Level >= minLevel && node.Level <= maxLevel)
                {
                    matches.Add(node);
                }

                // Ends the walk on cancel or once maxResults nodes are kept, so the list never
                // grows past maxResults.
                keepGoing = !cancellation.IsCancelled && matches.Count < maxResults;
            });

            string fileName = AutocompleteCore.GetTrieRegionsFileName(Country);

            var repository = SimpleRepository.GetById(FileNo);
            using (Stream stream = repository.OpenFileStream(fileName, TrieBufferSize))
            {
                RouteSearcher searcher = new RouteSearcher(
                    stream, matcher,
                    new RouteSearcher.SearchOptions(0), LatLon.Empty, cancellation, 
                    AddressMatcher.SubstituteKind.Flag2, 
                    AddressMatcher.SubstituteKind.Flag2, new List<string>(),
                    matcher.Root,
                    callback
                    )
                { Costs = RouteSearcher.CostTable.Expanding, SearchFlags = RouteSearcher.FlagSet.Ferry, IncludeSide = false, Enabled = false };

                searcher.Run();
            }

            return matches;
        }

        #endregion


        /// <summary>
        /// Reads the node again at the region's stored offset and returns a new region for it, or
        /// null when no node is read there.
        /// </summary>
        internal override RegionBucket GetRegionByOffset(RegionBucket region)
        {
            CheckNotDisposed();

            var node = reader.ReadNodeFull((uint)region.Offset);

            if (node == null)
            {
                return null;
            }

            return CreateRegion(node);
        }

        #region Methods

        /// <summary>
        /// Wraps each node as a region and pairs it with cancelCheck, keeping the order of the
        /// nodes.
        /// </summary>
        private RegionData[] ToRegionData(IEnumerable<GbfsReader.IndexNode> nodes, Func<bool> cancelCheck)
        {
            return ArrayUtils.ConvertAll<GbfsReader.IndexNode, RegionData>(nodes,
                node => new RegionData(CreateRegion(node), cancelCheck));
        }

        private RegionBucket CreateRegion(GbfsReader.IndexNode node)
        {
            return new BoundingBoxNeighbours(this, node);
        }

        /// <summary>
        /// Returns the source bounding box of the given region.
        /// </summary>
        internal override BoundingBox[] GetBoundingBoxes(RegionBucket region)
        {
            // Only regions built by this index carry a source box; any other region gets an empty
            // array, not null.
            var neighbours = region as BoundingBoxNeighbours;

            if (RegionBucket.NotEqual(neighbours, null))
            {
                return new[] { neighbours.SourceBoundingBox };
            }

            return new BoundingBox[0];
        }

        internal override List<string> ListEntryNames()
        {
            // Lists the names of every node at level MaxLevel - 1, with no limit and no name
            // filter; nothing here cancels the new token, so the scan runs to the end.
            return
                reader.Search(
                    reader.MaxLevel - 1, int.MaxValue, string.Empty,
                    DetailLevel.Level0, new GeocodingCancellation().CreateToken()).ConvertAll(
                node => node.Name);
        }

        #endregion

        internal override uint[] GetFakeZipOffsets(RegionBucket region)
        {
            throw new NotSupportedException("Fakezips not supported with Location Trie indexes.");
        }

        internal override uint[] GetFakeZipOffsetsByRegion(RegionBucket region)
        {
            throw new NotSupportedException("Fakezips not supported with Location Trie indexes.");
        }

        /// <summary>
        /// Searches streets within the given regions and then stamps the searched address on the
        /// found segments; the method returns the search's result, which the merge does not change.
        /// </summary>
        internal override SearchResult SearchByName(string query, int limit, GeocodingCancellation.CancelToken cancellation, List<StreetSegment> localities, List<RegionBucket> regions, string label, bool includeAll, string zip, bool includeNeighbours)
        {
            // The zip filter drops spaces and lowercases, so "AB1 2CD" becomes "ab12cd";
            // MergeResults still receives the raw zip.
            string zipFilter = zip != null ? zip.Replace(" ", string.Empty).ToLower() : null;

            var result = SearchInRegions(query, localities, regions, includeAll, zipFilter, includeNeighbours, cancellation);

            MergeResults(regions, localities, query, zip);

            return result;
        }

        /// <summary>
        /// Records on each found segment the address that was searched: the query as street, the
        /// names of the last region (smallest first) and the zip.
        /// </summary>
        private void MergeResults(List<RegionBucket> regions, List<StreetSegment> localities, string query, string zip)
        {
            // Only the last region's names are used; with no regions, City and Regions are empty.
            List<string> regionNames = regions.Count > 0 ? regions[regions.Count - 1].GetReversedNames() : new List<string>();
            foreach (StreetSegment locality in localities)
            {
                // Segments that already carry an address, including ones held before this search,
                // are left unchanged.
                if (locality.RawAddress != null)
                    continue;
                locality.RawAddress = new Zennetia.SyraLor.Addresses.StructuredAddressData
                {
                    StreetNames = new[] { query },
                    City = regionNames.Count > 0 ? regionNames[0] : string.Empty,
                    Regions = regionNames.ToArray(),
                    PostCode = zip ?? string.Empty,
                    Country = Country
                };
            }
        }

        /// <summary>
        /// Runs a postcode search into a separate list and then prefers segments with cross
        /// streets: if any exist, only those are appended to results.
        /// </summary>
        internal override SearchResult SearchAndCollect(string query, List<StreetSegment> results, GeocodingCancellation.CancelToken cancellation, string postcode)
        {
            List<StreetSegment> found = new List<StreetSegment>();

            var result = SearchByPostcode(query, found, postcode, cancellation);
            var withCrossStreets = ArrayUtils.FindAll<StreetSegment>(found,
                segment => segment.HasCrossStreets);

            if (withCrossStreets.Length != 0)
            {
                results.AddRange(withCrossStreets);
            }
            else
            {
                results.AddRange(found);
            }

            return result;
        }

        /// <summary>
        /// Limits streets to those that share a zip offset with the postcode and, when the postcode
        /// has a known location, to a box around that point.
        /// </summary>
        private SearchResult SearchByPostcode(string query, ICollection<StreetSegment> localities, string postcode, GeocodingCancellation.CancelToken cancellation)
        {
            var exactZip = false;
            // exactZip is later passed to SearchStreets as includeAll.
            var zipOffsets = ArrayUtils.ConvertAll<int, uint>(GetZipOffsets(postcode, out exactZip), offset => (uint)offset);
            var allowedOffsets = new Set<uint>(zipOffsets);

            AutocompleteQuery.PostcodeQuery postcodeQuery;
            var matcher = CreateMatcher(query, postcode, out postcodeQuery);

            // A street passes when any of its zip offsets is among the offsets found for the
            // postcode.
            Func<StreetData, bool> streetFilter = street => allowedOffsets.Intersects(street.ZipOffsets);

            var bounds = new BoundingBox();

            // With a location, the box is that one point grown by 50 km; otherwise bounds stay as
            // constructed, and SearchStreets applies them only if IsValid.
            if (postcodeQuery.Location != LatLon.Empty)
            {
                bounds = new BoundingBox(new[] { postcodeQuery.Location });
                bounds.InflateByDistance(new Distance(50, DistanceUnit.KILOMETERS));
            }

            // Unlike SearchByName, this zip filter is uppercased: "ab1 2cd" becomes "AB12CD".
            string upperZip = postcode != null ? postcode.Replace(" ", string.Empty).ToUpper() : null;

            // A one-character query is enough here; no parent region is given and neighbours are
            // off.
            return
                SearchStreets(
                    query, localities, matcher, 1, null, bounds, exactZip,
                    upperZip, false, cancellation, streetFilter);
        }

        /// <summary>
        /// Matches the query together with the regions' name tokens and keeps streets whose names
        /// hit one token from each set in order, within the regions' bounds.
        /// </summary>
        private SearchResult SearchInRegions(string query, ICollection<StreetSegment> localities, IList<RegionBucket> regions,
            bool includeAll, string zipFilter, bool includeNeighbours, GeocodingCancellation.CancelToken cancellation)
        {
            var tokenSets = BuildTokenSets(regions, includeNeighbours);
            var matcher = CreateMatcher(query, tokenSets);

            Func<StreetData, bool> streetFilter =
                street =>
                MatchesTokenSets(
                    ArrayUtils.Concat<string>(new IEnumerable<string>[] { street.LeftNames,
                                                     street.RightNames }), tokenSets);

            var bounds = GetRegionsBounds(regions, includeNeighbours);
            // regions must not be empty; the last one becomes the region of each segment.
            var lastRegion = regions[regions.Count - 1];

            // A region search needs a query of at least two characters.
            return
                SearchStreets(
                    query, localities, matcher, 2, lastRegion, bounds,
                    includeAll, zipFilter, includeNeighbours, cancellation, streetFilter);
        }

        /// <summary>
        /// Walks the street trie with the matcher, turns each hit into a segment filtered by
        /// streetFilter, and adds segments that keep a match as localities until 100 are held.
        /// </summary>
        private SearchResult SearchStreets(string query, ICollection<StreetSegment> localities, AddressMatcher matcher, int minQueryLength, RegionBucket region, BoundingBox bounds,
            bool includeAll, string zipFilter, bool includeNeighbours, GeocodingCancellation.CancelToken cancellation, Func<StreetData, bool> streetFilter)
        {
            // A query below the minimum length is reported as TooManyResults without opening the
            // trie; for example "a" in a region search.
            if (query.Length < minQueryLength)
            {
                return SearchResult.TooManyResults;
            }

            var streets = new List<StreetData>();

            var localitiesByName = new Dictionary<string, StreetSegment>();

            var callback = new RouteSearcher.CandidateCallback(
                (
                    CacheRecord record, out bool keepGoing, out bool stop, RouteSearcher.PassageCallback passage) =>
                        {
                            stop = false;

                            // The segment is keyed by the trie record and the query, and tied to
                            // the parent region when there is one.
                            var segment = new StreetSegment(Country, new[] { record.Key, query }, region) { SourceFile = FileNo };
                            // record.Revision locates the street data, and streetFilter decides
                            // which of its streets stay matched.
                            segment.ApplyOptions(record.Revision, new StreetData.SearchOptions(data => streetFilter(data)));

                            // count starts from the current size of the collection, so segments
                            // already held count toward the limit; AddLocality may change it
                            // through ref.
                            var count = localities.Count;

                            if (segment.MatchedStreets.Count > 0)
                            {
                                // The street's left and right zips are handed to AddLocality
                                // together with zipFilter.
                                var streetInfo = GBMarshalHelper.QueryStreet(new FeatureInfo() { @file = FileNo, offset = record.Revision });
                                streets.Add(segment);

                                bool hasMileMarker = ArrayUtils.Any<StreetData>(segment.IndividualStreets, individual => ((StreetSegment)individual).HasMileMarker);

                                // localities is cast to a List, so callers must pass one; both
                                // callers in this class do.
                                CountryData.AddLocality(includeAll, (List<StreetSegment>)localities, hasMileMarker,
                                                                         localitiesByName, ref count, zipFilter,
                                                                         record.Revision, new[] { streetInfo.LeftZip, streetInfo.RightZip }, segment);
                            }

                            // The walk ends on cancel or once 100 localities are held.
                            keepGoing = !cancellation.IsCancelled && count < 100 && count < 220;
                        });

            var repository = SimpleRepository.GetById(FileNo);
            string fileName = AutocompleteCore.GetTrieFileName(Country);
            using (var stream = repository.OpenFileStream(fileName, TrieBufferSize))
            {
                var searcher = new RouteSearcher(
                    stream, matcher,
                    new RouteSearcher.SearchOptions(0), LatLon.Empty, cancellation, 
                    AddressMatcher.SubstituteKind.Flag1, 
                    AddressMatcher.SubstituteKind.Flag2, new List<string>(),
                    matcher.Root,
                    callback
                ) { Costs = RouteSearcher.CostTable.Expanding, SearchFlags = RouteSearcher.FlagSet.Ferry };

                // An invalid box leaves the searcher's Bounds unset, so there is no spatial limit
                // from this method.
                if (bounds.IsValid)
                {
                    searcher.Bounds = bounds;
                }

                searcher.Enabled = false;
                // Run's returned flag is read as too-many-results, and only when the search was
                // not cancelled.
                var tooManyResults = searcher.Run();

                // Mile-marker pruning runs even after a cancel, on everything collected so far.
                KeepMileMarkerStreets(localities);

                if (tooManyResults && !cancellation.IsCancelled)
                {
                    return SearchResult.TooManyResults;
                }

                return cancellation.IsCancelled ? SearchResult.SearchCancelled : SearchResult.SearchCompleted;
            }
        }

        /// <summary>
        /// For each segment where some but not all streets have a mile marker, keeps only the
        /// marked ones; 1 of 3 flagged leaves 1, while 0 or 3 flagged leaves all 3.
        /// </summary>
        private void KeepMileMarkerStreets(ICollection<StreetSegment> localities)
        {
            foreach (var segment in localities)
            {
                var flagged = ArrayUtils.FindAll<StreetData>(segment.IndividualStreets, street => ((StreetSegment)street).HasMileMarker);

                if (flagged.Length != 0 && flagged.Length < segment.IndividualStreets.Length)
                {
                    segment.ReplaceStreets(flagged);
                }
            }
        }

        /// <summary>
        /// Checks that the names hit the token sets in order: each name can only move the match on
        /// to the next set. With sets [{A},{B}], names [X,A,Y,B] match but [B,A] do not. Names are
        /// compared as given, without normalization.
        /// </summary>
        private bool MatchesTokenSets(string[] names, List<Set<string>> tokenSets)
        {
            var matched = 0;
            foreach (string name in names)
            {
                if (tokenSets[matched].Contains(name))
                {
                    matched++;
                    if (matched == tokenSets.Count)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the raw postcode as a second matcher entry and attaches a postcode query, located
        /// through the Locator built on first use, at the slot after the query.
        /// </summary>
        private AddressMatcher CreateMatcher(string query, string postcode, out AutocompleteQuery.PostcodeQuery postcodeQuery)
        {
            var matcher = CreateMatcher(ref query, entries => entries.Add(postcode));

            postcodeQuery = new AutocompleteQuery.PostcodeQuery(postcode, postcode, Locator, Country);

            // query now holds the normalized form through ref; a normalized length of 7 puts the
            // postcode slot at 9, the same step the token-set overload uses between entries.
            int position = query.Length + 2;

            matcher.AddNormalizedEntry(position, postcodeQuery);
            return matcher;
        }

        private AddressMatcher CreateMatcher(string query, List<Set<string>> tokenSets)
        {
            // Each set becomes a list of normalized tokens: the first token is the matcher entry
            // and the others are substitutes. AddTokens never makes an empty set, so tokens[0]
            // exists.
            var normalizedSets = tokenSets.ConvertAll(set => new List<string>(ArrayUtils.ConvertAll<string, string>(set, token => Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizeQueryString(token, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie))));
            var matcher = CreateMatcher(ref query, entries => entries.AddRange(normalizedSets.ConvertAll(tokens => tokens[0])));

            int position = query.Length + 2;
            for (int i = 0; i < normalizedSets.Count; i++)
            {
                string first = normalizedSets[i][0];
                // The set's other tokens are inserted as alternatives at that set's position,
                // spanning the length of the first token.
                for (int j = 1; j < normalizedSets[i].Count; j++)
                {
                    matcher.Insert(
                        position, first.Length, normalizedSets[i][j],
                        AddressMatcher.SubstituteKind.Flag2 | AddressMatcher.SubstituteKind.Flag12);
                }

                // Moves to the next slot: a query of length 4 puts set 0 at 6, and a first token
                // of length 5 then puts set 1 at 13.
                position += first.Length + 2;
            }

            return matcher;
        }

        /// <summary>
        /// Normalizes the query back into the caller's variable and puts it first among the
        /// entries, with addEntries appending the rest. It then marks type words before and after
        /// the name with the detectors, which are built here on first use.
        /// </summary>
        private AddressMatcher CreateMatcher(ref string query, Action<List<string>> addEntries)
        {
            query = Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizeQueryString(query, Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);

            var entries = new List<string>();
            entries.Add(query);

            addEntries(entries);
            AddressMatcher matcher = new AddressMatcher(entries);

            var candidates = new List<AutocompleteQuery.QueryCandidate>
                                                        {
                                                            new AutocompleteQuery.QueryCandidate
                                                                {
                                                                    Value = query,
                                                                    Index = 0
                                                                }
                                                        };

            matcher.CollectMatches(candidates, TypeBeforeDetector, 0);

            var matches = matcher.QueryMatches(query, 0, null, TypeAfterDetector, true, 0);

            matcher.ApplyFlags(matches, null);

            return matcher;
        }

        /// <summary>
        /// Groups names by their position across the regions and, if asked, their neighbours: set i
        /// holds every name found at index i. Region [A,B] with neighbour [C] gives [{A,C},{B}].
        /// With includeNeighbours, every region must be a BoundingBoxNeighbours.
        /// </summary>
        private List<Set<string>> BuildTokenSets(IList<RegionBucket> regions, bool includeNeighbours)
        {
            var tokenSets = new List<Set<string>>();
            foreach (var region in regions)
            {
                var neighbours = region as BoundingBoxNeighbours;
                var names = region.GetNames();

                AddTokens(names, tokenSets);

                if (includeNeighbours)
                {
                    var neighbourOffsets = neighbours.NeighbourOffsets;

                    foreach (var offset in neighbourOffsets)
                    {
                        // Neighbour names are read straight from the index at each neighbour's
                        // offset.
                        var neighbourNames = reader.ReadStrings(offset);

                        AddTokens(neighbourNames, tokenSets);
                    }
                }
            }

            return tokenSets;
        }

        /// <summary>
        /// Grows tokenSets only when a name needs a new index, so each set is created with a name
        /// in it and is never empty.
        /// </summary>
        private void AddTokens(IList<string> names, List<Set<string>> tokenSets)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (i >= tokenSets.Count)
                {
                    tokenSets.Add(new Set<string>());
                }

                tokenSets[i].Add(names[i]);
            }
        }

        /// <summary>
        /// Unions the bounds of all regions, each grown by its neighbours' bounds when asked; every
        /// region must be a BoundingBoxNeighbours.
        /// </summary>
        private BoundingBox GetRegionsBounds(IList<RegionBucket> regions, bool includeNeighbours)
        {
            var bounds = new BoundingBox();
            foreach (var region in regions)
            {
                var neighbours = region as BoundingBoxNeighbours;

                var regionBounds = neighbours.Bounds;

                if (includeNeighbours && neighbours.NeighbourOffsets.Count > 0)
                {
                    // The neighbour union is computed once per region and stored on it, so later
                    // searches reuse it without reading the index.
                    if (neighbours.BoundingBoxWithNeighbours == null)
                    {
                        var neighbourOffsets = neighbours.NeighbourOffsets;
                        foreach (var offset in neighbourOffsets)
                        {
                            // Only each neighbour node's bounds are used here.
                            var neighbourBounds = reader.ReadNode(offset).Bounds;

                            regionBounds.Add(neighbourBounds);
                        }
                    }
                    else
                    {
                        regionBounds = neighbours.BoundingBoxWithNeighbours ?? regionBounds;
                    }

                    neighbours.BoundingBoxWithNeighbours = regionBounds;
                }

                // The result grows to cover every region's box, neighbours included when they were
                // added.
                bounds.Add(regionBounds);
            }

            return bounds;
        }
    }
}
