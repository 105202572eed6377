/*
 * Runs location autocomplete over one region data set: a session opens two region streams from an
 * AutocompleteCore, reads index nodes through a GbfsReader, and drives RouteSearcher passes over
 * the trie stream. Search builds one long-lived searcher whose callback turns each hit into a
 * PlaceInfo, checks its address route with the core's best-match search and passes it to the
 * caller's accept function. GraftCandidates runs a separate short search from one query node,
 * filters and orders the hits, and inserts them as alternatives into the query graph and,
 * recursively, into grafts whose substitution tables contain the target. Postcode checks compare a
 * place's name chain with postcode token lists to choose a Step.
 */
namespace NativeInterop
{
    using System.Collections.Generic;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Geocoding;

    internal class LocationAutocompleteSession : System.IDisposable
    {
        private const int DefaultPriority = 0;
        /// <summary>
        /// Assigned to the Weight of the searcher that Search creates.
        /// </summary>
        private const double SearchWeight = 0.6;
        private const int SearchResultLimit = 8;
        private const int NodeLimit = 40000;
        /// <summary>
        /// Supplies the region streams, country names, file number, postcode index cache and
        /// best-match search used throughout the session.
        /// </summary>
        private AutocompleteCore core;
        /// <summary>
        /// Search state shared by the main searcher and the IsComplete, ResultCount and ResultLimit
        /// properties; the High depth variant is built with a second argument of 1800.
        /// </summary>
        private RouteSearcher.SearchOptions options;
        private System.IO.Stream regionsStream;
        /// <summary>
        /// Reads index nodes, name strings and links from regionsStream; every place built by
        /// CreatePlace and every candidate filter goes through it.
        /// </summary>
        private GbfsReader reader;
        private System.IO.Stream trieRegionsStream;
        /// <summary>
        /// Created by the first Search that finds both streams open and reused by every later call,
        /// so the query, location, cancel token, depth and matches given on that first call stay
        /// fixed for the searcher.
        /// </summary>
        private RouteSearcher searcher;
        
        public LocationAutocompleteSession(AutocompleteCore core, AutocompleteGeocoder.SearchDepth depth)
        {
            this.core = core;
            if ((depth == AutocompleteGeocoder.SearchDepth.High))
            {
                this.options = new RouteSearcher.SearchOptions(0, 1800);
            }
            else
            {
                this.options = new RouteSearcher.SearchOptions(0);
            }
            // Both streams are kept open for the session's lifetime and closed by
            // DisposeResources.
            this.regionsStream = this.core.OpenRegionsStream();
            this.reader = new GbfsReader(this.regionsStream);
            this.trieRegionsStream = this.core.OpenTrieRegionsStream();
        }
        
        public bool IsComplete
        {
            get
            {
                return this.options.IsComplete;
            }
        }
        
        public int ResultCount
        {
            get
            {
                // Reports the options' TotalCost, not a count of the places passed to accept.
                return this.options.TotalCost;
            }
        }
        
        public int ResultLimit
        {
            get
            {
                return this.options.ResultLimit;
            }
            set
            {
                this.options.ResultLimit = value;
            }
        }
        
        /// <summary>
        /// A fresh SearchContext is built on each call, but the searcher's callback stays bound to
        /// the context of the call that created it. Returns TooManyResults when Run reports true
        /// and the token is not cancelled, SearchCompleted when it reports false uncancelled, and
        /// SearchCancelled whenever the token is cancelled after the run.
        /// </summary>
        public SearchResult Search(AutocompleteQuery query, LatLon location, AutocompleteGeocoder.SearchDepth depth, AutocompleteGeocoder.AllowedMatches matches, GeocodingCancellation.CancelToken cancel, int limit, System.Func<PlaceInfo, bool> accept) {
            var context = new SearchContext();
            context.owner = this;
            context.network = query;
            context.matches = matches;
            context.accept = accept;
            // Without either stream no search can run, and this is reported as a completed search
            // rather than an error.
            if (((this.trieRegionsStream == null) 
                        || (this.regionsStream == null))) {
                return SearchResult.SearchCompleted;
            }
            if ((this.searcher == null)) {
                var callback = new RouteSearcher.CandidateCallback(context.ResolvePlace);
                // The main search starts at the root of the query graph. Enabled and AllowPartial
                // are both turned off for High depth, and the allowed match flags are turned into
                // the searcher's Priority.
                this.searcher = new RouteSearcher(this.trieRegionsStream, 
                        context.network.QueryGraph, this.options, location, 
                        cancel, AddressMatcher.SubstituteKind.Flag2, 
                        AddressMatcher.SubstituteKind.Flag2, 
                        this.core.GetCountryNames(), context.network.QueryGraph.Root, 
                        callback) {
                    SearchMode = RouteSearcher.SearchPolicy.Reverse,
                    MaxResults = 8,
                    Weight = SearchWeight,
                    Enabled = !(depth == AutocompleteGeocoder.SearchDepth.High),
                    AllowPartial = !(depth == AutocompleteGeocoder.SearchDepth.High),
                    Priority = 
                        AutocompleteCore.ToPrefixFlag(context.matches),
                    SearchFlags = context.network.Strategy
                };
            }
            if ((this.searcher.Run(limit) 
                        && (cancel.IsCancelled == false))) {
                return SearchResult.TooManyResults;
            }
            if ((cancel.IsCancelled == false)) {
                return SearchResult.SearchCompleted;
            }
            return SearchResult.SearchCancelled;
        }
        
        /// <summary>
        /// Searches for candidates at origin, then grafts them at target in the query's top graph.
        /// When matcher is a graft, target holds an index in that graft, so it is first mapped back
        /// through the graft's Substitutions, whose keys are top-level indices and whose values are
        /// graft indices; if no entry maps to it, nothing is inserted. The return value tells only
        /// whether any candidate was collected, not whether one was inserted.
        /// </summary>
        public bool GraftCandidates(
                    AutocompleteQuery query, 
                    AddressMatcher.NodeSpan origin, AddressMatcher matcher, 
                    AddressMatcher.NodeSpan target, 
                    LatLon location, AutocompleteGeocoder.AllowedMatches matches, 
                    GeocodingCancellation.CancelToken cancel) {
            bool found;
            var candidates = this.FindCandidates(query, origin, location, matches, cancel, out found);
            if ((ReferenceEquals(matcher, query.QueryGraph) == false)) {
                var mapped = false;
                // Only the first graft record whose Matcher is this matcher is checked, and only
                // the first key mapping to target is used.
                foreach (var graft in query.QueryGraph.Grafts) {
                    if (ReferenceEquals(graft.Matcher, matcher)) {
                        foreach (var key in graft.Substitutions.Keys) {
                            if ((graft.Substitutions[key] == target.NodeIndex)) {
                                target.NodeIndex = key;
                                mapped = true;
                                break;
                            }
                        }

                        break;
                    }
                }

                if ((mapped == false)) {
                    return found;
                }
            }
            // At the top level every index maps to itself, so the identity delegate is cached once
            // and reused.
            this.GraftCandidates(query.QueryGraph, candidates, target, DelegateCache.IdentityMap ?? (DelegateCache.IdentityMap = new System.Func<int, int>(DelegateCache.Instance.Identity)));
            
            return found;
        }
        
        /// <summary>
        /// Recursive insert: mapIndex turns an index of the enclosing graph into one of this
        /// matcher, with -1 meaning absent. A target absent here ends this branch, and candidates
        /// that map to -1 are skipped while the others are still inserted.
        /// </summary>
        private void GraftCandidates(
                    AddressMatcher matcher, 
                    List<CandidateMatch> candidates, 
                    AddressMatcher.NodeSpan target, 
                    System.Func<int, int> mapIndex) {
            target.NodeIndex = mapIndex.Invoke(target.NodeIndex);
            if ((target.NodeIndex < 0)) {
                return;
            }
            foreach (var candidate in candidates) {
                var node = candidate.Node;
                node.NodeIndex = mapIndex.Invoke(candidate.Node.NodeIndex);
                if ((node.NodeIndex >= 0)) {
                    matcher.Insert(target, node, candidate.Label, candidate.Segments, candidate.Words);
                }
            }

            // Initialize runs after all inserts, once per graph visited, and before the target
            // node is changed or grafts are visited.
            matcher.Initialize();
            // With no candidates the target node's substitute kind is cleared to None, so no
            // alternatives are expected there.
            if ((candidates.Count == 0)) {
                matcher.Nodes[target.NodeIndex].SubstituteType = AddressMatcher.SubstituteKind.None;
            }
            using (var grafts = matcher.Grafts.GetEnumerator()) {
                while (grafts.MoveNext()) {
                    // Each graft gets its own lookup object so its delegate reads that graft's
                    // Substitutions table.
                    var lookup = new GraphNodeLookup();
                    lookup.Node = grafts.Current;
                    this.GraftCandidates(lookup.Node.Matcher, candidates, target, 
                                new System.Func<int, int>(lookup.LookupNodeIndex));
                }
            }
        }
        
        internal class CandidateMatch
        {
            public string Label;
            public AddressMatcher.NodeSpan Node;
            public List<MatchScore> Segments;
            public string[] Words;
        }

        /// <summary>
        /// Runs a one-off RouteSearcher from origin with fresh default options, collecting at most
        /// 20 accepted hits through CandidateCollector. found is true when at least one hit was
        /// collected, even if filtering in BuildCandidateMatches later removes all of them.
        /// </summary>
        internal virtual List<CandidateMatch> FindCandidates(
                    AutocompleteQuery query, 
                    AddressMatcher.NodeSpan origin, LatLon location, 
                    AutocompleteGeocoder.AllowedMatches matches, GeocodingCancellation.CancelToken cancel, 
                    out bool found) {
            var collector = new CandidateCollector();
            collector.owner = this;
            collector.network = query;
            collector.matches = matches;
            collector.Origin = origin;
            collector.Candidates = new List<PendingCandidate>();
            var callback = new RouteSearcher.CandidateCallback(collector.OnResolve);
            var origins = new List<AddressMatcher.NodeSpan> {
                collector.Origin
            };
            // A zero-length origin also searches from each sibling under the same parent that
            // passes IsEligibleNeighbor, giving one extra start span per sibling.
            if ((collector.Origin.Length == 0)) {
                var neighbors = collector.network.QueryGraph.Nodes[collector.Origin.NodeIndex].ParentNodeInfo.Children.FindAll(new System.Predicate<AddressMatcher.QueryNode>(collector.IsEligibleNeighbor));
                foreach (var neighbor in neighbors) {
                    var span = collector.Origin;
                    span.NodeIndex = neighbor.NodeIndex;
                    origins.Add(span);
                }
            }
            var searchOptions = new RouteSearcher.SearchOptions(0);
            var candidateSearcher = new RouteSearcher(this.trieRegionsStream, collector.network.QueryGraph, searchOptions,
                    location, cancel, AddressMatcher.SubstituteKind.Flag2, 
                    AddressMatcher.SubstituteKind.Flag2, 
                    this.core.GetCountryNames(), origins,
                    callback);
            var maxNodes = 500;
            // Flag 512 raises the node budget from 500 to 700 and sets Priority to 1; flag 1024
            // turns on ShowAll. Both can apply together.
            if (((int)collector.matches & 512) > 0) {
                maxNodes = 700;
                candidateSearcher.Priority = 1;
            }
            if (((int)collector.matches & 1024) > 0) {
                candidateSearcher.ShowAll = true;
            }
            candidateSearcher.AllowPartial = true;
            candidateSearcher.Run(maxNodes);
            found = collector.Candidates.Count > 0;
            // The fresh options' ResultLimit, as left after the run, is the highest Rank a
            // candidate may keep.
            return this.BuildCandidateMatches(collector.Candidates, searchOptions.ResultLimit);
        }
        
        /// <summary>
        /// Drops candidates whose Rank exceeds maxRank or for which IsAncestorOf holds against any
        /// collected candidate, sorts the rest by segment cost, lowest first, and expands each into
        /// one CandidateMatch per linked node. A link is skipped when the same tag list and link
        /// were already seen, or when the linked node's parent differs from the candidate's own
        /// parent.
        /// </summary>
        private List<CandidateMatch> BuildCandidateMatches(List<PendingCandidate> candidates, int maxRank) {
            var filter = new DuplicateFilter();
            filter.owner = this;
            filter.MaxRank = maxRank;
            filter.Accepted = candidates;
            // While FindAll runs, Accepted still holds the full unfiltered list, so each candidate
            // is checked against all collected ones, itself included; the filtered list replaces
            // it only after FindAll returns.
            filter.Accepted = filter.Accepted.FindAll(new System.Predicate<PendingCandidate>(filter.IsNewBestRank));
            filter.Accepted.Sort(DelegateCache.CandidateComparer ?? (DelegateCache.CandidateComparer = new System.Comparison<PendingCandidate>(DelegateCache.Instance.CompareByScore)));
            var seen = new Set<string>();
            var result = new List<CandidateMatch>();
            foreach (var candidate in filter.Accepted) {
                string words = string.Join(",", candidate.Match.Tags);
                foreach (var link in candidate.Place.Links) {
                    // The key joins the comma-separated tags with the link, so tags A and B with
                    // link 42 give "A,B42"; a repeat of that pair is skipped even under another
                    // candidate.
                    string key = (words + link);
                    if ((seen.Contains(key) == false)) {
                        seen.Add(key);
                        var node = this.reader.ReadNode(link);
                        if ((node.ParentOffset == candidate.Place.ParentOffset)) {
                            result.Add(new CandidateMatch() {
                                Label = node.Name, 
                                Node = candidate.Node, Segments = candidate.Segments, 
                                Words = candidate.Match.Tags
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// One raw hit from the candidate search: the built place, its index node, the span the
        /// search matched and the Penalty the searcher returned as Rank.
        /// </summary>
        private class PendingCandidate
        {
            public PlaceInfo Match;
            public GbfsReader.IndexNode Place;
            public AddressMatcher.NodeSpan Node;
            public List<MatchScore> Segments;
            public int Rank;
        }
        
        /// <summary>
        /// Returns null when the node's level is outside regionMask or its address route cannot be
        /// resolved. Tags hold the names read at the node's parent offset, and Links holds the
        /// match scores. span is passed by ref so the route search can change the caller's span.
        /// </summary>
        private PlaceInfo CreatePlace(GbfsReader.IndexNode node, 
                    AutocompleteQuery query, AutocompleteGeocoder.AllowedMatches matches, 
                    ref AddressMatcher.NodeSpan span, string alias, 
                    List<MatchScore> scores, ushort regionMask) {
            if (((regionMask & Zennetia.SyraLor.Normalization.NormalizationProfile.GetRegionLevelMask(node.Level)) 
                        == 0)) {
                return null;
            }
            var place = new PlaceInfo {
                Name = node.Name, 
                Bounds = node.Bounds, Location = node.Location, 
                Tier = node.Tier, Rank = node.Level, 
                Country = query.Country, Zone = (int)(node.Offset), Offset = this.core.FileNo, 
                Alias = alias, Tags = this.reader.ReadStrings(node.ParentOffset), 
                Links = scores
            };
            if ((this.ResolveRoute(query, place, matches, 
                        ref span, alias) == false)) {
                return null;
            }
            else {
                return place;
            }
        }

        /// <summary>
        /// Route and postcode data are stored on the place even when the match fails, so callers
        /// must go by the return value.
        /// </summary>
        private bool ResolveRoute(AutocompleteQuery query, PlaceInfo place, 
                    AutocompleteGeocoder.AllowedMatches matches, 
                    ref AddressMatcher.NodeSpan span, string alias) {
            RouteState route = null;
            AutocompleteQuery.PostcodeQuery postcode = null;
            var resolved = this.TryMatchAddress(query, span, place, 
                        matches, out route, out postcode);
            place.Route = route;
            place.Category = postcode;
            return resolved;
        }

        /// <summary>
        /// A final span needs no further matching and succeeds with empty route and postcode
        /// objects. Otherwise a name trie is built below the place's level and the core's
        /// best-match search is run with it; success means that search returned a match.
        /// </summary>
        private bool TryMatchAddress(AutocompleteQuery query, AddressMatcher.NodeSpan span, PlaceInfo place, AutocompleteGeocoder.AllowedMatches matches, out RouteState route, out AutocompleteQuery.PostcodeQuery postcode) {
            var resolver = new AddressResolver();
            resolver.owner = this;
            resolver.Resolved = place;
            if (span.IsFinal) {
                route = new RouteState();
                postcode = new AutocompleteQuery.PostcodeQuery();
                return true;
            }
            int level;
            // The search starts one level below the place. For Rank 2, level is 3 and the builder
            // gets 0 and MaxLevel minus 3. For Rank -3, level is 0 and the first argument is 2.
            if (resolver.Resolved.Rank >= 0) {
                level = resolver.Resolved.Rank + 1;
            }
            else {
                level = 0;
            }
            NameTrieBuilder builder = new NameTrieBuilder(System.Math.Max(0, -1 - resolver.Resolved.Rank), this.reader.MaxLevel - level, query.Country, level);
            builder.AddNames(new string[0], resolver.Resolved.Tags);
            builder.NormalizeNames();
            AutocompleteCore.PostcodeLookup lookup = new AutocompleteCore.PostcodeLookup(resolver.ResolveAddressType);
            // The cached delegate's RejectAll always returns false for every node offered to it.
            AutocompleteCore.FrontierExpander expander = DelegateCache.AllowAllFilter ?? (DelegateCache.AllowAllFilter = new AutocompleteCore.FrontierExpander(DelegateCache.Instance.RejectAll));
            // The same 512 flag that widens the candidate search sets the prefix argument to 1.
            int prefix = (((int)matches & 512) > 0) ? 1 : 0;
            bool firstFlag;
            bool secondFlag;
            var match = this.core.FindBestMatch(builder, query, ref span, 
                        null, lookup, expander, prefix, true, matches, out route, out postcode, 
                        out firstFlag, out secondFlag);
            return (match != null);
        }
        
        /// <summary>
        /// Both conditions of the first test are always evaluated, as &amp; is used, and the Step2
        /// shortcut applies only when both are true. The prefix's postcode file numbers come from
        /// the core's cache or, on a miss, from the Postcoder, and the result is cached even when
        /// empty. With no numbers, a valid postcode location is checked against the place's bounds,
        /// and otherwise the result is Step8.
        /// </summary>
        public Step ResolveQueryMatch(AutocompleteQuery.PostcodeQuery postcode, PlaceInfo place, bool skipComplete) {
            if ((postcode.IsFullyMatched & skipComplete)) {
                return Step.Step2;
            }
            var prefix = postcode.Prefix;
            int[] postcodeIds;
            if ((this.core.IndexCache.TryGetValue(prefix, out postcodeIds) == false)) {
                postcodeIds = this.core.Postcoder.LookupFileNumbers(prefix, this.core.Country);
                // Only the cache write is done while holding this session's lock; the lookup above
                // runs outside it.
                lock (this) {
                    this.core.IndexCache[prefix] = postcodeIds;
                }
            }
            if (((postcodeIds.Length == 0) 
                        && (postcode.Location.IsValid == true))) {
                return this.ResolveByLocation(postcode, place);
            }
            if ((postcodeIds.Length == 0)) {
                return Step.Step8;
            }
            return this.ResolveByPostcodes(place, postcodeIds);
        }
        
        /// <summary>
        /// Step0 when the postcode location is inside the place's bounds, Step6 when
        /// GetDistanceToBounds gives less than 1.6E+09, and Step9 otherwise.
        /// </summary>
        private Step ResolveByLocation(AutocompleteQuery.PostcodeQuery postcode, PlaceInfo place) {
            if ((place.Bounds.Contains(postcode.Location) == true)) {
                return Step.Step0;
            }
            if ((Zennetia.SyraLor.Geocoding.AutocompleteGeocoder.GetDistanceToBounds(place.Bounds, 
                        postcode.Location) < 1.6E+09)) {
                return Step.Step6;
            }
            return Step.Step9;
        }
        
        /// <summary>
        /// Finds the longest token match between the place's name chain and any of the postcode
        /// records, stopping early at a full match. With two tags, total is 3: best 3 gives Step0,
        /// best 2 gives Step6 and best 1 or 0 gives Step9. A place with no tags has total 1, so it
        /// can only give Step0 or Step9.
        /// </summary>
        private Step ResolveByPostcodes(PlaceInfo place, int[] postcodeIds) {
            var best = 0;
            var total = (place.Tags.Length + 1);
            for (int index = 0; (index < postcodeIds.Length); index = (index + 1)) {
                var postcode = Zennetia.SyraLor.GBMarshalHelper.ReadFakeZipCached(this.core.Repository.Id, postcodeIds[index]);
                var matched = this.CountMatchingTokens(place, postcode.SecondaryTokens, postcode.PrimaryTokens);
                if ((matched > best)) {
                    best = matched;
                    if ((best == total)) {
                        break;
                    }
                }
            }

            if ((((total - best) == 1) 
                        && (best > 0))) {
                return Step.Step6;
            }
            if ((best != total)) {
                return Step.Step9;
            }
            return Step.Step0;
        }
        
        /// <summary>
        /// Compares tokens from the most general end: the place's tags from last to first and then
        /// its name, against secondary tokens from last to first and then primary from last to
        /// first. It counts equal pairs until the first difference, capped by both lengths. Tags X
        /// and Y with name Z against secondary X and Y and primary Z give the order Y, X, Z on both
        /// sides, so 3.
        /// </summary>
        public int CountMatchingTokens(PlaceInfo place, string[] secondary, string[] primary) {
            var tokenCount = (place.Tags.Length + 1);
            int matched = 0;
            for (; ((matched < tokenCount) && (matched < (secondary.Length + primary.Length))); matched = (matched + 1)) {
                var placeToken = ((matched == (tokenCount - 1)) 
                                ? place.Name : place.Tags[((place.Tags.Length - matched) - 1)]);
                var postcodeToken = ((matched < secondary.Length) 
                                ? secondary[((secondary.Length - matched) - 1)] : primary[((primary.Length - (matched - secondary.Length)) - 1)]);
                // This is an ordinal, case-sensitive string comparison.
                if ((placeToken != postcodeToken)) {
                    break;
                }
            }

            return matched;
        }
        
        public void Dispose() {
            this.DisposeResources(true);
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Called with false it releases nothing; only the two streams are disposed, and each is
        /// checked for null first.
        /// </summary>
        public void DisposeResources(bool disposing) {
            if ((disposing == true)) {
                if ((this.regionsStream != null)) {
                    this.regionsStream.Dispose();
                }
                if ((this.trieRegionsStream != null)) {
                    this.trieRegionsStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Adapts searcher hits for Search: one instance per Search call carries that call's query,
        /// match flags and accept function.
        /// </summary>
        private sealed class SearchContext {
            public AutocompleteQuery network;
            public AutocompleteGeocoder.AllowedMatches matches;
            public System.Func<PlaceInfo, bool> accept;
            public LocationAutocompleteSession owner;
            /// <summary>
            /// abort is never set, and proceed stays true when no place can be built or the
            /// searcher's evaluation is invalid, so the search carries on. For a valid place, the
            /// evaluation's Penalty becomes place.Limit and accept decides whether to continue.
            /// record.Source is passed by ref, so the route search may change the span stored in
            /// the record.
            /// </summary>
            internal void ResolvePlace(CacheRecord record, out bool proceed, out bool abort, RouteSearcher.PassageCallback evaluate) {
                abort = false;
                var node = this.owner.reader.ReadNode(record.Revision);
                var place = this.owner.CreatePlace(node, this.network, this.matches, 
                            ref record.Source, record.Key, 
                            record.Items, record.Priority);
                proceed = true;
                if ((place != null)) {
                    var errors = AutocompleteCore.CombineErrors(place.Links, place.Route);
                    // Rank is the place's tier plus one, and Weight is the total cost of the
                    // combined link and route errors.
                    var context = new RouteSearcher.ExpansionContext() {
                        Rank = ((ushort)((place.Tier + 1))), Weight = errors.TotalCost, Limits = place.Route.Profile, 
                        Bounds = place.Bounds
                    };
                    var result = evaluate.Invoke(context);
                    if ((result.IsValid == true)) {
                        place.Limit = result.Penalty;
                        proceed = this.accept.Invoke(place);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gathers hits for FindCandidates; Origin is the span the candidate search starts from,
        /// used to exclude it from the sibling list.
        /// </summary>
        private sealed class CandidateCollector {
            public AutocompleteQuery network;
            public AutocompleteGeocoder.AllowedMatches matches;
            public List<PendingCandidate> Candidates;
            public AddressMatcher.NodeSpan Origin;
            public LocationAutocompleteSession owner;
            internal void OnResolve(CacheRecord record, out bool proceed, out bool abort, RouteSearcher.PassageCallback evaluate) {
                abort = false;
                // Unlike ResolvePlace, this reads the node together with its links, which
                // BuildCandidateMatches later expands.
                var node = this.owner.reader.ReadNodeWithLinks(record.Revision);
                var place = this.owner.CreatePlace(node, this.network, this.matches, 
                            ref record.Source, record.Key, 
                            record.Items, record.Priority);
                proceed = true;
                if ((place != null)) {
                    // Every score in the record is given the place's rank as its Length before
                    // errors are combined and the candidate is stored.
                    foreach (var score in record.Items) {
                        score.Length = place.Rank;
                    }
                    var errors = AutocompleteCore.CombineErrors(place.Links, place.Route);
                    var context = new RouteSearcher.ExpansionContext() {
                        Rank = ((ushort)((place.Tier + 1))), Weight = errors.TotalCost, Limits = place.Route.Profile, 
                        Bounds = place.Bounds
                    };
                    var result = evaluate.Invoke(context);
                    if ((result.IsValid == true)) {
                        Candidates.Add(new PendingCandidate() {
                            Match = place, Place = node, 
                            Node = record.Source, Segments = record.Items, 
                            Rank = result.Penalty
                        });
                        // Collection stops once 20 candidates are held; invalid evaluations never
                        // stop it.
                        proceed = (Candidates.Count < 20);
                    }
                }
            }

            /// <summary>
            /// Accepts a sibling only when it is not the origin node, is not extended, and has no
            /// bits of the MaskLow substitute kind.
            /// </summary>
            internal bool IsEligibleNeighbor(AddressMatcher.QueryNode node) {
                return ((node.NodeIndex != Origin.NodeIndex) 
                            && ((node.IsExtended == false) 
                            && ((node.SubstituteType & AddressMatcher.SubstituteKind.MaskLow) == 0)));
            }
        }
        
        private sealed class DuplicateFilter {
            public int MaxRank;
            public List<PendingCandidate> Accepted;
            public LocationAutocompleteSession owner;
            internal bool IsNewBestRank(PendingCandidate candidate) {
                var matcher = new DuplicateMatcher();
                matcher.Filter = this;
                matcher.Candidate = candidate;
                // Keeps a candidate only when its Rank is within MaxRank and IsAncestorOf holds
                // for no other candidate in the list.
                return ((matcher.Candidate.Rank <= MaxRank) 
                            && Accepted.Exists(new System.Predicate<PendingCandidate>(matcher.IsSamePlace)) == false);
            }
        }
        
        private sealed class DuplicateMatcher {
            public PendingCandidate Candidate;
            public DuplicateFilter Filter;
            internal bool IsSamePlace(PendingCandidate other) {
                return this.Filter.owner.reader.IsAncestorOf(Candidate.Place, other.Place);
            }
        }
        
        private sealed class AddressResolver {
            public PlaceInfo Resolved;
            public LocationAutocompleteSession owner;
            /// <summary>
            /// Adapts ResolveQueryMatch to the postcode lookup delegate for one resolved place;
            /// index is always -1.
            /// </summary>
            internal Step ResolveAddressType(AutocompleteQuery.PostcodeQuery postcode, bool skipComplete, out int index) {
                index = -1;
                var step = this.owner.ResolveQueryMatch(postcode, this.Resolved, skipComplete);
                return step;
            }
        }

        private sealed class GraphNodeLookup {
            public AddressMatcher.GraftRecord Node;
            /// <summary>
            /// Maps an index of the enclosing graph into this graft, returning -1 when the graft
            /// has no substitution for it.
            /// </summary>
            internal int LookupNodeIndex(int index) {
                if ((this.Node.Substitutions.ContainsKey(index) == false)) {
                    return -1;
                }
                return this.Node.Substitutions[index];
            }
        }

        /// <summary>
        /// Holds delegates built lazily on first use in static fields so later calls reuse them;
        /// Instance is the single target they are bound to.
        /// </summary>
        [System.Serializable]
        private sealed class DelegateCache
        {
            public static System.Func<System.Int32, System.Int32> IdentityMap;
            public static System.Comparison<LocationAutocompleteSession.PendingCandidate> CandidateComparer;
            public static AutocompleteCore.FrontierExpander AllowAllFilter;
            public static readonly LocationAutocompleteSession.DelegateCache Instance = new LocationAutocompleteSession.DelegateCache();

            internal int Identity(int index)
            {
                return index;
            }

            /// <summary>
            /// Orders candidates by the cost RouteState computes from their segments, lowest first.
            /// </summary>
            internal int CompareByScore(LocationAutocompleteSession.PendingCandidate left, LocationAutocompleteSession.PendingCandidate right)
            {
                double leftCost = RouteState.ComputeCost(left.Segments, false);
                double rightCost = RouteState.ComputeCost(right.Segments, false);
                return leftCost.CompareTo(rightCost);
            }

            internal bool RejectAll(AutocompleteQuery query, AutocompleteCore.SearchNode node, PriorityQueue<AutocompleteCore.SearchNode> queue)
            {
                return false;
            }
        }
    }
}
