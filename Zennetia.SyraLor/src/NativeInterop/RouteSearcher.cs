/*
 * Runs a cost-limited best-first search over a location trie read from a stream, using an
 * AddressMatcher's query nodes as the pattern to match. A constructor prepares a SearchOptions
 * object and seeds its priority queue with root candidates. Search then dequeues candidates and
 * dispatches each by EntryKind to a matching or expansion routine that may enqueue more. The
 * queue, edge groups, name nodes, visited segments and running cost all live in the shared
 * SearchOptions. Callers must construct first, optionally set the public settings, then call
 * Search, possibly repeatedly with rising cost limits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zennetia.SyraLor;

namespace NativeInterop
{
    partial class RouteSearcher
    {
        internal const int LargeSearchBudget = 1200;
        internal const int ExtendedSearchBudget = 1800;
        const int MaxSearchBudget = 1801;

        const int DefaultSearchRadius = 150;
        const int WideSearchRadius = 320;
        const int ShortSearchRadius = 100;
        const int MinSearchRadius = 20;

        internal const int MediumSearchRadius = 250;
        internal const int StandardSearchRadius = 200;
        internal const int NearbySearchRadius = 150;
        internal const int TightSearchRadius = 180;
        internal const int OuterSearchRadius = 300;
        internal const int OuterWideSearchRadius = 340;

        internal const int MinCandidateCount = 2;
        internal const int SecondaryCandidateCount = 3;
        internal const int SingleCandidate = 1;

        const int DefaultPriority = 1;
        const int CandidateRadiusLimit = 150;
        const int PathRadiusLimit = 150;
        const int MaxIterations = 1801;
        const int ReverseSearchRadius = 50;
        const int MaxDepth = 7;
        const int MinDepth = 1;
        const int ShallowDepth = 3;
        const int MediumDepth = 4;
        const int LocalSearchRadius = 150;
        const int DeepDepth = 6;
        const int CitySearchRadius = 250;
        const int RegionSearchRadius = 300;
        const int CountrySearchRadius = 350;
        const int JunctionSearchRadius = 200;
        internal const int MaxCostHandicap = 190;
        const int MinCostHandicap = 50;
        const int SmallCandidateLimit = 20;
        const int TinyCandidateLimit = 25;
        const int PhantomLeafCountLimit = 125;

        /// <summary>
        /// Source of the root offset used to seed candidates and of the flags behind IsAccessible;
        /// the copying constructor reuses this same reader instance instead of opening the stream
        /// again.
        /// </summary>
        Zennetia.SyraLor.Geocoding.LocationTrieReader trieReader;
        AddressMatcher graph;

        OriginPoint origin;
        GeocodingCancellation.CancelToken cancellation;
        AddressMatcher.SubstituteKind nameFilter, nodeFlags;
        SearchNode fallbackSource;
        CandidateCallback candidateFunc;
        GeometryCallback candidateGeometryFunc;
        /// <summary>
        /// Reset to false at the start of each Search; once set, the queue loop ends and edge
        /// groups are not offered any results in that call.
        /// </summary>
        bool stopped;

        public FlagSet SearchFlags;
        public CostTable Costs;
        public bool IsStrict, ShowAll;
        public bool IncludeSide = true;
        public Zennetia.SyraLor.Normalization.AddressFormatFlags FormatFlags = Zennetia.SyraLor.Normalization.AddressFormatFlags.StreetNumFirst;
        public SearchPolicy SearchMode;
        public ushort MaxResults = ushort.MaxValue;
        public Zennetia.SyraLor.BoundingBox Bounds;
        public double Weight = 1;
        public int Priority;
        public bool UseHeuristics, AllowPartial;
        public bool Enabled = true;

        /// <summary>
        /// Owns the search state: Candidates, Edges, NameNodes, VisitedSegments, TotalCost, MaxCost
        /// and CostHandicap all read through it.
        /// </summary>
        SearchOptions options;

        /// <summary>
        /// This overload seeds the search from the given span only.
        /// </summary>
        public RouteSearcher(Stream stream, AddressMatcher matcher, SearchOptions searchOptions, LatLon location, 
            GeocodingCancellation.CancelToken cancelToken, AddressMatcher.SubstituteKind filter, AddressMatcher.SubstituteKind flags, List<string> names, AddressMatcher.NodeSpan span, CandidateCallback callback)
            : this(stream, matcher, searchOptions, location, cancelToken, filter, flags, names, new List<AddressMatcher.NodeSpan>() { span }, callback)
        {
        }

        /// <summary>
        /// Name nodes and roots are only added when the passed options are not yet prepared. If an
        /// already prepared SearchOptions is passed, names and roots are ignored and its existing
        /// queue is searched as it stands.
        /// </summary>
        public RouteSearcher(Stream stream, AddressMatcher matcher, SearchOptions searchOptions, LatLon location,
GeocodingCancellation.CancelToken cancelToken, AddressMatcher.SubstituteKind filter, AddressMatcher.SubstituteKind flags, List<string> names, List<AddressMatcher.NodeSpan> roots, CandidateCallback callback)
        {
            trieReader = new Zennetia.SyraLor.Geocoding.LocationTrieReader(stream);
            
            graph = matcher;

            // An empty location becomes OriginPoint.Unknown rather than a real point at that
            // coordinate.
            origin = location == Zennetia.SyraLor.LatLon.Empty ? OriginPoint.Unknown : new OriginPoint(location);

            cancellation = cancelToken;
            nameFilter = filter;
            nodeFlags = flags;
            CandidateFunc = callback;

            this.options = searchOptions;

            if (!searchOptions.IsPrepared)
            {
                searchOptions.Prepare();

                AddCandidatesFromNames(names);
                AddRootNodes(roots);
            }
        }

        /// <summary>
        /// Builds a derived searcher that shares the reader, origin, cancellation, filters,
        /// callbacks and every public setting of source, but gets fresh options built from
        /// source.options and costMap. Its options are always prepared, so it never inherits
        /// source's pending queue unless the SearchOptions copy brings it along. The matcher's Root
        /// is enqueued only when addRoots is true.
        /// </summary>
        public RouteSearcher(RouteSearcher source, AddressMatcher matcher, Dictionary<int, int> costMap, SearchNode fallback, bool strict, bool addRoots)
        {
            trieReader = source.trieReader;
            graph = matcher;

            origin = source.origin;
            cancellation = source.cancellation;
            nameFilter = source.nameFilter;
            nodeFlags = source.nodeFlags;
            CandidateFunc = source.CandidateFunc;
            CandidateGeometryFunc = source.CandidateGeometryFunc;

            options = new SearchOptions(source.options, costMap);

            fallbackSource = fallback;
            IsStrict = strict;
            Priority = source.Priority;
            Enabled = source.Enabled;
            FormatFlags = source.FormatFlags;
            SearchFlags = source.SearchFlags;
            UseHeuristics = source.UseHeuristics;
            Costs = source.Costs;
            IncludeSide = source.IncludeSide;
            SearchMode = source.SearchMode;
            MaxResults = source.MaxResults;
            Bounds = source.Bounds;
            Weight = source.Weight;
            AllowPartial = source.AllowPartial;

            options.Prepare();
            // An empty list adds no name nodes; the call is made so that graph.Initialize still
            // runs on the new matcher.
            AddCandidatesFromNames(new List<string>());
            if (addRoots)
            {
                AddRootNodes(new List<AddressMatcher.NodeSpan>() { matcher.Root });
            }
        }

        internal CandidateCallback CandidateFunc
        {
            get { return candidateFunc; }
            set { candidateFunc = value; }
        }

        internal GeometryCallback CandidateGeometryFunc
        {
            get { return candidateGeometryFunc; }
            set { candidateGeometryFunc = value; }
        }

        internal bool IsAccessible { get { return trieReader.Flags.IsAccessible; } }
        internal int HandicapCost { get { return options.CostHandicap; } }
        /// <summary>
        /// These properties expose the prepared options' collections, so EnqueueCandidate,
        /// AddRootNodes and ProcessQueue all work on one queue.
        /// </summary>
        PriorityQueue<AddressMatch> Candidates
        {
            get { return options.Candidates; }
        }
        internal List<AddressMatcher.AddressGroup> Edges { get { return options.Edges; } }
        internal AddressMatcher Network { get { return graph; } }

        /// <summary>
        /// Initializes the matcher even for an empty list, then appends every node found for each
        /// name to NameNodes without removing duplicates.
        /// </summary>
        void AddCandidatesFromNames(List<string> names)
        {
            graph.Initialize();
            foreach (string name in names)
                options.NameNodes.AddRange(graph.FindNodes(name));
        }

        /// <summary>
        /// Each span's node is enqueued when its SubstituteType is AllBits or shares at least one
        /// bit with the mask derived from nameFilter. Every seed starts at the trie root with Kind
        /// None, so its first expansion goes through MatchRoads.
        /// </summary>
        void AddRootNodes(List<AddressMatcher.NodeSpan> roots)
        {
            uint rootOffset = trieReader.RootNodeOffset;
            foreach (AddressMatcher.NodeSpan span in roots)
            {
                AddressMatcher.QueryNode node = graph.Nodes[span.NodeIndex];
                AddressMatcher.SubstituteKind mask = GetSubstituteMask(nameFilter);
                if (node.SubstituteType == AddressMatcher.SubstituteKind.AllBits || (mask & node.SubstituteType) != 0)
                {
                    Candidates.Enqueue(new AddressMatch() { TrieOffset = rootOffset, Span = span, Kind = EntryKind.None, Node = graph.Root });
                }
            }
        }

        internal void EnqueueCandidate(AddressMatch match) { Candidates.Enqueue(match); }
        /// <summary>
        /// Uses the options' own MaxCost as the caller limit, so both caps in ProcessQueue are
        /// equal.
        /// </summary>
        public bool Search() { return Search(options.MaxCost); }

        /// <summary>
        /// Clearing stopped lets a searcher halted in an earlier call resume with the queue it left
        /// behind.
        /// </summary>
        public bool Search(int maxCost)
        {
            stopped = false;
            return ProcessQueue(maxCost);
        }

        bool ProcessQueue(int maxCost)
        {
            // Both caps apply: passing maxCost 500 when options.MaxCost is 300 still ends the loop
            // once TotalCost exceeds 300.
            while (Candidates.Count > 0 && !stopped && !cancellation.IsCancelled && options.TotalCost <= maxCost && options.TotalCost <= options.MaxCost)
            {
                AddressMatch best = Candidates.Dequeue();
                ExpandCandidate(Candidates, best);
                
            }

            var expanded = false;
            if (!cancellation.IsCancelled && !stopped)
            {
                // Accept is called before the OR, so every group is offered results even after one
                // has returned true. Each group receives min(maxCost, options.MaxCost).
                foreach (AddressMatcher.AddressGroup group in options.Edges)
                    expanded = group.Accept(Math.Min(maxCost, options.MaxCost)) || expanded;
            }

            // The check uses options.MaxCost, not maxCost, so a call stopped by a lower maxCost
            // still reports true while candidates remain, letting the caller search again with a
            // higher limit. Cancellation always yields false.
            return ((Candidates.Count > 0 && options.TotalCost < options.MaxCost) || expanded) && !cancellation.IsCancelled;
        }

        /// <summary>
        /// Drops a candidate whose group needs refinement or has an ambiguous child. It also drops
        /// one whose node has a nonzero offset already packed into VisitedSegments. Nodes at offset
        /// 0 are never checked against the visited set.
        /// </summary>
        void ExpandCandidate(PriorityQueue<AddressMatch> queue, AddressMatch match)
        {
            if (match.Group != null)
            {
                if (match.Group.NeedsRefinement || match.Group.HasAmbiguousChild)
                {
                    return;
                }
            }
            if (match.Node.Offset > 0)
            {
                if (options.VisitedSegments.Contains(PackSegmentRef(ref match.Node)))
                {
                    return;
                }
            }

            EntryKind kind = match.Kind;
            // None, NoRightTurn and NoUTurn go to MatchRoads; only None passes false. NoLeftTurn
            // and NoStraight go to CheckTreeNodeForMatches with false and true. Toll expands the
            // location tree, and Closed expands the trie node at the match's offset. Any other
            // kind is dequeued with no effect.
            switch (kind)
            { 
            case EntryKind.None:
                MatchRoads(queue, match, false);
                break;
            case EntryKind.NoLeftTurn:
                CheckTreeNodeForMatches(queue, match, false);
                break;
            case EntryKind.Toll:
                ExpandLocationTree(queue, match);
                break;
            case EntryKind.NoRightTurn:
            case EntryKind.NoUTurn:
                MatchRoads(queue, match, true);
                break;
            case EntryKind.NoStraight:
                CheckTreeNodeForMatches(queue, match, true);
                break;
            case EntryKind.Closed:
                bool unused;
                // The out result is not needed here; only the candidates this call enqueues
                // matter.
                ExpandSearchNode(match.TrieOffset, queue, match, UseHeuristics, out unused);
                break;
            }
        }
    }
}
