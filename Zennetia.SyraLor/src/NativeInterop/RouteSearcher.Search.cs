using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    /// <summary>
    /// The parts of the street name search that start a search, walk the road labels of the trie
    /// and price the steps.
    /// </summary>
    internal partial class RouteSearcher
    {
        /// <summary>Cost of each label character walked while completing a name.</summary>
        private const int LabelCharacterCost = 10;
        /// <summary>Extra cost of a label that starts another name component.</summary>
        private const int ComponentChangeCost = 50;
        /// <summary>Extra cost of walking a label in a side trie.</summary>
        private const int SubtrieCost = 20;
        /// <summary>Extra cost of a leaf reached by skipping.</summary>
        private const int SkipCost = 20;
        /// <summary>Score of each character of a label left unmatched.</summary>
        private const int RemainderCharacterScore = 100;

        /// <summary>
        /// Runs the search until resultLimit candidates are reported or nothing is left. True
        /// means that more could be found.
        /// </summary>
        public bool Run(int resultLimit)
        {
            options.ResultLimit = resultLimit;
            return Search();
        }

        public bool Run()
        {
            return Search();
        }

        /// <summary>
        /// Whether a step of this cost stays within the search's limits.
        /// </summary>
        internal bool CanAfford(int cost)
        {
            return cost <= options.BaseMaxOperationCost && cost <= options.MaxCost;
        }

        /// <summary>
        /// Matches the road labels of the trie node at the candidate's trie offset against the
        /// query from the candidate's span on; every label the query matches gives new
        /// candidates, which continue on the road or complete the name.
        /// </summary>
        private void MatchRoads(PriorityQueue<AddressMatch> queue, AddressMatch match, bool reverse)
        {
            if (match.Errors == null)
                match.Errors = AddressMatcher.ErrorBudget.Empty;
            if (match.ComponentMask == LocationTrieReader.NameComponentKind.None)
                match.ComponentMask = LocationTrieReader.NameComponentKind.All;
            match.CurrentSpan = match.Span;
            match.StartSpan = match.Span;

            LocationTrieReader.TrieNode node = trieReader.ReadTrieNode(match.TrieOffset, true, false, false);
            List<AddressMatch> found = new List<AddressMatch>();
            foreach (LocationTrieReader.TrieReference reference in node.References)
            {
                if ((reference.NameComponent & match.ComponentMask) == 0 && reference.NameComponent != LocationTrieReader.NameComponentKind.None)
                    continue;
                string label = reference.Label ?? string.Empty;
                foreach (AddressMatcher.TextMatch result in QueryCandidates(match, label, nameFilter, nodeFlags))
                {
                    // UnmatchedLength is the part of the label the query did not cover.
                    int matchedLength = Math.Max(0, Math.Min(label.Length, label.Length - result.UnmatchedLength));
                    string matchedText = label.Substring(0, matchedLength);
                    string remainingText = label.Substring(matchedLength);
                    int words = matchedText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    bool isContinued = false;
                    int score = ScoreRemainder(remainingText, reference.NameComponent, match.NameState, 0,
                        match.WordIndex + words, result.Target.IsFinal, reverse, ref isContinued);
                    AddressMatcher.NodeSpan span = result.Target;
                    bool accepted;
                    List<AddressMatch> candidates = CollectCandidates(ref span, match, result, reference.Offset, reverse,
                        words, matchedText, remainingText, matchedLength, nameFilter, score, 0,
                        match.BaseCost + GetMatchCost(result), options.BaseMaxOperationCost, result.Budget,
                        0, MaxResults, reference.NameComponent, isContinued, out accepted);
                    foreach (AddressMatch candidate in candidates)
                    {
                        if (candidate == null)
                            continue;
                        candidate.TrieOffset = reference.Offset;
                        if (candidate.Errors == null)
                            candidate.Errors = AddressMatcher.ErrorBudget.Empty;
                        found.Add(candidate);
                    }
                }
            }
            InsertInHeap(queue, match, reverse, new List<AddressMatch>(), found);
        }

        /// <summary>
        /// The score of the part of a label the query did not reach: nothing for an empty rest,
        /// else a fixed score a character. A rest that is left makes the match continued.
        /// </summary>
        private static int ScoreRemainder(string rest, LocationTrieReader.NameComponentKind component, object nameState,
            int baseScore, int wordIndex, bool isFinal, bool reverse, ref bool isContinued)
        {
            string trimmed = (rest ?? string.Empty).Trim();
            if (trimmed.Length == 0)
                return baseScore;
            isContinued = true;
            return baseScore + trimmed.Length * RemainderCharacterScore;
        }

        /// <summary>
        /// The cost of walking a label while completing a name: each character costs, a label
        /// that starts another name component and a label in a side trie cost extra. Reaching the
        /// end of the query exactly, with nothing consumed yet, marks the match.
        /// </summary>
        private static int ComputeLabelCost(string label, LocationTrieReader.NameComponentKind component,
            LocationTrieReader.NameComponentKind currentComponent, int consumedLength, int previousLength,
            bool exact, bool subtrie, ref int matchFlag)
        {
            int cost = (label ?? string.Empty).Length * LabelCharacterCost;
            if (currentComponent != LocationTrieReader.NameComponentKind.None &&
                currentComponent != LocationTrieReader.NameComponentKind.All &&
                (component & currentComponent) == 0)
            {
                cost += ComponentChangeCost;
            }
            if (subtrie)
                cost += SubtrieCost;
            if (exact && consumedLength == previousLength)
                matchFlag |= 1;
            return cost;
        }

        /// <summary>
        /// The rank of a trie position by how many places it leads to.
        /// </summary>
        private static sbyte ComputeRank(uint[] childOffsets)
        {
            return (sbyte)Math.Min(sbyte.MaxValue, childOffsets == null ? 0 : childOffsets.Length);
        }

        /// <summary>
        /// The extra data of an entry: its two words on top of the base of its trie.
        /// </summary>
        private static uint CombineExtra(ushort first, ushort second, uint baseValue)
        {
            return baseValue + (((uint)first << 16) | second);
        }

        private static int SkipPenalty(bool hasSkipCost)
        {
            return hasSkipCost ? SkipCost : 0;
        }

        /// <summary>
        /// The substitute kinds a name filter lets through: the filter's kinds shifted above bit
        /// 10, and bit 9.
        /// </summary>
        private static AddressMatcher.SubstituteKind GetSubstituteMask(AddressMatcher.SubstituteKind filter)
        {
            return (AddressMatcher.SubstituteKind)(((int)filter) * 1024 | 512);
        }

        /// <summary>
        /// The segment id of a query node: its index and query length packed like a span.
        /// </summary>
        private static uint GetNodeId(AddressMatcher.QueryNode node)
        {
            return PackUInt16Pair((ushort)node.NodeIndex, (ushort)node.Query.Length);
        }

        /// <summary>
        /// Candidates held back until every sibling search that joined the group has finished.
        /// </summary>
        internal class NodeGroup
        {
            public int GroupKey;
            public int ActiveCount;
            public List<AddressMatch> Nodes = new List<AddressMatch>();

            public void Gather(List<AddressMatch> nodes)
            {
                foreach (AddressMatch node in nodes)
                {
                    if (!Nodes.Contains(node))
                        Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// The queue, limits and visited state of a search, shared by the searchers of one query.
        /// </summary>
        internal partial class SearchOptions
        {
            private PriorityQueue<AddressMatch> candidates;

            public SearchOptions(int resultLimit)
                : this(resultLimit, LargeSearchBudget)
            {
            }

            public SearchOptions(int resultLimit, int maxCost)
            {
                ResultLimit = resultLimit;
                MaxCost = maxCost;
                Reset();
            }

            /// <summary>
            /// A copy of the limits of source for a searcher on another query graph; node indexes
            /// are translated by costMap (source index to new index).
            /// </summary>
            public SearchOptions(SearchOptions source, Dictionary<int, int> costMap)
                : this(source.ResultLimit, source.MaxCost)
            {
                CostHandicap = source.CostHandicap;
                foreach (int node in source.TerminalNodes)
                    TerminalNodes.Add(costMap != null && costMap.ContainsKey(node) ? costMap[node] : node);
                foreach (int node in source.ExcludedNodes)
                    ExcludedNodes.Add(costMap != null && costMap.ContainsKey(node) ? costMap[node] : node);
            }

            public int ResultLimit { get; set; }
            public int MaxCost { get; set; }
            /// <summary>Added to the cost of the cheapest waiting candidate.</summary>
            public int CostHandicap { get; set; }
            /// <summary>Candidates costing more are dropped; only ever tightened.</summary>
            public int BaseMaxOperationCost { get; set; }
            public int CostForLastCandidate { get; set; }
            public bool IsPrepared { get; private set; }

            public PriorityQueue<AddressMatch> Candidates { get { return candidates; } }
            public List<AddressMatcher.AddressGroup> Edges { get; private set; }
            public Set<int> NameNodes { get; private set; }
            public Set<int> TerminalNodes { get; private set; }
            public Set<int> ExcludedNodes { get; private set; }
            public Dictionary<uint, uint> PassageCounts { get; private set; }
            public Dictionary<ulong, Set<string>> VisitedKeys { get; private set; }
            public Set<uint> VisitedSegments { get; private set; }
            /// <summary>The trie states already expanded by a label walk.</summary>
            public Set<ulong> VisitedStates { get; private set; }

            /// <summary>
            /// Whether the search has nothing left to expand.
            /// </summary>
            public bool IsComplete
            {
                get { return IsPrepared && candidates.Count == 0; }
            }

            /// <summary>
            /// Starts the search afresh: an empty queue and nothing visited.
            /// </summary>
            public void Prepare()
            {
                candidates = new PriorityQueue<AddressMatch>((first, second) => CostComparer.Instance.CompareCost(first, second) > 0 ? 1 : 0);
                Edges = new List<AddressMatcher.AddressGroup>();
                if (NameNodes == null)
                    NameNodes = new Set<int>();
                if (TerminalNodes == null)
                    TerminalNodes = new Set<int>();
                if (ExcludedNodes == null)
                    ExcludedNodes = new Set<int>();
                PassageCounts = new Dictionary<uint, uint>();
                VisitedKeys = new Dictionary<ulong, Set<string>>();
                VisitedSegments = new Set<uint>();
                VisitedStates = new Set<ulong>();
                BaseMaxOperationCost = MaxCost;
                IsPrepared = true;
            }

            #region IRetryPolicy

            public int MaxAttempts
            {
                get { return ResultLimit; }
            }

            public int RetryCount { get; set; }

            public void Reset()
            {
                RetryCount = 0;
                IsPrepared = false;
                candidates = new PriorityQueue<AddressMatch>((first, second) => CostComparer.Instance.CompareCost(first, second) > 0 ? 1 : 0);
                Edges = new List<AddressMatcher.AddressGroup>();
                NameNodes = new Set<int>();
                TerminalNodes = new Set<int>();
                ExcludedNodes = new Set<int>();
                PassageCounts = new Dictionary<uint, uint>();
                VisitedKeys = new Dictionary<ulong, Set<string>>();
                VisitedSegments = new Set<uint>();
                VisitedStates = new Set<ulong>();
                BaseMaxOperationCost = MaxCost;
            }

            #endregion
        }
    }
}
